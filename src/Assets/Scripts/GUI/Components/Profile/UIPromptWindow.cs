/*
 * Shows a yes/no prompt and calls the matching callback when the user answers. A prompt requested
 * while another is open, shown by the group being interactable, is stored in nextPrompt. Hide then
 * shows that prompt instead of closing. Only one prompt is held this way. A further request while
 * one is held goes straight to Show and overwrites the visible text and callbacks. When the window
 * does close, the top input context is popped, matching the push made by ShowPromptInGame.
 */
using Game.Services;
using System;
using UnityEngine;
using UnityEngine.UI;
using uFrame.Kernel;

namespace Game.Components
{
    public class UIPromptWindow : BaseWindow
    {
        public static UIPromptWindow instance;
        private Action okCallback;
        private Action cancelCallback;
        private Action nextPrompt;

        public override void Awake()
        {
            instance = this;
            base.Awake();
            this.gameObject.SetActive(false);
        }

        public void ShowPrompt(string text, Action okCallback, Action cancelCallback)
        {
            if (nextPrompt == null && group != null && group.interactable)
            {
                nextPrompt = () => ShowPrompt(text, okCallback, cancelCallback);
                return;
            }
            Show();
            transform.FindChild("window/list/Text").GetComponent<Text>().text = text;
            this.okCallback = okCallback;
            this.cancelCallback = cancelCallback;
        }

        public void ShowPromptInGame(string text, Action okCallback, Action cancelCallback)
        {
            uFrameKernel.Container.Resolve<InputService>().Push("prompt");
            ShowPrompt(text, okCallback, cancelCallback);
        }

        public override void Hide()
        {
            if (nextPrompt != null)
            {
                // nextPrompt is still set while it runs, so the nested ShowPrompt skips queuing
                // and displays at once. It is cleared only afterwards.
                nextPrompt();
                nextPrompt = null;
                return;
            }
            base.Hide();
            var inputService = uFrameKernel.Container == null ? null : uFrameKernel.Container.Resolve<InputService>();
            if(inputService != null)
            {
                inputService.Pop();
            }
        }

        public void Ok()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            // The callback runs before Hide, so it can open another prompt, which Hide then shows
            // in place of closing.
            okCallback();
            Hide();
        }

        public void Cancel()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            cancelCallback();
            Hide();
        }
    }
}
