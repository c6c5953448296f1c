/*
 * Runs the new-profile dialog: it takes a name, rejects blank or duplicate names, creates and
 * selects the profile, then moves from profile selection to mode selection. Show clears the input
 * field and hides Cancel when no profiles exist yet.
 */
using Game.Classes;
using UnityEngine;
using UnityEngine.UI;
using Game.Services;

namespace Game.Components
{
    public class UIProfileCreateWindow : BaseWindow
    {
        public GameObject CancelButton;
        public GameObject placeholder;
        public static UIProfileCreateWindow instance;

        InputField inputField;

        public override void Awake()
        {
            base.Awake();
            instance = this;
            inputField = this.GetComponentInChildren<InputField>();
            this.gameObject.SetActive(false);
        }

        public override void Show()
        {
            base.Show();
            inputField.text = string.Empty;
            if (UserProfileManager.GetInstance().profiles.Length == 0)
            {
                // With no profiles there is nothing to go back to, so the user must create one.
                CancelButton.SetActive(false);
            }else
            {
                CancelButton.SetActive(true);
            }
        }
        public bool IsValid(string profile)
        {
            // Rejects null, empty and space-only names: "  " fails, while " a " passes and is
            // trimmed to "a" in Create.
            return !string.IsNullOrEmpty(profile) && profile.Replace(" ", string.Empty).Length > 0;
        }

        public override void Hide()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            base.Hide();
        }

        public void HidePlaceholder()
        {
            if(placeholder != null)
            {
                placeholder.GetComponent<Text>().enabled = false;
            }
        }

        public void Create()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            if(IsValid(inputField.text))
            {
                string name = inputField.text.Trim();
                if (UserProfileManager.GetInstance().ExistsCheck(name))
                {
                    UIMessageWindow.instance.ShowDialog(TR._("ui.message.alreadyexistsprofile"));
                }
                else
                {
                    UserProfileManager.GetInstance().CreateProfile(name);
                    // The new profile is looked up by its trimmed name, made current, and then
                    // shown in the select window and the profile display.
                    UserProfileManager.GetInstance().SelectProfile(UserProfileManager.GetInstance().GetProfile(name));
                    UIProfileSelectWindow.instance.RefreshState();					
                    UIProfileDisplay.instance.Refresh();
					// base.Hide skips the sound that this class's Hide would play a second time.
					base.Hide();
					UIProfileSelectWindow.instance.Hide();
					UIModeSelectWindow.instance.Show();
                }
            }
            else
            {
                UIMessageWindow.instance.ShowDialog(TR._("ui.message.wrongprofilename"));
            }
        }
    }
}
