/*
 * Drives the flow of a mahjong level. After a game scene loads, it shows the level briefing and
 * then the start panel. A loss shows the lose panel. A win runs a coroutine that waits for
 * dialogue and for busy non-worker units to finish before it shows the win panel with stars, time
 * and points. Console commands publish a win, or hide and show every GUIHider. The level number
 * captured at scene load is shared by the briefing and the win panel.
 */
using System.Collections;
using System.Linq;
using Game.Classes;
using Game.Components;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace Game.Services
{
    public class MahjongRuleController : SystemServiceMonoBehavior
    {
        public UIBriefingPanel uiBriefingPanel;
        public UIStartPanel uiStartPanel;
        public UIWinPanel uiWinPanel;
        public UILosePanel uiLosePanel;

        [Inject]
        public InputService inputService;

        private eGameMode gameMode = eGameMode.CHALLENGE;
        /// <summary>
        /// Stays -1 until a GameScene finishes loading, so a win published before that reaches the
        /// win panel with level -1.
        /// </summary>
        private int curLevel = -1;

        public MahjongRuleController()
        {
        }

        public override void Setup()
        {
            base.Setup();

            // Options are loaded only when nothing has loaded them yet; otherwise the existing
            // values are reused.
            if (!OptionsManager.isLoaded)
            {
                OptionsManager.LoadOptions();
            }

            // Replaces the CHALLENGE default with the mode stored on the current profile.
            gameMode = UserProfileManager.GetInstance().GetCurrentProfile(true).GetGameMode();

            // Only loads whose scene root is a GameScene start a level. The briefing's close
            // callback opens the start panel, so the start panel follows the briefing.
            this.OnEvent<SceneLoaderEvent>()
                .Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene)
                .Subscribe(x =>
                {
                    // If the kernel is not loaded yet, nothing happens and the level number is not
                    // updated either.
                    if (uFrameKernel.IsKernelLoaded)
                    {
                        curLevel = (x.SceneRoot as GameScene).Settings.levelNumber;
                        ShowBriefing(() => { ShowStartPanel(); }, curLevel);
                    }
                });

            this.OnEvent<LevelGameLose>()
                .Subscribe(e =>
                {
                    uiLosePanel.Show();
                });

            this.OnEvent<LevelGameWin>()
                .Subscribe(e =>
                {
                    // The win sequence is a coroutine because it waits on time, dialogue and units
                    // before showing the panel.
                    StartCoroutine(WinCoroutine());
                });
        }

        public eGameMode GetGameMode()
        {
            return gameMode;
        }

        [WBCommand("win", "Win level")]
        public static void Win(params object[] args)
        {
            uFrameKernel.Instance.Publish(new LevelGameWin());
        }

        [WBCommand("hide_gui", "Hide gui")]
        public static void HideGui(params object[] args)
        {
            // Sets alpha to zero on each GUIHider found in the scene; ShowGui below sets it back
            // to one.
            foreach (GUIHider gui in GameObject.FindObjectsOfType<GUIHider>())
            {
                gui.SetAlpha(0);
            }
        }

        [WBCommand("show_gui", "Show gui")]
        public static void ShowGui(params object[] args)
        {
            foreach (GUIHider gui in GameObject.FindObjectsOfType<GUIHider>())
            {
                gui.SetAlpha(1);
            }
        }

        internal void RemoveRoof(GameObject value, SpriteRenderer renderer, float waitTimeout, float timeout)
        {
            StartCoroutine(_RemoveRoof(value, renderer, waitTimeout, timeout));
        }

        /// <summary>
        /// Counts waitTimeout down by frame time, then fades the material's _CutOff from 1 to 0
        /// over timeout seconds, and finally deactivates the object. With timeout 2, after 0.5 s of
        /// fading the progress is 1.5 / 2 = 0.75. A timeout of zero or less skips the fade and
        /// deactivates at once.
        /// </summary>
        private IEnumerator _RemoveRoof(GameObject go, SpriteRenderer renderer, float waitTimeout, float timeout)
        {
            var maxTimeout = timeout;
            while (waitTimeout > 0)
            {
                waitTimeout -= Time.deltaTime;
                yield return null;
            }

            while (timeout > 0)
            {
                timeout -= Time.deltaTime;
                var progress = Mathf.Clamp01(timeout / maxTimeout);
                // Renderer.material gives this renderer its own material instance, so the cutoff
                // change does not reach other objects sharing the material.
                renderer.material.SetFloat("_CutOff", progress);
                yield return null;
            }

            go.SetActive(false);
        }

        public void UpdateAchievementsBeforeWinPanel(int starsCount)
        {
            // Only a three-star result counts toward the all-stars achievement, one step per win.
            if (starsCount == 3)
            {
                var achievementCounterEvent = new AchievementCounterEvent();
                achievementCounterEvent.ev = "HAVE_ALL_STARS_PUB";
                achievementCounterEvent.count = 1;
                Publish(achievementCounterEvent);
            }
        }

        public IEnumerator WinCoroutine()
        {
            // Stars, time and points are captured at the start of the win, before any of the
            // delays below.
            var timeService = uFrameKernel.Container.Resolve<LevelTimeService>();
            var starsCount = timeService.GetStarsCount();
            var time = timeService.GetLevelTime();
            var points = timeService.GetAllPoints();

            UpdateAchievementsBeforeWinPanel(starsCount);

            var fsm = GetComponent<PlayMakerFSM>();

            var finalEntity = GameObject.FindObjectOfType<FinalEntity>();

            var levelPauseTime = 10.0f;

            if (finalEntity != null && finalEntity.finalDuration > 0.0f)
                levelPauseTime = finalEntity.finalDuration;

            yield return new WaitForSeconds(1);

            // Polls every half second while the top input frame is "dialogue", so the sequence
            // holds until that frame changes.
            while (inputService.GetCurrentFrame() == "dialogue")
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Only non-WORKER units are waited for. The list is taken once, so units that appear
            // later are not included.
            var workers = GameObject.FindObjectsOfType<WorkerEntity>().Where(x => x.workerType != WorkerEntity.eWorkerType.WORKER).ToList();

            foreach (var worker in workers)
            {
                // Each busy, enabled unit is waited on in turn. A half-second PAUSE_TIME spell
                // goes out on every half-second poll, so one is republished until the unit is free
                // or disabled.
                while (!worker.IsFree() && worker.enabled)
                {
                    var spEvt = new SpellPauseEvent();
                    spEvt.spellType = eSpellType.PAUSE_TIME;
                    spEvt.pauseTime = 0.5f;
                    Publish(spEvt);
                    yield return new WaitForSeconds(0.5f);
                }
            }

            // The PlayMaker FSM on this same object receives ON_LEVEL_WIN before FinalLevelGame is
            // published.
            fsm.Fsm.BroadcastEvent("ON_LEVEL_WIN");
            Publish(new FinalLevelGame());

            // A positive final duration adds a PAUSE_TIME spell of that length, and a wait of the
            // same length, before the panel appears.
            if (finalEntity != null && finalEntity.finalDuration > 0.0f)
            {
                var spEvt = new SpellPauseEvent();
                spEvt.spellType = eSpellType.PAUSE_TIME;
                spEvt.pauseTime = finalEntity.finalDuration;
                Publish(spEvt);
                yield return new WaitForSeconds(finalEntity.finalDuration);
            }

            // The "pre-win" input frame is pushed before the win panel is shown.
            inputService.Push("pre-win");

            uiWinPanel.ShowMahjongAdvance(starsCount, time, points, curLevel);
        }

        public void ShowBriefing(System.Action closeCallback, int level)
        {
            var goalService = uFrameKernel.Container.Resolve<GoalService>();
            // If no GoalService resolves, a one-element array holding null is passed as the goals.
            var goals = goalService ? goalService.GetStringGoals() : new string[1];
            // Texts come from keys built from the level number; level 3 reads mahjong_3.header and
            // mahjong_3.description.
            uiBriefingPanel.ShowWithCallback(closeCallback, TR._("mahjong_" + level.ToString() + ".header"),
                TR._("mahjong_" + level.ToString() + ".description"), goals);
        }

        public void ShowStartPanel()
        {
            // The start panel is optional; without one, closing the briefing shows nothing
            // further.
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
