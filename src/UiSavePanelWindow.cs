/*
 * Message window with an OK button, reachable through a static instance. Its text is translated
 * once in Awake and kept as a format template. Show either fills the folder into that template or
 * shows the given string whole. Ok hides the window before running any callback that Show stored.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Classes;
using Game.Services;

namespace Game.Components
{
    public class UiSavePanelWindow : BaseWindow
    {
        public static UiSavePanelWindow instance;
        public Text text;

        private string message;

        public override void Awake()
        {
            instance = this;
            base.Awake();
            gameObject.SetActive(false);
            if (text != null)
            {
                message = TR._(text.text);
                text.text = message;
            }
        }

        public void Show(string folder, bool fullMessage = false)
        {
            // Clears any callback left from an earlier Show, so Ok then only hides the window.
            this.OkClick = null;
            base.Show();
            text.text = fullMessage == false ? string.Format(message, folder) : folder;
        }

        UnityEngine.Events.UnityAction OkClick = null;
        public void Show(UnityEngine.Events.UnityAction OkClick, string folder, bool fullMessage = false)
        {
            this.OkClick = OkClick;
            base.Show();
            text.text = fullMessage == false ? string.Format(message, folder) : folder;
        }

        public void Ok()
        {
            SoundManager.GetInstance().PlaySound("assign");

            Hide();

            if (OkClick != null)
            {
                OkClick();
            }
        }

        /// <summary>
        /// Disables interaction and deactivates the object without calling base.Hide.
        /// </summary>
        public override void Hide()
        {
            if (group != null)
            {
                group.interactable = false;
                group.blocksRaycasts = false;
            }
            gameObject.SetActive(false);
        }



    }
}
