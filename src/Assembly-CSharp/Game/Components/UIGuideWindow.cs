/*
 * A strategy-guide window builds one button per guide entry from localisation keys and sprites
 * under Resources/StrategyGuide, and shows the selected entry's text and image. Awake loads the
 * sprites, fills the pre-placed default button for the first map and scene, and then SetContent
 * clones headers and buttons for every map-scene pair, using level counts from the global settings
 * section. After that the window hides itself. On the first Update after the kernel loads, it
 * selects the button whose LevelName matches the current GameScene name and scrolls to it. Show
 * pauses time and pushes an input frame, and Hide restores both.
 */
namespace Game.Components
{
    using Assets.Game.Components;
    using Game.Classes;
    using Game.Services;
    using Game.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class UIGuideWindow : BaseWindow
    {
        public static UIGuideWindow instance;
        public UnityEngine.UI.Text TextInfoPanel;
        public Scrollbar TextScrollbar;
        public UnityEngine.UI.Image ImageInfoPanel;
        public UIGuideContent content;
        public Scrollbar ButtonScrollbar;
        /// <summary>
        /// Each map is paired with each scene name into map.scene keys for settings and
        /// localisation. Awake reads maps[0] and sceneNames[0] when a default button exists.
        /// </summary>
        public string[] maps;
        public string[] sceneNames;
        /// <summary>
        /// Indexed by running level position across all map-scene pairs. Awake sizes it to the
        /// number of loaded sprites, and entries stay null where no button was made.
        /// </summary>
        private UIGuideButton[] buttons;
        private Sprite[] sprites;
        private InputService inputService;
        /// <summary>
        /// The timeScale in effect before Show set it to zero; Hide restores it.
        /// </summary>
        private float SavedTimeScale = 1f;
        /// <summary>
        /// Stays true until the first Update after kernel load has tried to select the current
        /// level's button, so that happens once.
        /// </summary>
        private bool singleToggle = true;

        private void ButtonToggle(UIGuideButton button)
        {
            if (button != null)
            {
                // Every guide button in the scene is deselected before this one is selected.
                this.UpdateButtons();
                button.Select();
                if (this.TextScrollbar != null)
                {
                    this.TextScrollbar.value = 1f;
                }
                if (this.TextInfoPanel != null)
                {
                    this.TextInfoPanel.text = TR._(button.TextInfo);
                    RectTransform component = this.TextInfoPanel.GetComponent<RectTransform>();
                    if (component != null)
                    {
                        // The text rect is sized to the text's preferred height plus one font
                        // size, so the scroll area matches the new text.
                        component.sizeDelta = new Vector2(component.sizeDelta.x, this.TextInfoPanel.preferredHeight + this.TextInfoPanel.fontSize);
                    }
                }
                if (this.ImageInfoPanel != null)
                {
                    this.ImageInfoPanel.sprite = button.ImageInfo;
                }
                // StartCoroutine cannot run on an inactive object, so the scrollbar check is
                // skipped while the window is hidden; Start also runs it.
                if (base.isActiveAndEnabled)
                {
                    base.StartCoroutine(this.VisibleScroll());
                }
            }
        }

        /// <summary>
        /// The wait uses real time, so it still ends while Show holds timeScale at zero.
        /// </summary>
        private IEnumerator VisibleScroll()
        {
            if (this.TextScrollbar != null)
            {
                yield return new WaitForSecondsRealtime(0.1f);
                this.VisibleScrollbar();
            }
            yield return null;
        }

        private void VisibleScrollbar()
        {
            // Hides the scrollbar when its handle fills the track, with size at or near 1, meaning
            // all the text fits; otherwise shows it.
            if ((this.TextScrollbar.size == 1f) || (this.TextScrollbar.size >= 0.999999f))
            {
                this.TextScrollbar.gameObject.SetActive(false);
            }
            else
            {
                this.TextScrollbar.gameObject.SetActive(true);
            }
        }

        private T[] GetFiles<T>(string resourcePath) where T: UnityEngine.Object
        {
            return Resources.LoadAll<T>(resourcePath);
        }

        /// <summary>
        /// Reads text key sg.&lt;key&gt;_&lt;idx&gt; and sprite sg.&lt;key&gt;_&lt;idx+1&gt;; for
        /// example, key m.s with idx 2 reads sg.m.s_2 and sprite sg.m.s_3. If TR._ returns the key
        /// unchanged, or no such sprite exists, the generic sg.&lt;key&gt; text or sprite is used.
        /// A null button is returned as is.
        /// </summary>
        private UIGuideButton SetButtonData(UIGuideButton button, int idx, string key)
        {
            string textKey = string.Format("sg.{0}_{1}", key, idx);
            string textInfo = TR._(textKey);
            string imgKey = string.Format("sg.{0}_{1}", key, idx + 1);
            string otherKey = string.Format("sg.{0}", key);
            Sprite sprite = sprites.FirstOrDefault<Sprite>(delegate (Sprite s) {
                return s.name == imgKey;
            });
            if (button != null)
            {
                button.TextInfo = textKey.Equals(textInfo) ? TR._(otherKey) : textInfo;
                button.ImageInfo = (sprite != null) ? sprite : sprites.FirstOrDefault<Sprite>(delegate (Sprite s) {
                    return s.name == otherKey;
                });
            }
            return button;
        }

        private void SetContent()
        {
            int buttonOffset = 0;
            // Per scene name, how many levels earlier maps already gave it, so level names keep
            // counting across maps.
            Hashtable sceneLevelCounts = new Hashtable();
            if ((this.content != null) && (ConfigDatabase.instance != null))
            {
                for (int i = 0; i < this.maps.Length; i++)
                {
                    string map = this.maps[i];
                    for (int j = 0; j < this.sceneNames.Length; j++)
                    {
                        if (!sceneLevelCounts.ContainsKey(this.sceneNames[j]))
                        {
                            sceneLevelCounts.Add(this.sceneNames[j], 0);
                        }
                        string key = string.Format("{0}.{1}", map, this.sceneNames[j]);
                        IniSectionAccessor section = ConfigDatabase.instance.GetSection("globalsettings", "global");
                        // A missing settings section or key gives zero levels, so that pair adds
                        // no buttons and does not advance the offset.
                        int levelCount = (section == null) ? 0 : section.GetInt(key, 0);
                        string headerKey = string.Format("sg.{0}.header", key);
                        string headerText = TR._(headerKey);
                        // A header is added only when its translation exists; the very first pair
                        // reuses the existing header instead of cloning one.
                        if (!headerKey.Equals(headerText))
                        {
                            if ((((i == 0) && (j == 0)) && (this.content.header != null)))
                            {
                                this.content.header.text = headerText;
                            }
                            else
                            {
                                this.content.CloneHeader(headerText);
                            }
                        }
                        // For the first map and scene, level 0 is the default button Awake already
                        // filled, so cloning starts at 1.
                        int firstLevel = ((i == 0) && (j == 0)) ? 1 : 0;
                        for (int k = firstLevel; k < levelCount; k++)
                        {
                            // The sg.<key>.button translation is used as a format string with the
                            // one-based level number as the button label.
                            this.buttons[k + buttonOffset] = this.SetButtonData(this.content.CloneDefaultButton(string.Format(TR._(string.Format("sg.{0}.button", key)), k + 1)), k, key);
                            if (this.buttons[k + buttonOffset] != null)
                            {
                                // For example, if earlier maps gave scene s three levels, level
                                // k=1 here is named s4.
                                int levelNumber = ((int) sceneLevelCounts[this.sceneNames[j]]) + k;
                                this.buttons[k + buttonOffset].LevelName = this.sceneNames[j] + levelNumber;
                            }
                        }
                        // Advances the per-scene count and the overall button offset by this
                        // pair's level count.
                        sceneLevelCounts[this.sceneNames[j]] = ((int) sceneLevelCounts[this.sceneNames[j]]) + levelCount;
                        buttonOffset += levelCount;
                    }
                }
            }
        }

        public override void Awake()
        {
            instance = this;
            this.inputService = uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>(null, false, new object[0]);
            base.Awake();
            this.sprites = this.GetFiles<Sprite>("StrategyGuide/");
            this.buttons = new UIGuideButton[this.sprites.Length];
            if (this.content.defaultLevel != null)
            {
                string key = string.Format("{0}.{1}", this.maps[0], this.sceneNames[0]);
                UnityEngine.UI.Text componentInChildren = this.content.defaultLevel.GetComponentInChildren<UnityEngine.UI.Text>();
                if (componentInChildren != null)
                {
                    componentInChildren.text = string.Format(TR._(string.Format("sg.{0}.button", key)), 1);
                    this.buttons[0] = this.SetButtonData(this.content.defaultLevel, 0, key);
                    if ((this.buttons[0] != null) && (this.sceneNames.Length > 0))
                    {
                        // Appending 0 gives names such as level0, matching the names SetContent
                        // builds.
                        this.buttons[0].LevelName = this.sceneNames[0] + 0;
                    }
                }
            }
            this.SetContent();
            // Selecting the first entry fills the info panels before the window is first shown.
            if (this.buttons[0] != null)
            {
                this.ButtonToggle(this.buttons[0]);
            }
            base.gameObject.SetActive(false);
        }

        public void Start()
        {
            if (this.TextScrollbar != null)
            {
                base.StartCoroutine(this.VisibleScroll());
            }
        }

        public override void Show()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
            base.Show();
            this.inputService = uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>(null, false, new object[0]);
            if (this.inputService != null)
            {
                this.inputService.Push("guide-pause");
            }
            // timeScale is saved before pausing, so Hide returns to the previous speed rather than
            // to 1.
            this.SavedTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }

        public override void Hide()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
            base.Hide();
            if (this.inputService != null)
            {
                this.inputService.Pop();
            }
            Time.timeScale = this.SavedTimeScale;
        }

        public void LevelSelect(UIGuideButton button)
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
            this.ButtonToggle(button);
        }

        private void UpdateButtons()
        {
            foreach (UIGuideButton button in FindObjectsOfType<UIGuideButton>())
            {
                button.DeSelect();
            }
        }

        public void Update()
        {
            if (uFrame.Kernel.uFrameKernel.IsKernelLoaded && this.singleToggle)
            {
                this.singleToggle = false;
                GameScene scene = FindObjectOfType<GameScene>();
                if (((scene != null) && !string.IsNullOrEmpty(scene.Name)) && (this.buttons.Length != 0))
                {
                    int index = 0;
                    while (index < this.buttons.Length)
                    {
                        if ((this.buttons[index] != null) && scene.Name.Equals(this.buttons[index].LevelName))
                        {
                            this.ButtonToggle(this.buttons[index]);
                            // Scrolls so that index 0 maps near 1 and later indices toward 0; for
                            // example, with 10 buttons, index 2 gives 7/10 = 0.7.
                            this.ButtonScrollbar.value = ((this.buttons.Length - 1) - index) / ((float) this.buttons.Length);
                            break;
                        }
                        index++;
                    }
                }
            }
            // Escape closes the guide only while it is active and its own input frame is on top.
            if ((base.gameObject.activeSelf && Input.GetKeyDown(KeyCode.Escape)) && ((this.inputService != null) && (this.inputService.GetCurrentFrame() == "guide-pause")))
            {
                this.Hide();
            }
        }
    }
}
