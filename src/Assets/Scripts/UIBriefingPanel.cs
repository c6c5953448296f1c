/*
 * Shows a briefing window with a header, a description and a list of goals, fading it in and
 * routing input to it until it is closed. KernelLoaded resolves the input service and hides the
 * object, so Show and Hide depend on it having run first. ShowWithCallback stores a callback,
 * shows the window and fills text children found by fixed paths. Close plays a sound, hides the
 * panel and runs the stored callback once. Show pushes an input context and Hide pops one, so
 * every Show needs a matching Hide or the input stack drifts.
 */
namespace Game.Components
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using uFrame.IOC;
    using uFrame.Kernel;

    public class UIBriefingPanel : BaseWindow
    {
        private InputService inputService;

        /// <summary>
        /// Set by ShowWithCallback and cleared after it runs in Close, so a second Close does not
        /// call it again.
        /// </summary>
        private Action closeCallback;

        public override void Awake()
        {
            base.Awake();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            inputService = uFrameKernel.Container.Resolve<InputService>();
            gameObject.SetActive(false);
        }

        public override void Show()
        {
            this.gameObject.SetActive(true);
            this.group.alpha = 0;
            // iTween steps a value from 0 to 1 over 0.2 seconds and calls a method named
            // OnAlphaUpdate on this object with each step, fading the group in from the alpha set
            // just above.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "onupdate", "OnAlphaUpdate", "time", 0.2f));

            group.interactable = true;
            group.blocksRaycasts = true;

            inputService.Push("ui-briefing");
        }

        /// <summary>
        /// Finds a child by slash path and writes the text into the first Text below it; a missing
        /// child or Text is skipped without error.
        /// </summary>
        private void SetTextToChildTransforms(string transformsChild, string text)
        {
            var childTransform = transform.FindChild(transformsChild);
            if (childTransform != null)
            {
                var header_text= childTransform.GetComponentInChildren<Text>();
                if (header_text != null)
                {
                    header_text.text = text;
                }
            }
        }

        public void ShowWithCallback(Action callback,string header, string description, string[] goals)
        {
            closeCallback = callback;
            Show();

            SetTextToChildTransforms("window/header_image/header_container/header_text",header);
            SetTextToChildTransforms("window/main_container/container/discription",description);


            // Goal slots already exist as children: slot i is shown with goals[i] while i is
            // inside the array, otherwise hidden. Example: 4 slots and 2 goals show slots 0 and 1
            // and hide 2 and 3; goals beyond the slot count are dropped.
            var goals_container = transform.FindChild("window/main_container/container/goals");
            if (goals_container != null)
            {
                for (var i = 0; i < goals_container.childCount; i++)
                {
                    if(i<goals.Length)
                    {
                        goals_container.GetChild(i).gameObject.SetActive(true);
                        goals_container.GetChild(i).GetComponentInChildren<Text>().text = goals[i];
                    }
                    else
                        goals_container.GetChild(i).gameObject.SetActive(false);
                }
            }
            

        }

        public override void Hide()
        {
            // Stops a fade-in still running so it cannot raise alpha again after it is zeroed
            // below; the object stays active and is only made invisible and non-interactive.
            iTween.Stop(gameObject);
            this.group.alpha = 0;

            group.interactable = false;
            group.blocksRaycasts = false;

            inputService.Pop();
        }

        public void Close()
        {
            Game.Services.SoundManager.GetInstance().PlaySound("assign", false);
            Hide();
            // Hide runs before the callback, so the callback sees the panel already hidden and its
            // input context popped.
            if (closeCallback != null)
            {
                closeCallback();
                closeCallback = null;
            }
        }
    }
}
