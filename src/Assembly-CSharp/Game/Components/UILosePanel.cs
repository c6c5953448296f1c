/*
 * A lose panel that hides itself once the kernel has loaded. Show fades it in and makes it
 * interactive, then pushes the ui-start-panel input frame. Update hides the panel when that input
 * is pressed, and Hide pops the frame.
 */
namespace Game.Components
{
    using Game.Services;
    using uFrame.Kernel;
    using UnityEngine;

    public class UILosePanel : BaseWindow
    {
        private InputService inputService;

        public override void Awake()
        {
            base.Awake();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            this.inputService = uFrameKernel.Container.Resolve<InputService>(null, false, new object[0]);
            base.gameObject.SetActive(false);
        }

        public override void Show()
        {
            base.gameObject.SetActive(true);
            base.group.alpha = 0f;
            // iTween sends values from 0 to 1 over 0.2 seconds to a method named OnAlphaUpdate on
            // this GameObject.
            iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "from", 0, "to", 1, "onupdate", "OnAlphaUpdate", "time", 0.2f }));
            base.group.interactable = true;
            base.group.blocksRaycasts = true;
            this.inputService.Push("ui-start-panel");
        }

        public override void Hide()
        {
            base.Hide();
            // Each Hide pops one input frame, matching the single push in Show.
            this.inputService.Pop();
        }

        public void Update()
        {
            if (uFrameKernel.IsKernelLoaded && ((this.inputService != null) && this.inputService.GetInputDown("ui-start-panel", eInputType.NORMAL)))
            {
                this.Hide();
            }
        }
    }
}
