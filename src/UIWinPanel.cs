/*
 * Victory window. ShowAdvanced and ShowMahjongAdvance publish the score, fill in the current time
 * text, show the panel and start a coroutine. That coroutine reveals the stars one by one and
 * counts the time, resource and total points up on screen. Only ShowAdvanced also unlocks and
 * announces the next level. ExitMap and Restart load the follow-up scene through PreloaderService.
 * Show pushes the panel's input layer and Hide pops it, so the two must stay paired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using Game.Classes;
using Game.Services;
using Assets.Game.Services;
using Assets.Game.Components;

namespace Game.Components
{
    public class UIWinPanel : BaseWindow
    {

        public Text currentTimeText;
        public Text bestTimeText;
        public Text bestResourcesText;
        public Text allPointsText;

        public Image[] stars;

        InputService inputService;

        public override void Awake()
        {
            base.Awake();
            // The stars start hidden so WinPanelShow can reveal them one at a time.
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].gameObject.SetActive(false);
            }
        }
        public override void KernelLoaded()
        {
            base.KernelLoaded();
            inputService = uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>();
            gameObject.SetActive(false);
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            group.alpha = 0;
            // This override sets alpha, interactivity and raycast blocking itself around a 0.2 s
            // fade-in.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "onupdate", "OnAlphaUpdate", "time", 0.2f));
            group.interactable = true;
            group.blocksRaycasts = true;

            this.inputService.Push("ui-win-panel");
        }

        /// <summary>
        /// Formats seconds as zero-padded minutes and seconds, so 125 gives "02:05". Minutes are
        /// not capped, so 6000 gives "100:00".
        /// </summary>
        public string FormatTime(int time)
        {
            int minutes = time/60;
            string min = minutes.ToString();
            string sec = (time % 60).ToString();
            while (min.Length < 2)
            {
                min = "0" + min;
            }
            while (sec.Length < 2)
            {
                sec = "0" + sec;
            }

            return string.Format("{0}:{1}", min, sec);
        }

        /// <summary>
        /// Marks the given level key as unlocked in the current profile under its mode prefix and
        /// saves the profile. With no profile, nothing happens.
        /// </summary>
        void SetNextLevelActive(string levelKey)
        {
            UserProfile up = UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (up != null)
            {
                up.storage[up.MODE_PREFIX(levelKey)] = true; // Разблокировка следующего этапа на глобальной карте
                UserProfileManager.GetInstance().Save();

            }
        }

        public void ShowAdvanced(int starCount, int time, int points)
        {

            // The current level index comes from LevelSettingsService, and the next level is that
            // index plus one.
            int levelIdx = uFrame.Kernel.uFrameKernel.Container.Resolve<LevelSettingsService>().currentLevel;

            ScoreData scoreData = new ScoreData();
            scoreData.starsCount = starCount;
            scoreData.time = time;
            scoreData.pointsCount = points;

            // The points argument goes only into ScoreData; the on-screen counters use
            // LevelTimeService values instead.
            this.Publish(scoreData);

            // The unlock is saved immediately, before the panel is shown, so it holds even if the
            // player leaves the panel at once.
            SetNextLevelActive(UILevelMapButton.GetLevelKey(levelIdx + 1));

            this.Publish(new LevelActiveEvent() { NextLevelIdx = levelIdx + 1 });

            string timeFormatted = FormatTime(time);

            // The translated template gets the formatted time in its time placeholder.
            currentTimeText.text = Game.Utils.Template._(TR._("ui.winpanel.currenttimetext"), new System.Collections.Generic.Dictionary<string, string>() { { "time", timeFormatted } });

            Show();

            StartCoroutine(WinPanelShow(starCount, uFrame.Kernel.uFrameKernel.Container.Resolve<LevelTimeService>().GetTimePoints(), uFrame.Kernel.uFrameKernel.Container.Resolve<LevelTimeService>().GetResourcesPoints()));
            StartCoroutine(_BlackFade());
        }

        /// <summary>
        /// Mahjong variant: the score is tagged with the "mahjong_" prefix, and no level is
        /// unlocked or announced.
        /// </summary>
        public void ShowMahjongAdvance(int starCount, int time, int points, int level)
        {

            ScoreData scoreData = new ScoreData();
            scoreData.starsCount = starCount;
            scoreData.time = time;
            scoreData.pointsCount = points;
            scoreData.levelNameBegin = "mahjong_";

            this.Publish(scoreData);

            string timeFormatted = FormatTime(time);

            currentTimeText.text = Game.Utils.Template._(TR._("ui.winpanel.currenttimetext"), new System.Collections.Generic.Dictionary<string, string>() { { "time", timeFormatted } });

            Show();

            StartCoroutine(WinPanelShow(starCount, uFrame.Kernel.uFrameKernel.Container.Resolve<LevelTimeService>().GetTimePoints(), uFrame.Kernel.uFrameKernel.Container.Resolve<LevelTimeService>().GetResourcesPoints()));
            StartCoroutine(_BlackFade());
        }

        IEnumerator _BlackFade()
        {
           

            yield return null;
        }

        /// <summary>
        /// Reveals starCount stars 0.3 s apart, so starCount must not exceed the length of the
        /// stars array. Each counter then climbs by 10 per frame and is clamped to its target, so a
        /// target of 25 shows 10, 20, 25. A target of zero skips that counter. The total counts up
        /// to time plus resource points, with a one-second pause between counters.
        /// </summary>
        IEnumerator WinPanelShow(int starCount, int timePoints, int resourcePoints)
        {
            int tSpeed = 10;
            for (int i = 0; i < starCount; i++)
            {
                stars[i].gameObject.SetActive(true);
                yield return new WaitForSeconds(0.3f);
            }


            int timePointsLocal = 0;

            while (timePointsLocal != timePoints)
            {
                timePointsLocal += tSpeed;
                timePointsLocal = Mathf.Clamp(timePointsLocal, 0, timePoints);
                bestTimeText.text = timePointsLocal.ToString();
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(1f);


            int resourcePointsLocal = 0;

            while (resourcePointsLocal != resourcePoints)
            {
                resourcePointsLocal += tSpeed;
                resourcePointsLocal = Mathf.Clamp(resourcePointsLocal, 0, resourcePoints);
                bestResourcesText.text = resourcePointsLocal.ToString();
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(1f);


            int allPointsLocal = 0;

            while (allPointsLocal != resourcePoints + timePoints)
            {
                allPointsLocal += tSpeed;
                allPointsLocal = Mathf.Clamp(allPointsLocal, 0, resourcePoints + timePoints);
                allPointsText.text = allPointsLocal.ToString();
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Pops the input layer that Show pushed.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            this.inputService.Pop();
        }

        /// <summary>
        /// Loads a cutscene scene if the scene holds a CutsceneAfterWin, otherwise the chapter
        /// window's map. Without a PreloaderService, nothing loads.
        /// </summary>
        public void ExitMap()
        {
            PreloaderService p = PreloaderService.instance;
            if (p != null)
            {
                CutsceneAfterWin cutscene = FindObjectOfType<CutsceneAfterWin>();
                if (cutscene != null)
                {
                    p.LoadScene(cutscene.CutsceneScene);
                }
                else
                {
                    p.LoadScene(UiSelectChapter.instance.mapName);
                }
                
            }
        }

        /// <summary>
        /// Reloads the current level by name through the preloader.
        /// </summary>
        public void Restart()
        {
            PreloaderService p = PreloaderService.instance;
            if (p != null)
            {
                LevelSettingsService settings = uFrame.Kernel.uFrameKernel.Container.Resolve<LevelSettingsService>();
                if (settings != null)
                {
                    p.LoadScene(settings.currentLevelName);
                }
            }
        }

        public void Update()
        {
        }
    }
}
