/*
 * Counts down a per-level time limit taken from the level config and updates a progress bar and
 * gold, silver and bronze medal icons each frame. When the countdown reaches zero it publishes
 * LevelGameLose. The remaining time then gives the star count and points that
 * LevelRuleController's win flow reads. A separate day timer advances, faster under the
 * fast-resources spell, and publishes DayLeftEvent when it fires. Pause and freeze spells, the
 * paused flag, an active input frame and RELAX mode each stop part of the per-frame work.
 */
using System;
using System.Linq;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Game.Classes;

namespace Game.Services
{
    /// <summary>
    /// Published through the kernel to add seconds to the remaining time, which can be negative.
    /// </summary>
    public class PushLevelTimeCmd
    {
        public float time;
    }

    public class DayLeftEvent
    {

    }

    [WBClassAlias("lts")]
    public class LevelTimeService : SystemServiceMonoBehavior
    {
        [uFrame.IOC.Inject] public InputService inputService;
        [uFrame.IOC.Inject] public LevelSettingsService settingsService;
        [uFrame.IOC.Inject] public SpellService spellService;
        [uFrame.IOC.Inject] public LevelRuleController levelRuleController;
        [uFrame.IOC.Inject] public MahjongRuleController mahjongRuleController;

        public enum eState
        {
            NON_INITIALIZED,
            INITIALIZED,
            RUNNING,
            FINISHED
        }

        private eState state = eState.INITIALIZED;
        private Transform panelTransform;
        private Image progress;
        private Transform bronzeMedal;
        private Transform silverMedal;
        private Transform goldMedal;
        private Image freezeImage;

        /// <summary>
        /// Thresholds are remaining-time values: a medal is kept while timeoutCurrent stays above
        /// its threshold.
        /// </summary>
        private float timeoutMax = 0f;
        private float timeoutGold = 0f;
        private float timeoutSilver = 0f;
        private float timeoutBronze = 0f;
        private float timeoutCurrent = 0f;

        /// <summary>
        /// Advanced only by producingBuildingTimerTick and read as progress by GetDayProgress.
        /// </summary>
        public Timer dayTimer;

        private eGameMode currentGameMode = eGameMode.CHALLENGE;
        /// <summary>
        /// Set by FillProgressBarWithAnimation and cleared only by Run. While set, Update does
        /// nothing.
        /// </summary>
        private bool paused = false;

        public override void Setup()
        {
            base.Setup();

            dayTimer = new Timer(ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("balance.daytime", 10f), -1);

            // A scene object named "level-time-panel" with a "freeze" child must exist when Setup
            // runs.
            panelTransform = GameObject.Find("level-time-panel").transform;
            freezeImage = panelTransform.FindChild("freeze").GetComponent<Image>();
            InitializeUserInterface();

            OnEvent<SceneLoaderEvent>().Where(evt => evt.State == SceneState.Loaded && evt.SceneRoot is GameScene).Subscribe(evt =>
            {
                Run();
            });

            OnEvent<PushLevelTimeCmd>().Subscribe(x =>
            {
                PushTime(x.time);
            });

            OnEvent<OnSpellStartedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.FREEZE_TIME)
                {
                    FreezeTime();
                }
            });

            OnEvent<OnSpellStoppedEvent>().Subscribe(x =>
            {
                if (x.spellType == eSpellType.FREEZE_TIME)
                {
                    UnfreezeTime();
                }
            });

            // Forwards pause requests to the spell service, which is what Update checks to stop
            // the timers.
            OnEvent<SpellPauseEvent>().Subscribe(x =>
            {
                if (x != null && x.spellType == eSpellType.PAUSE_TIME)
                {
                    spellService.StartSpell(x.spellType, x.pauseTime, x.bonusSound, x.sendAchievement);
                }
            });
        }

        public void FreezeTime()
        {
            var emitter = freezeImage.transform.FindChild("appear_particles");
            emitter.GetComponent<ParticleSystem>().Play(true);
            
            freezeImage.GetComponent<Animator>().SetBool("isWorking", true);
        }

        public void UnfreezeTime()
        {
            freezeImage.GetComponent<Animator>().SetBool("isWorking", false);

            var emitter = freezeImage.transform.FindChild("disappear_particles");
            emitter.GetComponent<ParticleSystem>().Play(true);
        }

        /// <summary>
        /// Raising the remaining time back above a threshold turns that medal's icon (child 1) on
        /// again. Lowering it turns no icon off; only currentTimeTick turns icons off.
        /// </summary>
        public void PushTime(float time)
        {
            timeoutCurrent += time;
            if (timeoutCurrent > timeoutGold)
            {
                goldMedal.GetChild(1).GetComponent<Image>().enabled = true;
            }
            if (timeoutCurrent > timeoutSilver)
            {
                silverMedal.GetChild(1).GetComponent<Image>().enabled = true;
            }
            if (timeoutCurrent > timeoutBronze)
            {
                bronzeMedal.GetChild(1).GetComponent<Image>().enabled = true;
            }
        }

        public void InitializeUserInterface()
        {
            progress = panelTransform.transform.FindChild("fill").GetComponent<Image>();
            bronzeMedal = panelTransform.transform.FindChild("bronze");
            silverMedal = panelTransform.transform.FindChild("silver");
            goldMedal = panelTransform.transform.FindChild("gold");
            state = eState.INITIALIZED;
        }

        public void Run()
        {
            paused = false;

            // Each medal time is subtracted from the total to give its threshold. With the
            // defaults of 100 and 90 every threshold is 10, so stars need more than 10 seconds
            // left.
            timeoutMax = settingsService.levelConfig.GetFloat("time", 100);
            timeoutGold = timeoutMax - settingsService.levelConfig.GetFloat("goldtime", 90);
            timeoutSilver = timeoutMax - settingsService.levelConfig.GetFloat("silvertime", 90);
            timeoutBronze = timeoutMax - settingsService.levelConfig.GetFloat("bronzetime", 90);

            timeoutCurrent = timeoutMax;

            Vector2 origin = progress.rectTransform.anchoredPosition;
            Vector2 size = progress.rectTransform.sizeDelta;

            // Places each medal along the bar at its threshold's share of the elapsed time.
            // Example: max 100 and gold threshold 10 give 1 - 0.1 = 0.9, so the medal sits 0.9 of
            // the bar's size back from its anchored position.
            AlignMedal(goldMedal.GetComponent<RectTransform>(), origin, size, 1f - (timeoutGold / timeoutMax));
            AlignMedal(silverMedal.GetComponent<RectTransform>(), origin, size, 1f - (timeoutSilver / timeoutMax));
            AlignMedal(bronzeMedal.GetComponent<RectTransform>(), origin, size, 1f - (timeoutBronze / timeoutMax));

            // Every medal icon starts visible because the timer starts full.
            bronzeMedal.GetChild(1).GetComponent<Image>().enabled = true;
            silverMedal.GetChild(1).GetComponent<Image>().enabled = true;
            goldMedal.GetChild(1).GetComponent<Image>().enabled = true;

            progress.fillAmount = 1f;

            // The mahjong controller's mode wins when that controller is present; RELAX hides the
            // whole panel.
            currentGameMode = mahjongRuleController ? mahjongRuleController.GetGameMode() : levelRuleController.GetGameMode();

            if (currentGameMode == eGameMode.RELAX)
            {
                panelTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves only the axis that matches the bar's fill direction: x for horizontal fills, y
        /// otherwise.
        /// </summary>
        private void AlignMedal(RectTransform medal, Vector2 anchoredPosition, Vector2 sizeDelta, float progressF)
        {
            var pos = medal.anchoredPosition;
            if (progress.fillMethod == Image.FillMethod.Horizontal)
                pos.x = anchoredPosition.x - (sizeDelta.x * progressF);
            else
                pos.y = anchoredPosition.y - (sizeDelta.y * progressF);
            medal.anchoredPosition = pos;
        }

        /// <summary>
        /// Checks run from gold down to bronze, so the first threshold the remaining time still
        /// beats decides the result. RELAX mode or a zero maximum always gives 3.
        /// </summary>
        public int GetStarsCount()
        {
            if (currentGameMode == eGameMode.RELAX)
            {
                return 3;
            }
            if (timeoutMax == 0)
            {
                return 3;
            }
            if (timeoutCurrent > timeoutGold)
            {
                return 3;
            }
            if (timeoutCurrent > timeoutSilver)
            {
                return 2;
            }
            if (timeoutCurrent > timeoutBronze)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Elapsed seconds, truncated. It keeps growing after the countdown passes zero, because
        /// the time goes on decreasing.
        /// </summary>
        public int GetLevelTime()
        {
            return (int)(timeoutMax - timeoutCurrent);
        }

        public float GetDayProgress()
        {
            return dayTimer.GetProgress();
        }

        /// <summary>
        /// Sums each resource value times the resource multiplier, plus the remaining whole seconds
        /// (negative clamped to 0) times the time multiplier. Example: resources 3 and 4, 20 s left
        /// and both multipliers 5 give 35 + 100 = 135.
        /// </summary>
        public int GetAllPoints()
        {
            int multiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("points.time.multiplier", 5);
            int resourceMultiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("points.resource.multiplier", 5);

            int points = 0;

            var rm = uFrameKernel.Container.Resolve<ResourceManager>();
            foreach (var res in rm.GetResources())
            {
                points += res.Value * resourceMultiplier;
            }

            points += Mathf.Clamp((int)timeoutCurrent, 0, int.MaxValue) * multiplier;
            return points;
        }

        /// <summary>
        /// A MahjongGame in the scene supplies its own score; otherwise only the resources are
        /// counted, with no time component.
        /// </summary>
        public int GetResourcesPoints()
        {
            var mahjong = FindObjectOfType<MahjongGame>();

            if (mahjong)
            {
                return mahjong.GetScores();
            }
            else
            {
                int resourceMultiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("points.resource.multiplier", 5);

                int points = 0;

                var rm = uFrameKernel.Container.Resolve<ResourceManager>();
                foreach (var res in rm.GetResources())
                {
                    points += res.Value * resourceMultiplier;
                }

                return points;
            }
        }

        public int GetTimePoints()
        {
            int multiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("points.time.multiplier", 5);

            return (int)Mathf.Clamp(timeoutCurrent, 0, int.MaxValue) * multiplier;
        }

		private void producingBuildingTimerTick()
		{
			var globalSection = ConfigDatabase.instance != null ? ConfigDatabase.instance.GetSection("globalsettings", "global") : null;
			if (globalSection != null)
			{
				float multiplier = globalSection.GetFloat("spell.fast_resources_output.multiplier", 1);
				// The day timer runs faster by the configured multiplier while the fast-resources
				// spell is active.
				float deltaTime = spellService != null && spellService.IsSpellRunning(eSpellType.FAST_RESOURCES_OUTPUT) ? Time.deltaTime * multiplier : Time.deltaTime;
                
				if (dayTimer != null && dayTimer.Tick(deltaTime))
				{
					Publish(new DayLeftEvent());
				}
			}
		}

        /// <summary>
        /// Icons turn off only when the time crosses a threshold downward within this frame, so
        /// each one changes once per crossing.
        /// </summary>
        private void currentTimeTick()
        {
            if (timeoutCurrent > 0)
            {
                float pastTime = timeoutCurrent;
                timeoutCurrent -= Time.deltaTime;
                if (pastTime >= timeoutGold && timeoutCurrent < timeoutGold)
                {
                    goldMedal.GetChild(1).GetComponent<Image>().enabled = false;
                }
                if (pastTime >= timeoutSilver && timeoutCurrent < timeoutSilver)
                {
                    silverMedal.GetChild(1).GetComponent<Image>().enabled = false;
                }
                if (pastTime >= timeoutBronze && timeoutCurrent < timeoutBronze)
                {
                    bronzeMedal.GetChild(1).GetComponent<Image>().enabled = false;
                }

                if (progress != null)
                    progress.fillAmount = Mathf.Clamp01(timeoutCurrent / timeoutMax);

                // Time over, level lose
                if (pastTime > 0 && timeoutCurrent <= 0)
                {
                    // pastTime > 0 ensures the lose event is published on the single frame the
                    // time crosses zero, and not every frame after.
                    Publish(new LevelGameLose());
                }
            }
            else
            {
                // Past zero the time keeps decreasing without UI or event changes, which makes
                // GetLevelTime grow.
                timeoutCurrent -= Time.deltaTime;
            }
        }

        public void Update()
        {
            // Nothing ticks until the kernel is loaded and while any input frame is active, such
            // as a dialogue or "pre-win".
            if (uFrameKernel.IsKernelLoaded && inputService != null && inputService.GetCurrentFrame() == null)
            {
                if (spellService != null)
                {
                    // No timer updates while spelled
                    if (spellService.IsSpellRunning(eSpellType.PAUSE_TIME) || paused)
                    {
                        return;
                    }
                }

				// Runs before the freeze check, so a freeze spell stops the level countdown but
				// not the day timer.
				producingBuildingTimerTick();

                if (spellService != null && spellService.IsSpellRunning(eSpellType.FREEZE_TIME))
                {
                    return;
                }

                // In RELAX mode time still decreases, but medals, the bar and the lose event are
                // skipped.
                if (currentGameMode == eGameMode.RELAX)
                {
                    timeoutCurrent -= Time.deltaTime;
                    return;
                }

                currentTimeTick();
            }
        }

        /// <summary>
        /// Sets paused, which stops Update until Run clears it, and tweens the bar from its current
        /// fill to full. iTween calls the named methods on this GameObject.
        /// </summary>
        public void FillProgressBarWithAnimation(float time)
        {
            paused = true;

            iTween.ValueTo(gameObject, iTween.Hash(
                "onupdate", "OnProgressTween",
                "oncomplete", "OnCompleteTween",
                "time", time,
                "from", progress.fillAmount,
                "to", 1f));
        }

        private void OnProgressTween(float val)
        {
            progress.fillAmount = val;
        }

        private void OnCompleteTween()
        {
        }
    }
}
