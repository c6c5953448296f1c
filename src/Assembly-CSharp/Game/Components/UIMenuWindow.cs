/*
 * A menu window that registers itself as the static instance and starts hidden. It caches the
 * sound manager in Awake and plays the assign sound whenever it is shown or hidden.
 */
namespace Game.Components
{
    using Game.Services;
    using uFrame.Kernel;
    using UnityEngine;

    public class UIMenuWindow : BaseWindow
    {
        public static UIMenuWindow instance;
        private SoundManager soundManager;

        public override void Awake()
        {
            instance = this;
            base.Awake();
            base.gameObject.SetActive(false);
            this.soundManager = SoundManager.GetInstance();
        }

        public override void Show()
        {
            this.soundManager.PlaySound("assign", false, -1f, -1f);
            base.Show();
        }

        public override void Hide()
        {
            this.soundManager.PlaySound("assign", false, -1f, -1f);
            base.Hide();
        }
    }
}
