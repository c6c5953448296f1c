/*
 * A message window reached through its static instance and hidden after Awake. ShowDialog shows it
 * and writes the text into the child at window/list/Text; Ok plays a sound and hides it.
 */
namespace Game.Components
{
    using Game.Services;
    using uFrame.Kernel;
    using UnityEngine;
    using UnityEngine.UI;

    public class UIMessageWindow : BaseWindow
    {
        public static UIMessageWindow instance;

        public override void Awake()
        {
            base.Awake();
            instance = this;
            base.gameObject.SetActive(false);
        }

        public void Ok()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
            this.Hide();
        }

        public void ShowDialog(string text)
        {
            this.Show();
            base.transform.FindChild("window/list/Text").GetComponent<UnityEngine.UI.Text>().text = text;
        }
    }
}
