/*
 * Runs the main menu screen. Awake sends the game to the "init" scene when no preloader exists;
 * otherwise it loads translations and caches the current profile and the sound manager. Start then
 * prompts for profile creation if none exists, loads options once and refreshes the profile
 * display. The public methods are button handlers that play the "assign" sound and then open a
 * window or load a scene through PreloaderService. The two level buttons also record in the
 * profile whether the last level started was the bonus one.
 */
using System.Collections;
using Game.Components;
using Game.Services;
using UnityEngine;
using uFrame.Kernel;

namespace Game.Classes
{
    public class MainMenuController : uFrameComponent
    {
        public string levelName;
        public string bonusLevelName;


        private UserProfile profile;
        private SoundManager soundManager;
        public void Awake()
        {
            // Entering this scene without a PreloaderService instance loads the "init" scene and
            // skips the rest of setup, so profile and soundManager stay unset in that case.
            if (PreloaderService.instance == null)
            {
                Application.LoadLevel("init");
                return;
            }
            TranslationsDataBase.InitTranslations();
            var profileManager = UserProfileManager.GetInstance();
            profile = profileManager == null ? null : profileManager.GetCurrentProfile(true);
            soundManager = SoundManager.GetInstance();

        }

        protected override IEnumerator Start()
        {
            var profileManager = UserProfileManager.GetInstance();
            if (profileManager.GetCurrentProfile(false) == null)
            {
                UIProfileCreateWindow.instance.Show();
            }
            // isLoaded keeps options from being reloaded each time the menu is entered.
            if (!OptionsManager.isLoaded)
            {
                OptionsManager.LoadOptions();
            }
            FindObjectOfType<UIProfileDisplay>().Refresh();
            return base.Start();
        }
        public void LoadLevel()
        {
            soundManager.PlaySound("assign");
            UiSelectChapter.instance.mapName = levelName;

            PreloaderService.instance.LoadScene(levelName);
            // The flag key is built by MODE_PREFIX, and LoadBonusLevel writes true under the same
            // key, so the flag tells which kind of level was started last.
            if (profile != null)
                profile.storage[profile.MODE_PREFIX("islastbonuslevel")] = false;
        }


        public void LoadBonusLevel()
        {
            soundManager.PlaySound("assign");
            UiSelectChapter.instance.mapName = bonusLevelName;
            PreloaderService.instance.LoadScene(bonusLevelName);
            if (profile != null)
                profile.storage[profile.MODE_PREFIX("islastbonuslevel")] = true;
        }

        public void Options()
        {
            soundManager.PlaySound("assign");
            UIOptionsWindow.instance.Show();
        }
        public void SelectCredits()
        {
            soundManager.PlaySound("assign");
            UiSelectChapter.instance.Show();
        }
        public void Credits()
        {
            soundManager.PlaySound("assign");
            PreloaderService.instance.LoadScene("titles");
        }

        public void Difficulty()
        {
            UIModeSelectWindow.instance.Show();
        }

        public void Achievements()
        {
            soundManager.PlaySound("assign");
            UIAchievementsWindow.instance.Show();
        }

        public void Exit()
        {
            soundManager.PlaySound("assign");
            // Confirming quits the application; the cancel callback does nothing.
            UIPromptWindow.instance.ShowPrompt(TR._("ui.mainmenu.prompt.sureexit"), () =>
            {
                Application.Quit();
            }, () =>
            {

            });


        }
        public void OnApplicationFocus(bool hasFocus)
        {
        }
    }
}
