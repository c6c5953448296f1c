/*
 * Shows the current profile's name, and Refresh hides the whole display through its CanvasGroup
 * alpha when there is no current profile. SelectProfile opens the profile list. Refresh also asks
 * UserProfileManager to show its error window.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Classes;
using Game.Services;

namespace Game.Components
{
    class UIProfileDisplay : MonoBehaviour
    {
        public static UIProfileDisplay instance;
        
        public Text profileName;
        
        public void Awake()
        {
            instance = this;
            if (profileName != null)
            {
                profileName.text = string.Empty;
            }
        }

        public void Refresh()
        {
            UserProfileManager pm = UserProfileManager.GetInstance();
            UserProfile profile = pm.GetCurrentProfile();
            if (profileName != null)
            {
                profileName.text = profile != null ? profile.name : string.Empty;
            }
            // Requires a CanvasGroup on the same object. An alpha of 0 hides the display without
            // deactivating it.
            CanvasGroup cg = GetComponent<CanvasGroup>();
            if (profile == null)
            {
                cg.alpha = 0;
            }
            else
            {
                cg.alpha = 1;
            }
            pm.ShowErrorWindow();
        }

        public void SelectProfile()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            UIProfileSelectWindow.instance.Show();
            UIProfileSelectWindow.instance.RefreshState();
        }

    }
}
