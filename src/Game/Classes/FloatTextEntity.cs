/*
 * Pooled floating text label: Setup sets its text, and its CanvasGroup alpha is 1 only between
 * pool fetch and release, and 0 otherwise, including right after Awake.
 */
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
	public class FloatTextEntity : Entity
	{
		private Text textMesh;
		private CanvasGroup canvasGroup;

		public override void Awake()
		{
			base.Awake();
			textMesh = GetComponentInChildren<Text>();
			canvasGroup = GetComponent<CanvasGroup>();

			canvasGroup.alpha = 0;
		}

		public void Setup(string text)
		{
			textMesh.text = text;
		}

		public override void OnPoolFetch()
		{
			base.OnPoolFetch();
			canvasGroup.alpha = 1;
		}

		public override void OnPoolRelease()
		{
			base.OnPoolRelease();
			canvasGroup.alpha = 0;
		}
	}

}
