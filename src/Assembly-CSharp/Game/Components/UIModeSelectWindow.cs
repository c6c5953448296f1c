/*
 * A mode-select window keeps its relaxed and challenge toggles mutually exclusive and saves the
 * choice as the current profile's game mode. Show sets the toggles from the profile, or to
 * challenge when there is no profile manager or profile. Select clears CreatedDefaultProfile,
 * writes the chosen mode, hides the window and shows a mode message through UIMessageWindow.
 */
namespace Game.Components
{
    using Game.Classes;
    using Game.Services;
    using uFrame.Kernel;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class UIModeSelectWindow : BaseWindow
    {
        public static UIModeSelectWindow instance;
        public int selectedIndex;
        public Toggle relaxedToggle;
        public Toggle challengeToggle;

        public override void Awake()
        {
            base.Awake();
            instance = this;
            base.gameObject.SetActive(false);
            this.relaxedToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnRelaxedValueChanged));
            this.challengeToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnChallengeValueChanged));
        }

        /// <summary>
        /// Each handler sets the other toggle to the opposite value. The change event it causes
        /// sets this toggle to the value it already has, which raises no further event, so the pair
        /// settles after two calls. Each call plays the sound.
        /// </summary>
        private void OnChallengeValueChanged(bool arg0)
        {
            this.relaxedToggle.isOn = !arg0;
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
        }

        private void OnRelaxedValueChanged(bool arg0)
        {
            this.challengeToggle.isOn = !arg0;
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
        }

        public override void Show()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
            eGameMode mode = ((UserProfileManager.GetInstance() == null) || (UserProfileManager.GetInstance().GetCurrentProfile(true) == null)) ? eGameMode.CHALLENGE : UserProfileManager.GetInstance().GetCurrentProfile(true).GetGameMode();
            this.relaxedToggle.isOn = mode == eGameMode.RELAX;
            this.challengeToggle.isOn = !this.relaxedToggle.isOn;
            base.Show();
        }

        public void Select()
        {
            UserProfileManager.GetInstance().CreatedDefaultProfile = false;
            if (this.relaxedToggle.isOn)
            {
                UserProfileManager.GetInstance().GetCurrentProfile(true).SetGameMode(eGameMode.RELAX);
            }
            else
            {
                UserProfileManager.GetInstance().GetCurrentProfile(true).SetGameMode(eGameMode.CHALLENGE);
            }
            // Calling base.Hide directly skips the sound in this class's Hide override.
            base.Hide();
            UIMessageWindow.instance.ShowDialog(TR._("ui.messages.mode_message"));
        }

        public override void Hide()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
            base.Hide();
        }
    }
}
