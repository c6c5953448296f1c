/*
 * Runs the flow of a game-scene level: when a scene is loaded it shows the briefing and then the
 * start panel, and it records the level index in the current user profile. Win and lose events
 * from the kernel open the matching panels. A win first runs a coroutine that collects stars, time
 * and points from LevelTimeService, publishes achievements, waits for dialogues and busy workers,
 * pauses time for a final entity and then opens the win panel. Static commands publish win or lose
 * events and show or hide the GUI, and a roof-removal coroutine fades a sprite out.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Game;
using Game.Classes;

namespace Game.Services
{
    public class LevelRuleController : SystemServiceMonoBehavior
    {
        public Game.Components.UIBriefingPanel uiBriefingPanel;
        public Game.Components.UIStartPanel uiStartPanel;
        public Game.Components.UIWinPanel uiWinPanel;
        public Game.Components.UILosePanel uiLosePanel;

        /// <summary>
        /// Read from the current profile in Setup and returned by GetGameMode; LevelTimeService
        /// uses it when no mahjong controller is present.
        /// </summary>
        private eGameMode gameMode = eGameMode.CHALLENGE;
        /// <summary>
        /// Static flags that the pub checks in UpdateAchievementsBeforeWinPanel use once and then
        /// clear.
        /// </summary>
        public static bool CanOpenPub = false;
        public static bool IsLastPub = false;
        [uFrame.IOC.Inject] public InputService inputService;

        public LevelRuleController()
        {

        }

        /// <summary>
        /// Stores the index under the bonus key when the profile's mode-prefixed "islastbonuslevel"
        /// flag is set, and under the regular key otherwise, then saves the profile manager.
        /// </summary>
        private void SetLevelIdx(int levelIdx)
        {
            var current = UserProfileManager.GetInstance();
            var profile = current == null ? null : current.GetCurrentProfile();
            if (profile != null)
            {
                bool isLastBonus = profile.GetStorageObject<bool>(profile.MODE_PREFIX("islastbonuslevel"));
                if (isLastBonus)
                {
                    profile.storage[profile.MODE_PREFIX("latest_bonus_level")] = levelIdx;
                }
                else
                {
                    profile.storage[profile.MODE_PREFIX("latest_level")] = levelIdx;
                }
            }
            current.Save();
        }

        public override void Setup()
        {
            base.Setup();

			if (!OptionsManager.isLoaded)
				OptionsManager.LoadOptions();

            // Needs a current profile to exist at setup time.
            gameMode = UserProfileManager.GetInstance().GetCurrentProfile().GetGameMode();

            // Only loaded GameScene roots pass; the briefing opens only once the kernel is loaded,
            // but the level index is recorded either way.
            OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                if (uFrameKernel.IsKernelLoaded)
                {
                    // The start panel is passed as the briefing's close callback, so it appears
                    // only after the briefing is dismissed.
                    ShowBriefing(() =>
                    {
                        ShowStartPanel();
                    }, (x.SceneRoot as GameScene).Settings.levelNumber);
                }
                
                SetLevelIdx((x.SceneRoot as GameScene).Settings.levelNumber);
            });

            OnEvent<LevelGameLose>().Subscribe((LevelGameLose e) =>
            {
                uiLosePanel.Show();
            });

            // A null event counts as a win; the lose flag sends the same coroutine down its forced
            // zero-star path.
            OnEvent<LevelGameWin>().Subscribe(e =>
            {
                var lose = e != null && e.lose;
                StartCoroutine(WinCoroutine(lose));
            });
        }

        public eGameMode GetGameMode()
        {
            return gameMode;
        }

        [WBCommand("win", "Win level")]
        public static void Win(object[] args)
        {
            uFrameKernel.Instance.Publish(new LevelGameWin());
        }

        [WBCommand("lose", "Lose level")]
        public static void Lose(object[] args)
        {
            // Publishes a win event with lose set, so it takes the WinCoroutine path with time
            // pushed down rather than the LevelGameLose lose panel.
            uFrameKernel.Instance.Publish(new LevelGameWin() { lose = true });
        }

        [WBCommand("hide_gui", "Hide gui")]
        public static void HideGui(object[] args)
        {
            // Sets the alpha on every GUIHider in the scene at once.
            GUIHider[] guiHiders = GameObject.FindObjectsOfType<GUIHider>();
            foreach (var guiHider in guiHiders)
            {
                guiHider.SetAlpha(0f);
            }
        }

        [WBCommand("show_gui", "Show gui")]
        public static void ShowGui(object[] args)
        {
            GUIHider[] guiHiders = GameObject.FindObjectsOfType<GUIHider>();
            foreach (var guiHider in guiHiders)
            {
                guiHider.SetAlpha(1);
            }
        }

        internal void RemoveRoof(GameObject value, SpriteRenderer renderer, float waitTimeout, float timeout)
        {
            StartCoroutine(_RemoveRoof(value, renderer, waitTimeout, timeout));
        }

        /// <summary>
        /// Waits waitTimeout seconds, then drives the material's _CutOff from 1 down to 0 over
        /// timeout seconds and deactivates the object. Example: with timeout 2, after 0.5 s the
        /// value is 1.5 / 2 = 0.75. A timeout of zero or less skips the fade, so the division never
        /// runs with a zero maxTimeout.
        /// </summary>
        private IEnumerator _RemoveRoof(GameObject go, SpriteRenderer renderer, float waitTimeout, float timeout)
        {
            float maxTimeout = timeout;
            while (waitTimeout > 0)
            {
                waitTimeout -= Time.deltaTime;
                yield return null;
            }

            while (timeout > 0)
            {
                timeout -= Time.deltaTime;

                float progress = Mathf.Clamp01(timeout / maxTimeout);
                renderer.material.SetFloat("_CutOff", progress);
                yield return null;
            }
            go.SetActive(false);
        }

        public void UpdateAchievementsBeforeWinPanel(int starsCount)
        {
            //update achievements
            var current = UserProfileManager.GetInstance();
            var profile = current == null ? null : current.GetCurrentProfile();
            // Defaults to 3 so that, without a profile or a level index, the pub checks below
            // cannot match their zero-star condition.
            var previousStarsCount = 3;
            var levelSettings = uFrameKernel.Container.Resolve<LevelSettingsService>();
            var levelIndex = levelSettings != null ? levelSettings.currentLevel : -1;
            if (profile != null && levelIndex > -1)
            {
                // Reads the stored best stars for this level, so the pub achievements fire only on
                // the first completion that earns at least one star.
                previousStarsCount = profile.GetStorageInt(profile.MODE_PREFIX(string.Format("level_{0}_best_stars", levelIndex)));
            }

            var spellService = uFrameKernel.Container.Resolve<SpellService>();
            if (!spellService.isSpellUsed)
            {
                var achievement = new AchievementCounterEvent();
                achievement.ev = "LEVEL_COMPLETE_NO_SPELL";
                achievement.count = 1;
                Publish(achievement);
            }
            // The flag is cleared whenever the previous best was zero, even if this run earned no
            // stars.
            if (CanOpenPub && previousStarsCount == 0)
            {
                if (starsCount > 0)
                {
                    var achievement = new AchievementCounterEvent();
                    achievement.ev = "OPEN_PUB";
                    achievement.count = 1;
                    Publish(achievement);
                }
                CanOpenPub = false;
            }
            if (IsLastPub && previousStarsCount == 0)
            {
                if (starsCount > 0)
                {
                    var achievement = new AchievementCounterEvent();
                    achievement.ev = "HAVE_ALL_PUBS";
                    achievement.count = 1;
                    Publish(achievement);
                }
                IsLastPub = false;
            }
        }

        /// <summary>
        /// Stars, time and points are captured before any waiting, so the pauses below cannot
        /// change the reported result.
        /// </summary>
        public IEnumerator WinCoroutine(bool lose)
        {
            var timeService = uFrameKernel.Container.Resolve<LevelTimeService>();
            if (lose)
            {
                // Adding -10000 drops the remaining time far below every medal threshold under
                // default settings, so GetStarsCount returns 0 unless the mode is RELAX or the
                // maximum time is zero.
                timeService.PushTime(-10000);
            }

            var starsCount = timeService.GetStarsCount();
            var time = timeService.GetLevelTime();
            var points = timeService.GetAllPoints();

            UpdateAchievementsBeforeWinPanel(starsCount);

            var fsm = GetComponent<PlayMakerFSM>();
            var fe = FindObjectOfType<FinalEntity>();

            var levelPauseTime = fe != null && fe.finalDuration > 0 ? fe.finalDuration : 10;

            yield return new WaitForSeconds(1);
            // Polls every half second until the input service leaves the "dialogue" frame.
            while (inputService.GetCurrentFrame() == "dialogue")
            {
                yield return new WaitForSeconds(0.5f);
            }
            // Waits for each non-WORKER worker that is still enabled to become free. Each poll
            // publishes a 0.5 s PAUSE_TIME spell, so the level timer does not run while waiting.
            var workers = FindObjectsOfType<WorkerEntity>().Where(x => x.workerType != WorkerEntity.eWorkerType.WORKER).ToList();
            foreach (var worker in workers)
            {
                while (!worker.IsFree() && worker.enabled)
                {
                    Publish(new SpellPauseEvent() { spellType = eSpellType.PAUSE_TIME, pauseTime = 0.5f });
                    yield return new WaitForSeconds(0.5f);
                }
            }

            // Requires a PlayMakerFSM on this object.
            fsm.Fsm.BroadcastEvent("ON_LEVEL_WIN");

            Publish(new FinalLevelGame());

            // If we have final entity and hes duration - the game will pause for him
            if (fe != null && fe.finalDuration > 0)
            {
                // The pause spell and the wait both use the final entity's duration, so time stays
                // stopped for the whole finale.
                Publish(new SpellPauseEvent() { spellType = eSpellType.PAUSE_TIME, pauseTime = fe.finalDuration });
                yield return new WaitForSeconds(fe.finalDuration);
            }

            // Pushes the "pre-win" input frame, which stops LevelTimeService updates because they
            // run only when no frame is active.
            inputService.Push("pre-win");
            uiWinPanel.ShowAdvanced(starsCount, time, points);
        }

        public void ShowBriefing(Action closeCallback, int level)
        {
            var goalService = uFrameKernel.Container.Resolve<GoalService>();

            // A missing GoalService yields a one-element array holding null.
            var goals = goalService ? goalService.GetStringGoals() : new string[1];

            // Localization keys are built from the level number, for example level 3 gives
            // "level_3.header" and "level_3.description".
            uiBriefingPanel.ShowWithCallback(closeCallback, TR._("level_" + level.ToString() + ".header"),
                TR._("level_" + level.ToString() + ".description"),
                goals);
        }

        public void ShowStartPanel()
        {
            if (uiStartPanel)
                uiStartPanel.Show();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
        }

        public void Update()
        {

        }
    }
}
