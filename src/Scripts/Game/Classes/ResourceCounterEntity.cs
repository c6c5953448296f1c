/*
 * A pooled counter label that shows a number, kept hidden through its CanvasGroup alpha while in
 * the pool and shown while fetched.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
	public class ResourceCounterEntity : Entity
	{
		private Text textMesh;
        private CanvasGroup canvasGroup;



        /// <summary>
        /// Needs a CanvasGroup on this object and a Text among its children; it starts hidden.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            textMesh = GetComponentInChildren<Text>();
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
        }

        public void Setup(int resNumber)
        {
            textMesh.text = resNumber.ToString();
        }

        public override void OnPoolFetch()
        {
            base.OnPoolFetch();
            canvasGroup.alpha = 1.0f;
        }

        public override void OnPoolRelease()
        {
            base.OnPoolRelease();
            canvasGroup.alpha = 0.0f;
        }

	}
}
