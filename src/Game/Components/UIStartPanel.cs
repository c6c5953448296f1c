/*
 * Start-of-level prompt window. Show fades it in and pushes its input layer, and once the fade
 * ends the alpha pulses. While the window is interactable, Update publishes LevelGamePreStart once
 * per showing, and the matching input hides the window and publishes LevelGameStart. Hide pops the
 * input layer that Show pushed.
 */
using System.Linq;
using Game.Services;
using UnityEngine;

namespace Game.Components
{
	public class UIStartPanel : BaseWindow
	{
		private InputService inputService;
		private bool isShowing = false;
		private float showTime = 0;
		private bool preStarted = false;


		public override void Awake()
		{
			base.Awake();
		}

		public override void KernelLoaded()
		{
			base.KernelLoaded();

			this.inputService = uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>();

			this.gameObject.SetActive(false);
		}

		public override void Show()
		{
			this.isShowing = false;
			this.preStarted = false;
			this.gameObject.SetActive(true);
			this.group.alpha = 0;
			iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", 1, "onupdate", "OnAlphaUpdate", "time", 0.2f, "oncomplete", "OnShowComplete"));
			this.group.interactable = true;
			this.group.blocksRaycasts = true;

			this.inputService.Push("ui-start-panel");
		}

		public void OnShowComplete()
		{
			this.isShowing = true;
			// Starting at π/2 makes |sin| begin at 1, so the pulse continues from full opacity and
			// repeats every π seconds.
			this.showTime = Mathf.PI/2;
		}

		public override void Hide()
		{
			iTween.Stop(this.gameObject);
			this.group.alpha = 0;
			this.group.interactable = false;
			this.group.blocksRaycasts = false;
			this.inputService.Pop();
		}

		// Update is called once per frame
		public void Update()
		{
			if (!uFrame.Kernel.uFrameKernel.IsKernelLoaded) return;

			if (this.isShowing && this.group.interactable)
			{
				this.showTime += Time.deltaTime;
				this.group.alpha = Mathf.Abs(Mathf.Sin(showTime));
			}

			if (this.group.interactable)
			{
				// preStarted is reset in Show, so each showing sends the pre-start event exactly
				// once.
				if (!this.preStarted)
				{
					this.preStarted = true;
					this.Publish(new LevelGamePreStart());
				}

				if (this.inputService.GetInputDown("ui-start-panel"))
				{
					this.Hide();
					this.Publish(new LevelGameStart());
				}
			}
		}
	}

	/// <summary>
	/// Carries the index of the level that was just unlocked; the win panel publishes it.
	/// </summary>
	public class LevelActiveEvent
	{
		public int NextLevelIdx { get; set; }
	}
}
