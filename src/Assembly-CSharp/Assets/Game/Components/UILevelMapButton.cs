/*
 * A level-map button reads the current profile's best-star record and unlock flag for its scene
 * and level number, and sets its sprite, text colour, label and star images to match. It reports
 * clicks to the global map window: on an available button, a single click asks the map window to
 * select it, and a second click within half a second asks it to play the level. Select and
 * Deselect are called from outside to tint the button. While the button is selected, Update moves
 * a scene object named fx-icon-loop onto it. Locked buttons show a hint object while hovered and
 * put it back on exit.
 */
namespace Assets.Game.Components
{
    using Assets.Game.Services;
    using global::Game.Classes;
    using global::Game.Components;
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class UILevelMapButton : MonoBehaviour, IEventSystemHandler, IPointerExitHandler, IPointerEnterHandler
    {
        public bool isSelected;
        public Image[] starImages;
        private UnityEngine.UI.Text textComponent;
        public string text;
        public GameObject levelHint;
        /// <summary>
        /// Local position the hint had in Awake; OnPointerExit restores it after OnPointerEnter has
        /// moved the hint beside this button.
        /// </summary>
        private Vector3 levelHintDefaultPosition;
        public Sprite enableSprite;
        public Sprite disableSprite;
        public int levelNum;
        /// <summary>
        /// When true, Awake makes the button available whatever the stored unlock flags say.
        /// </summary>
        public bool overrideIsAvailable;
        public string levelGroup;
        public bool isLastLevelInGroup;
        private Image buttonImage;
        private UnityEngine.UI.Button button;
        public bool isAvailable;
        private int stars;
        /// <summary>
        /// Realtime of the previous click on an available button. It starts at zero, so a first
        /// click is treated as a double click only within half a second of startup.
        /// </summary>
        private float lastClickTime;
        /// <summary>
        /// Text colour the label had in Awake, put back whenever the button becomes available.
        /// </summary>
        private Color currentColor;
        public bool Comics;
        public string comicsSceneName;
        private int clickCount;
        /// <summary>
        /// Prefix of the profile keys and the hint key; for example, level 3 of scene "level" reads
        /// the flag "level_3_avalible" after MODE_PREFIX.
        /// </summary>
        public string sceneName = "level";

        public void Select()
        {
            this.isSelected = true;
            if (this.isAvailable)
            {
                this.buttonImage.color = new Color(1f, 1f, 1f, 1f);
            }
        }

        public void Deselect()
        {
            if (this.isAvailable)
            {
                // Only available buttons are dimmed to the grey tint; locked ones keep their
                // current colour.
                this.buttonImage.color = new Color(0.78039217f, 0.78039217f, 0.78039217f, 1f);
            }
            this.isSelected = false;
        }

        public void Awake()
        {
            // The hint's authored position is saved before it is hidden, so each hover can start
            // from it.
            if (this.levelHint != null)
            {
                this.levelHintDefaultPosition = this.levelHint.transform.localPosition;
                this.levelHint.SetActive(false);
            }
            this.textComponent = base.GetComponentInChildren<UnityEngine.UI.Text>();
            // Star images are the child images whose names start with "star", in hierarchy order;
            // the loop below shows the first stars of them.
            this.starImages = base.GetComponentsInChildren<UnityEngine.UI.Image>().Where<UnityEngine.UI.Image>(x => x.name.StartsWith("star")).ToArray<UnityEngine.UI.Image>();
            this.buttonImage = base.GetComponent<UnityEngine.UI.Image>();
            this.button = base.GetComponent<UnityEngine.UI.Button>();
            // The authored text colour is cached before any greying, so SetActive can restore it.
            this.currentColor = this.textComponent.color;
            UserProfile currentProfile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            this.stars = currentProfile.GetStorageObject<int>(currentProfile.MODE_PREFIX(ScoreService.GetKeyBestStarsRecord(this.levelNum, this.sceneName)));
            string key = currentProfile.MODE_PREFIX(string.Format("{0}_{1}_avalible", this.sceneName, this.levelNum));
            // The button is available if its own level flag is set, if the profile-wide openmap
            // flag is set, or if the override is on. Both keys pass through MODE_PREFIX.
            this.isAvailable = (currentProfile.GetStorageObject<bool>(key) || currentProfile.GetStorageObject<bool>(currentProfile.MODE_PREFIX("openmap"))) || this.overrideIsAvailable;
            this.buttonImage.sprite = !this.isAvailable ? this.disableSprite : this.enableSprite;
            this.textComponent.color = !this.isAvailable ? Color.grey : this.currentColor;
            // The label comes from the inspector text, then any text already on the child, then
            // the one-based level number; for example, levelNum 4 shows "5".
            this.textComponent.text = !string.IsNullOrEmpty(this.text) ? this.text : !string.IsNullOrEmpty(this.textComponent.text) ? this.textComponent.text : (this.levelNum + 1).ToString();
            foreach (Image image in this.starImages)
            {
                image.enabled = false;
            }
            // Enables the first stars images; for example, a record of 2 shows the first two
            // found.
            for (int i = 0; i < this.stars; i++)
            {
                this.starImages[i].enabled = true;
            }
            this.button.onClick.AddListener(delegate {
                if (this.isAvailable)
                {
                    // Realtime is used, so the double-click window does not depend on timeScale.
                    if ((Time.realtimeSinceStartup - this.lastClickTime) < 0.5f)
                    {
                        UIGlobalMapWindow.FindObjectOfType<UIGlobalMapWindow>().Play(this);
                    }
                    else
                    {
                        UIGlobalMapWindow.FindObjectOfType<UIGlobalMapWindow>().Select(this, true);
                    }
                    // This is set after both branches, so a third quick click also counts as a
                    // double click.
                    this.lastClickTime = Time.realtimeSinceStartup;
                }
            });
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if ((this.levelHint != null) && !this.isAvailable)
            {
                RectTransform component = base.GetComponent<RectTransform>();
                Vector3 localPosition = base.transform.localPosition;
                if (component != null)
                {
                    // Moves the hint vertically by this button's height plus 20 units, with the
                    // sign chosen by UpOrBottomOffset.
                    localPosition.y += this.UpOrBottomOffset(component, this.levelHint.GetComponent<RectTransform>(), component.rect.height + 20f, true);
                    // The hint keeps its own depth rather than the button's.
                    localPosition.z = this.levelHint.transform.localPosition.z;
                }
                this.levelHint.transform.localPosition = localPosition;
                UnityEngine.UI.Text componentInChildren = this.levelHint.GetComponentInChildren<UnityEngine.UI.Text>(true);
                if (componentInChildren != null)
                {
                    componentInChildren.text = TR._(string.Format("{0}{1}.hint", this.sceneName, this.levelNum));
                }
                this.levelHint.SetActive(true);
            }
        }

        /// <summary>
        /// Returns a signed vertical offset. It needs room, the absolute local y of currentPoint
        /// plus newPoint's height plus offset, and compares that with the absolute anchored y of
        /// currentPoint's parent. Example: local y -100, offset 60 and hint height 60 need 220
        /// units. With a parent y of 300 there is room, and alreadyUp true gives +60. With no room
        /// it returns the offset negated after taking the sign of this object's local y.
        /// </summary>
        private float UpOrBottomOffset(RectTransform currentPoint, RectTransform newPoint, float offset, bool? alreadyUp = new bool?())
        {
            RectTransform component = currentPoint.parent.GetComponent<RectTransform>();
            float module = component.anchoredPosition.y;
            module = this.GetModule(module);
            float requiredSpace = this.GetModule(currentPoint.localPosition.y) + newPoint.rect.height + offset;
            offset = offset * Mathf.Sign(base.transform.localPosition.y);
            if (!(module > requiredSpace))
            {
                return -1f * offset;
            }
            if (!alreadyUp.HasValue)
            {
                return offset;
            }
            return alreadyUp.Value ? this.GetModule(offset) : (this.GetModule(offset) * -1f);
        }

        /// <summary>
        /// Absolute value computed as the square root of the square; for example, -3 gives 3.
        /// </summary>
        private float GetModule(float value)
        {
            return (float) Math.Sqrt(Math.Pow(value, 2.0));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if ((this.levelHint != null) && !this.isAvailable)
            {
                this.levelHint.transform.localPosition = this.levelHintDefaultPosition;
                this.levelHint.SetActive(false);
            }
        }

        /// <summary>
        /// Changes only availability, sprite and text colour; stars and label stay as set in Awake.
        /// The click listener reads isAvailable on each click, so this takes effect at once.
        /// </summary>
        public void SetActive(bool value)
        {
            this.isAvailable = value;
            this.buttonImage.sprite = !this.isAvailable ? this.disableSprite : this.enableSprite;
            this.textComponent.color = !this.isAvailable ? Color.grey : this.currentColor;
        }

        public void Update()
        {
            if (this.isSelected)
            {
                // A selected button moves the scene object named fx-icon-loop to its own world
                // position each frame.
                GameObject.Find("fx-icon-loop").transform.position = base.GetComponent<RectTransform>().position;
            }
        }

        /// <summary>
        /// Builds the unprefixed availability key for scene "level"; for example, 7 gives
        /// level_7_avalible, the same text Awake builds before MODE_PREFIX.
        /// </summary>
        public static string GetLevelKey(int levelNum)
        {
            return string.Format("level_{0}_avalible", levelNum);
        }

        /// <summary>
        /// Same pattern with a double underscore; for example, 2 gives mahjong__2_avalible.
        /// </summary>
        public static string GetMahjongLevelKey(int levelNum)
        {
            return string.Format("mahjong__{0}_avalible", levelNum);
        }
    }
}
