/*
 * Builds the level map screen: it gathers the level buttons, restores the last played level from
 * the current user profile, scrolls the view to it and animates a road marker toward the next
 * level. Awake sorts the child buttons by levelNum and writes per-scene level counts into the
 * global config. Start then fills the shared buttonData (current button, next button, highest
 * level), unlocks bonus and minigame flags, sets the scroll position and starts the road
 * animation. The animation is two chained iTween value tweens whose callbacks are invoked by name.
 * While animationRunning is set, Update locks the scroll rect; otherwise it fades the edge arrows
 * and auto-scrolls when the mouse is near a screen edge.
 */
using UnityEngine;
using System;
using uFrame.Kernel;
using Assets;
using Assets.Game.Components;
using System.Linq;
using Game.Services;
using UnityEngine.UI;
using Game.Classes;
using UniRx;

namespace Game.Components
{
    public class UIGlobalMapWindow : SystemServiceMonoBehavior
    {
        /// <summary>
        /// Fraction of the viewport width at each side that acts as a scroll zone; Update divides
        /// by it, so with 0.1 a mouse at x = 0.05 gives a left strength of 0.5.
        /// </summary>
        public const float border_c = 0.1f;
        public UnityEngine.UI.Image arrowLeft;
        public UnityEngine.UI.Image arrowRight;
        public UnityEngine.UI.ScrollRect scrollRect;
        /// <summary>
        /// Previous frame's smoothed arrow strengths, used by Update as the starting point of its
        /// Lerp.
        /// </summary>
        private float oldLeftValue;
        private float oldRightValue;
        public float scrollSpeed = 20;
        /// <summary>
        /// Filled and sorted by levelNum in Awake; every loop over it relies on Awake having run
        /// first.
        /// </summary>
        private Assets.Game.Components.UILevelMapButton[] buttons;
        /// <summary>
        /// Holds the current button, the next button and the highest levelNum found in Start;
        /// SetBonusActive reads maxLevelIdx from it, including when called from a LevelActiveEvent.
        /// </summary>
        private UILevelMapButtonData buttonData;
        public LayoutElement background;
        public Animator NextLevelRoad;
        public string RoadMovingSound;
        public string LevelSelectSound;
        /// <summary>
        /// Start position and full offset of the road marker; onUpdate places the marker at
        /// origVector + movVector * val.
        /// </summary>
        private Vector3 movVector = new Vector3();
        private Vector3 origVector = new Vector3();
        /// <summary>
        /// Set by CreateRoadAnimation and cleared by OnMovingEnd or the early-exit branch; while
        /// true, Update disables scrolling.
        /// </summary>
        private bool animationRunning;

        public void Awake()
        {
            // Sorting by levelNum lets CurrentSelection treat the array index as level order.
            buttons = GetComponentsInChildren<Assets.Game.Components.UILevelMapButton>()
                                .OrderBy(x => x.levelNum).ToArray();
            UpdateLevelCount(buttons);
            buttonData = new UILevelMapButtonData();

            // Each LevelActiveEvent may switch on the bonus flag when its next index lies past the
            // highest map level.
            this.OnEvent<LevelActiveEvent>()
                .Subscribe(e =>
                {
                    SetBonusActive(e.NextLevelIdx);
                });

            // Restores normal time scale on entering the map; the tweens below ignore time scale
            // anyway.
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Groups buttons by sceneName and stores each group's size in the global config under
        /// "&lt;this scene&gt;.&lt;sceneName&gt;". Example: three buttons with sceneName "A" in
        /// scene "map" give key "map.A" with value "3". A stored 0 or a different number is
        /// overwritten.
        /// </summary>
        private void UpdateLevelCount(UILevelMapButton[] buttons)
        {
            var group = buttons.GroupBy(b => b.sceneName).ToList();
            foreach (var gr in group)
            {
                var key = string.Format("{0}.{1}", gameObject.scene.name, gr.Key);

                // break rather than continue: a missing database or section stops processing of
                // every remaining group.
                if (ConfigDatabase.instance == null)
                {
                    break;
                }

                var globalConfig = ConfigDatabase.instance.GetSection("globalsettings", "global");
                if (globalConfig == null)
                {
                    break;
                }

                var levelCount = globalConfig.GetInt(key);
                int count = gr.Count();
                if (levelCount == 0 || levelCount != count)
                {
                    globalConfig.Set(key, count.ToString());
                }
            }
        }
        /// <summary>
        /// Deselects every button before selecting the given one, so at most one stays selected;
        /// the select sound plays only when requested and configured.
        /// </summary>
        public void Select(UILevelMapButton button, bool playsound = true)
        {
            if (playsound && !string.IsNullOrEmpty(LevelSelectSound))
            {
                SoundManager.GetInstance().PlaySound(LevelSelectSound, false, -1, -1);
            }
            for (var i = 0; i < buttons.Length; i++)
            {
                buttons[i].Deselect();
            }
            button.Select();
        }

        public void MainMenu()
        {
            if (PreloaderService.instance != null)
            {
                PreloaderService.instance.LoadScene("mainmenu", true);
            }
        }

        /// <summary>
        /// Either skips the animation (hiding the road and selecting the current level at once) or
        /// places the marker on the current button and tweens it to the next one. It skips when the
        /// last played level is the highest on the map, when either button is missing or when the
        /// next button is not available.
        /// </summary>
        private void CreateRoadAnimation(MapLevelData from, UILevelMapButtonData buttonData)
        {
            animationRunning = true;
            if (buttonData != null)
            {
                if ((from != null && from.levelIdx == buttonData.maxLevelIdx)
                    || buttonData.button == null
                    || buttonData.nextButton == null
                    || !buttonData.nextButton.isAvailable)
                {
                    NextLevelRoad.gameObject.SetActive(false);
                    animationRunning = false;
                    CurrentSelection();
                    return;
                }
            }

            if (buttonData != null && buttonData.nextButton != null && buttonData.button != null)
            {
                // Positions are world-space; movVector is the world offset from the current button
                // to the next.
                NextLevelRoad.gameObject.transform.position = buttonData.button.GetComponent<RectTransform>().position;
                NextLevelRoad.gameObject.SetActive(true);

                origVector = NextLevelRoad.gameObject.transform.position;
                movVector = buttonData.nextButton.GetComponent<RectTransform>().position - buttonData.button.GetComponent<RectTransform>().position;

                // A 1.5 s linear tween that only waits: onWait does nothing, and completion calls
                // onWaitEnd, which starts the visible movement.
                iTween.ValueTo(this.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1.0f,
                    "time", 1.5f,
                    "ignoretimescale", true,
                    "oncomplete", "onWaitEnd",
                    "onCompleteTarget", this.gameObject,
                    "easetype", iTween.EaseType.linear,
                    "onupdate", "onWait"
                ));
            }
        }

        void onWait(float val)
        {
        }

        /// <summary>
        /// Plays the road sound, then runs a 2 s linear tween from 0 to 1 that drives onUpdate and
        /// ends in OnMovingEnd.
        /// </summary>
        void onWaitEnd()
        {
            if (!string.IsNullOrEmpty(RoadMovingSound))
            {
                SoundManager.GetInstance().PlaySound(RoadMovingSound, false, -1, -1);
            }

            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", 0f,
                "to", 1.0f,
                "time", 2f,
                "ignoretimescale", true,
                "oncomplete", "OnMovingEnd",
                "onCompleteTarget", this.gameObject,
                "easetype", iTween.EaseType.linear,
                "onupdate", "onUpdate"));
        }

        /// <summary>
        /// val goes from 0 to 1, so at 0.5 the marker sits halfway between the two buttons.
        /// </summary>
        void onUpdate(float val)
        {
            NextLevelRoad.gameObject.transform.position = origVector + movVector * val;
        }

        /// <summary>
        /// Selection is applied only once the road arrives; clearing animationRunning afterwards
        /// lets Update re-enable scrolling.
        /// </summary>
        void OnMovingEnd()
        {
            NextLevelRoad.gameObject.SetActive(false);
            CurrentSelection();
            animationRunning = false;
        }

        /// <summary>
        /// Reads mode-prefixed keys from the current profile: latest_bonus_level when
        /// islastbonuslevel is true, otherwise latest_level. With no profile it returns level 0
        /// with both flags false.
        /// </summary>
        MapLevelData GetLevelIdx()
        {
            int levelidx = 0;
            bool islastbonuslevel = false;
            bool islastlevelInGroup = false;

            var profile = Game.Classes.UserProfileManager.GetInstance().GetCurrentProfile(true);


            if (profile != null)
            {
                islastbonuslevel = profile.GetStorageObject<bool>(profile.MODE_PREFIX("islastbonuslevel"));
                if (islastbonuslevel)
                {
                    levelidx = profile.GetStorageInt(profile.MODE_PREFIX("latest_bonus_level"));
                }
                else
                {
                    levelidx = profile.GetStorageInt(profile.MODE_PREFIX("latest_level"));
                }
                islastlevelInGroup = profile.GetStorageObject<bool>(profile.MODE_PREFIX("islastlevelInGroup"));
            }
            MapLevelData ret = new MapLevelData();
            ret.levelIdx = levelidx;
            ret.islastbonuslevel = islastbonuslevel;
            ret.islastlevelInGroup = islastlevelInGroup;
            return ret;
        }
        /// <summary>
        /// Sets bonuslevelactive only when nextLevelIdx exceeds maxLevelIdx and the flag is still
        /// false; the profile is saved whenever it exists, even if nothing changed.
        /// </summary>
        void SetBonusActive(int nextLevelIdx)
        {
            var profile = Game.Classes.UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (profile != null)
            {
                bool bonusactive = profile.GetStorageObject<bool>(profile.MODE_PREFIX("bonuslevelactive"));
                if (nextLevelIdx > buttonData.maxLevelIdx && bonusactive == false)
                {                  
                    profile.storage[profile.MODE_PREFIX("bonuslevelactive")] = true;
                }
                UserProfileManager.GetInstance().Save();
            }
        }

        /// <summary>
        /// The flag key joins sceneName and levelNum, e.g. sceneName "pub" with levelNum 5 gives
        /// "pub_5_avalible" before MODE_PREFIX. The flag is set and the button activated only the
        /// first time.
        /// </summary>
        void SetMinigameActive(UILevelMapButton minigameButton)
        {
            var profile = Game.Classes.UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (profile != null)
            {
                if (minigameButton != null)
                {
                    string availableMinigameSettings = profile.MODE_PREFIX(string.Format("{0}_{1}_avalible", minigameButton.sceneName, minigameButton.levelNum));
                    bool minigameAvailable = profile.GetStorageObject<bool>(availableMinigameSettings);

                    if (minigameAvailable == false)
                    {
                        profile.storage[availableMinigameSettings] = true;
                        minigameButton.SetActive(true);
                    }
                }
                UserProfileManager.GetInstance().Save();
            }
        }

        /// <summary>
        /// Finds the button of the stored level. If it is not a group's last level and not the
        /// final array entry, it selects the next level's button when that one is available and not
        /// group-last, otherwise the matched button. Example: stored level 4 with button 5
        /// available selects 5. If the match is the final array entry, nothing is selected.
        /// </summary>
        void CurrentSelection()
        {
            MapLevelData levelData = GetLevelIdx();
            for (var i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].levelNum == levelData.levelIdx)
                {
                    if (!buttons[i].isLastLevelInGroup)
                    {
						if (i < buttons.Length-1)
						{
                            var otherAvailableButton = buttons.FirstOrDefault(b => b.isAvailable && b.levelNum == levelData.levelIdx+1 && !b.isLastLevelInGroup);
                            if (otherAvailableButton!=null)
							{
                                Select(otherAvailableButton);								
							}
							else
							{
                                Select(buttons[i]);
							}
						}
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the loop must fill buttonData before the bonus check, the scroll
        /// computation and CreateRoadAnimation read it.
        /// </summary>
        public void Start()
        {
            MapLevelData levelData = GetLevelIdx();
            Debug.Log(string.Format("Autoselect level: {0}, is Mahjong: {1}", levelData.levelIdx, levelData.islastlevelInGroup));

            Vector3 scrollToPos = Vector3.zero;
            // One pass collects the current button, the next button and the highest levelNum.
            for (var i = 0; i < buttons.Length; i++)
            {
                var b = buttons[i];
                if (b.levelNum == levelData.levelIdx)
                {
                    if (!b.isLastLevelInGroup)
                    {
                        buttonData.button = b;
                        Select(b, false);
                    }
                }
                if (b.levelNum == levelData.levelIdx + 1)
                {
                    if (!b.isLastLevelInGroup)
                    {
                        buttonData.nextButton = b;
                    }
                }
                if (buttonData.maxLevelIdx < b.levelNum)
                {
                    buttonData.maxLevelIdx = b.levelNum;
                }
            }
            var profile = Game.Classes.UserProfileManager.GetInstance().GetCurrentProfile(true);
            // If the profile already holds true under the level key just past the highest map
            // level, the bonus flag is activated.
            if (profile != null && profile.GetStorageObject<bool>(profile.MODE_PREFIX(UILevelMapButton.GetLevelKey(buttonData.maxLevelIdx + 1))))
            {
                SetBonusActive(buttonData.maxLevelIdx + 1);
            }

            // For each levelGroup, when every non-final button shows at least one enabled star,
            // the group's final button is unlocked as a minigame. A group whose buttons are all
            // group-last passes this test.
            var group = buttons.GroupBy(b => b.levelGroup).ToList();
            foreach (var gr in group)
            {
                if (gr != null)
                {
                    if (gr.Where(b => !b.isLastLevelInGroup).All(b => b.starImages != null && b.starImages.Where(i => i.enabled).Count() > 0))
                    {
                        SetMinigameActive(gr.FirstOrDefault(b => b.isLastLevelInGroup));
                    }
                }
            }

            // When the current button is not available, the index steps back one, which changes
            // the scroll branch below and the end-of-map check in CreateRoadAnimation.
            if (buttonData.button != null && buttonData.button.isAvailable == false)
            {
                levelData.levelIdx = levelData.levelIdx - 1;
            }

            if (buttonData.button != null)
            {
                // Below the highest level the view targets the next button when one was found; at
                // the top it stays on the current one.
                if (levelData.levelIdx < buttonData.maxLevelIdx)
                {                    
                    scrollToPos = buttonData.nextButton != null 
                        ? buttonData.nextButton.GetComponent<RectTransform>().localPosition 
                        : buttonData.button.GetComponent<RectTransform>().localPosition;
                }
                else
                {                 
                    scrollToPos = buttonData.button.GetComponent<RectTransform>().localPosition;
                }
            }

            // Maps the button's local x onto a 0..1 scroll value, taking x as measured from the
            // centre of a background of preferredWidth. Example: width 2000 and x = 500 give (500
            // + 1000) / 2000 = 0.75. Without a background the view goes to 0.
            float maxval = background != null ? background.preferredWidth : 0;
            float origin = maxval / 2f;
            scrollRect.horizontalNormalizedPosition = maxval > 0 ? (scrollToPos.x + origin) / maxval : 0;
            CreateRoadAnimation(levelData, buttonData);
        }

        /// <summary>
        /// Updates the pub flags first, counting this level as done, then stores islastlevelInGroup
        /// and loads either the comics scene or sceneName plus levelNum, e.g. "level" and 3 give
        /// "level3".
        /// </summary>
        public void Play(UILevelMapButton button)
        {
            UnlockPubAchievements(button);

            var profile = Game.Classes.UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (profile != null)
            {
                profile.storage[profile.MODE_PREFIX("islastlevelInGroup")] = button.isLastLevelInGroup;
            }
            PreloaderService.instance.LoadScene(!button.Comics ? button.sceneName + button.levelNum 
                                                               : button.comicsSceneName, true);
        }

        /// <summary>
        /// Plays the first selected button; does nothing when none is selected.
        /// </summary>
        public void Play()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].isSelected)
                {
                    Play(buttons[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// A group counts as finished when each non-final button shows an enabled star or is the
        /// button about to be played. CanOpenPub is set when the played button's group is finished;
        /// IsLastPub is set when every group is. Both are only ever set to true here.
        /// </summary>
        public void UnlockPubAchievements(UILevelMapButton button)
        {
            var group = buttons.GroupBy(b => b.levelGroup).ToList();
            int groupCount = 0;

            for (int i = 0; i < group.Count; i++)
            {
                var buttonGroup = group[i].ToList();
                if (buttonGroup.Where(b => !b.isLastLevelInGroup).All(b => b.starImages != null && b.starImages.Count(img => img.enabled) > 0 || b == button))
                {
                    if (group[i].Key == button.levelGroup)
                    {
                        LevelRuleController.CanOpenPub = true;
                    }
                    groupCount += 1;
                }
            }

            if (group.Count > 0 && group.Count == groupCount)
            {
                LevelRuleController.IsLastPub = true;
            }
        }

        public void Update()
        {
            if (animationRunning)
            {
                scrollRect.enabled = false;
                return;
            }
            else
            {
                scrollRect.enabled = true;
            }

            var mouseViewportPos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            // Strengths run 0..1. Example: x = 0.95 gives right = clamp(0.05, 0, 0.1) * 10 = 0.5.
            float left = Mathf.Clamp(border_c - mouseViewportPos.x, 0.0f, border_c) * (1 / border_c);
            float right = Mathf.Clamp(mouseViewportPos.x - (1.0f - border_c), 0.0f, border_c) * (1 / border_c);
            // A factor of 100 when the value falls and 2 when it rises: the arrows fade in slowly
            // and drop almost at once.
            left = Mathf.Lerp(oldLeftValue, left, Time.deltaTime * (left < oldLeftValue ? 100 : 2));
            right = Mathf.Lerp(oldRightValue, right, Time.deltaTime * (right < oldRightValue ? 100 : 2));
            // Holding the mouse button zeroes both strengths, so edge scrolling stops during a
            // drag.
            if (Input.GetMouseButton(0))
            {
                left = right = 0;
            }
            arrowLeft.color = new Color(1, 1, 1, left);
            arrowRight.color = new Color(1, 1, 1, right);

            // Each frame moves by deltaTime * scrollSpeed * strength, clamped to 0..1; at 60 fps
            // with speed 20 and strength 0.5 that is about 0.17 per frame.
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition + Time.deltaTime * scrollSpeed * right);
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition - Time.deltaTime * scrollSpeed * left);
            oldLeftValue = left;
            oldRightValue = right;
        }

        public void OnApplicationFocus(bool hasFocus)
        {
        }
    }
}
