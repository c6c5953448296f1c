/*
 * Runs an extras window with tabs for music, wallpapers and concept art, loaded from Resources
 * folders named after UIExtrasType values. Awake builds the music playlist once from a template
 * row, then remembers a page index per type in a table. SetContent picks the active panel and
 * type, and paging, image saving and the counter all act on that choice. Each playlist toggle
 * reports to PlayMusic, which passes to GetAudio. GetAudio stops the previous track, pauses
 * background music, starts the chosen track after half a second, and unpauses the background music
 * when playback stops or the window hides.
 */
namespace Game.Components
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    using Game.Services;
    using Game.Classes;

    public class UIExtrasWindow : BaseWindow
    {
        /// <summary>
        /// Enum names are appended to this prefix, so UIExtrasType.Wallpapers loads from
        /// "Extras/Wallpapers".
        /// </summary>
        private const string extrasPath = "Extras/";
        private const string extensionMaxPath = "\\1920x1080\\";
        private const string extensionMinPath = "\\1280x1024\\";
        public static UIExtrasWindow instance;

        public GameObject music;

        public GameObject wallpapers;

        public GameObject art;        

        public GameObject defaultPanel;

        /// <summary>
        /// Tab buttons that DeselectButtons resets; Awake keeps the first one's highlighted sprite
        /// as the default look.
        /// </summary>
        public Button[] navigationButtons;

        /// <summary>
        /// Remembered page index per content type, keyed by the enum name string; Awake stores 0
        /// for all four types, which GetCurrentPosition relies on when it unboxes a value.
        /// </summary>
        private Hashtable position = new Hashtable();

        /// <summary>
        /// Type of the panel chosen by the last SetContent call; loading, paging and saving act on
        /// it.
        /// </summary>
        private UIExtrasType type;

        private UIExtrasContent content;

        /// <summary>
        /// Loaded once in Awake. Playlist row i gets clips[i], so SaveMusic indexes this array with
        /// the Music position.
        /// </summary>
        private AudioClip[] clips;

        /// <summary>
        /// Images of the current tab, reloaded by ShowWallpapers and ShowArt; paging and saving
        /// index into it.
        /// </summary>
        private Sprite[] sprites;
        
        private SoundManager soundManager;

        private Sprite defaultHighlightedSprite;

        /// <summary>
        /// Last AudioSource visited by GetAudio; HideWait stops it before closing.
        /// </summary>
        private AudioSource lastAudio;
        

        public override void Awake()
        {
            instance = this;
            base.Awake();
            soundManager = SoundManager.GetInstance();


            UpdateTexts();

            // The playlist is built once against the music panel. Content then switches to the
            // default panel, whose type decides which sprites load first.
            clips = GetFiles<AudioClip>(UIExtrasType.Music);            
            content = SetContent(this.music);
            UpdatePlayList(clips);

            content = SetContent(this.defaultPanel);
            sprites = GetFiles<Sprite>(this.type);
            
            // Every type gets a key at position 0 so later table lookups find one.
            SetCurrentPosition(UIExtrasType.ConceptArt);
            SetCurrentPosition(UIExtrasType.Wallpapers);
            SetCurrentPosition(UIExtrasType.Music);
            SetCurrentPosition(UIExtrasType.Other);

            WindowToggle(this.defaultPanel);

            // Read before any SelectButton call can overwrite highlighted sprites, so this is the
            // scene's original look.
            this.defaultHighlightedSprite = this.navigationButtons != null && this.navigationButtons.Length > 0 ? this.navigationButtons[0].spriteState.highlightedSprite : null;
            base.gameObject.SetActive(false);
        }
        
        private T[] GetFiles<T>() where T : UnityEngine.Object
        {
            return Resources.LoadAll<T>(extrasPath + this.type);
        }

        private T[] GetFiles<T>(UIExtrasType type) where T : UnityEngine.Object
        {
            return Resources.LoadAll<T>(extrasPath + type);
        }

        private UIExtrasContent SetContent(GameObject panel)
        {
            UIExtrasContent content = panel != null ? panel.GetComponent<UIExtrasContent>() : null;
            // A panel without UIExtrasContent falls back to the Other type.
            this.type = content != null ? content.type : UIExtrasType.Other;

            return content;
        }

        /// <summary>
        /// Uses each marked Text's current content as the translation key; only Awake calls it, so
        /// keys are translated once.
        /// </summary>
        private void UpdateTexts()
        {
            TextTranslated[] texts = base.GetComponentsInChildren<TextTranslated>();
            if (texts != null && texts.Length > 0)
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    Text text = texts[i].GetComponent<Text>();
                    if (text != null)
                    {
                        text.text = TR._(text.text);
                    }
                }
            }
        }

        /// <summary>
        /// Shows every button with its disabled sprite as the unselected look. Then it selects the
        /// button whose persistent onClick calls the method matching the current type, for example
        /// ShowArt for ConceptArt. The Other type maps to an empty name.
        /// </summary>
        private void SelectDefaultButton()
        {            
            string methodName = this.type == UIExtrasType.ConceptArt ? "ShowArt" : this.type == UIExtrasType.Wallpapers ? "ShowWallpapers" : this.type == UIExtrasType.Music ? "ShowMusic" : string.Empty;

            Button[] buttons = base.GetComponentsInChildren<Button>();
            if (buttons != null && buttons.Length > 0)
            {                
                for (int j = 0; j < buttons.Length; j++)
                {
                    Button button = buttons[j];

                    SpriteState state = button.spriteState;
                    if (state.disabledSprite != null)
                    {
                        button.image.sprite = button.spriteState.disabledSprite;
                    }

                    Button.ButtonClickedEvent onClick = button.onClick;
                    if (onClick != null)
                    {
                        int eventCount = onClick.GetPersistentEventCount();
                        for (int i = 0; i < eventCount; i++)
                        {
                            if (methodName == onClick.GetPersistentMethodName(i))
                            {
                                SelectButton(button);
                                break;
                            }
                        }
                    }
                }
            }
        }

        private Button UpdateHighlightedSprite(Button button,  Sprite highlightedSprite)
        {
            // SpriteState is a struct, so a new one is assigned with pressed and disabled copied
            // and only the highlighted sprite replaced.
            button.spriteState = new SpriteState() { highlightedSprite = highlightedSprite, pressedSprite = button.spriteState.pressedSprite, disabledSprite = button.spriteState.disabledSprite };            
            return button;
        }

        private void DeselectButtons()
        {            
            if (this.navigationButtons != null && this.navigationButtons.Length > 0)
            {
                for (int i = 0; i < this.navigationButtons.Length; i++)
                {
                    Button button = this.navigationButtons[i];

                    SpriteState state = button.spriteState;
                    if (state.disabledSprite != null)
                    {
                        button.image.sprite = button.spriteState.disabledSprite;
                        button = UpdateHighlightedSprite(button, defaultHighlightedSprite);
                    }
                }
            }
        }

        /// <summary>
        /// The first line activates the given object only while none of art, wallpapers and music
        /// is active. The default panel therefore shows only when no tab is open. For one of the
        /// three tabs, its own line below switches it on anyway. Music tracks are stopped before
        /// the panels switch.
        /// </summary>
        private void WindowToggle(GameObject currentObject)
        {
            if (currentObject != null)
            {
                currentObject.SetActive(this.art == null || !this.art.activeSelf ? this.wallpapers == null || !this.wallpapers.activeSelf ? this.music == null || !this.music.activeSelf : false : false);

                if (this.music != null)
                {
                    MusicsOff(this.music.GetComponent<UIExtrasContent>());
                    this.music.SetActive(this.music.name == currentObject.name);
                }
                if (this.wallpapers != null)
                    this.wallpapers.SetActive(this.wallpapers.name == currentObject.name);
                if (this.art != null)
                    this.art.SetActive(this.art.name == currentObject.name);
            }
        }

        private int GetCurrentPosition(UIExtrasType type)
        {
            // Returns 0 only for an empty table; after Awake the lookup unboxes the stored int.
            return position != null && position.Count > 0 ? (int)position[type.ToString()] : 0;
        }

        private int SetCurrentPosition(UIExtrasType type, int value = 0)
        {
            // Returns the value so callers can use it directly as an array index, as MoveNext
            // does.
            position[type.ToString()] = value;

            return value;
        }

        private void UpdateContentPanel(Sprite sprite = null, string text = "")
        {
            if (content != null && content.counterPanel != null && content.imagePanel != null)
            {
                // An empty text keeps the old counter, but the sprite is always assigned, so a
                // null sprite clears the image.
                content.counterPanel.text = !string.IsNullOrEmpty(text) ? text : content.counterPanel.text;
                content.imagePanel.sprite = sprite;
            }
        }

        private Sprite CreateSprite(Texture2D texture, Sprite oldSprite = null)
        {
            if (oldSprite == null)
                oldSprite = new Sprite();

            if (texture == null)
                texture = new Texture2D((int)oldSprite.rect.width, (int)oldSprite.rect.height);
            
            // Keeps the old rect when the sizes match, otherwise keeps its position and takes the
            // texture size. Example: old rect 100×50 at (0,0) with a 200×100 texture gives
            // (0,0,200,100).
            Rect rect = oldSprite.rect.width == texture.width && oldSprite.rect.height == texture.height ? oldSprite.rect : new Rect(oldSprite.rect.position, new Vector2 { x = texture.width, y = texture.height });            
            Sprite sprite = Sprite.Create(texture, rect, oldSprite.pivot, oldSprite.pixelsPerUnit);
            sprite.name = texture.name;
            
            return sprite;
        }        

        private GameObject CloneComponent(GameObject simpleComponent, AudioClip newSound = null)
        {
            if (simpleComponent == null)
                return new GameObject();

            GameObject obj = GameObject.Instantiate(simpleComponent);
            // The suffix is the parent's child count before this clone is parented: with only the
            // template under the parent, the first clone gets "(1)" and the next "(2)".
            obj.name = string.Format("{0} ({1})", simpleComponent.name, simpleComponent.transform.parent.childCount);
            obj.transform.SetParent(simpleComponent.transform.parent);
            // SetParent keeps world transform by default, so scale is reset to 1 and z is copied
            // from the template to line the row up with it.
            obj.transform.localScale = new Vector3(1, 1, 1);
            obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, simpleComponent.transform.localPosition.z);            

            Text text = obj.GetComponentInChildren<Text>();
            if (text != null)
            {
                text.text = TR._(newSound.name);
            }

            AudioSource audio = obj.GetComponentInChildren<AudioSource>();
            if (audio != null)
            {
                audio.clip = newSound;
            }

            Toggle toggle = obj.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(PlayMusic);
            }

            // Clones start unselected; only the template row, which holds clip 0, starts selected.
            this.Select(obj.GetComponentInChildren<UiExtrasToggleSelect>(), false);

            return obj;
        }

        private void UpdatePlayList(AudioClip[] clips = null)
        {
            GameObject simpleComponent = content != null ? content.compositionPanel : null;
            if (simpleComponent != null)
            {                
                for(int i = 0; i < clips.Length; i++)
                {
                    AudioClip audioClip = clips[i];
                    if (audioClip != null)
                    {
                        // Clip 0 fills the template row itself and every later clip gets a clone,
                        // so row order matches clip order, which PlayMusic and SaveMusic rely on
                        // when they index by position.
                        if (i == 0)
                        {
                            Text text = simpleComponent.GetComponentInChildren<Text>();
                            if (text != null)
                            {
                                text.text = TR._(clips[i].name);
                            }

                            AudioSource audio = simpleComponent.GetComponentInChildren<AudioSource>();
                            if (audio != null)
                            {
                                audio.clip = clips[i];
                            }

                            Toggle toggle = simpleComponent.GetComponent<Toggle>();
                            if (toggle != null)
                            {
                                toggle.onValueChanged.AddListener(PlayMusic);
                            }

                            this.Select(simpleComponent.GetComponentInChildren<UiExtrasToggleSelect>(), true);
                        }                            
                        else
                            this.CloneComponent(simpleComponent, clips[i]);
                    }
                }
            }
        }

        private void Select(UiExtrasToggleSelect panel, bool state)
        {
            if (panel != null)
            {
                panel.Select(state);
            }
        }

        private void MusicsOff(UIExtrasContent uiMusic)
        {
            // Collects the toggles under the template's parent, that is the template and its
            // clones. Setting isOn false fires onValueChanged on toggles that were on, which calls
            // PlayMusic(false).
            Toggle[] toggles = uiMusic != null && uiMusic.compositionPanel != null ? uiMusic.compositionPanel.transform.parent.gameObject.GetComponentsInChildren<Toggle>() : null;
            if(toggles != null)
            {
                for (var i = 0; i < toggles.Length; i++)
                {
                    toggles[i].isOn = false;
                }
            }
        }

        /// <summary>
        /// Only hides paging buttons at the ends; MoveNext and MoveBack switch the opposite one
        /// back on. Example: one sprite at position 0 hides both.
        /// </summary>
        private void HideMoveButton()
        {
            int currentPosition = GetCurrentPosition(type);

            if (content.moveNext != null && currentPosition >= sprites.Length - 1)
                content.moveNext.SetActive(false);
            if (content.moveBack != null && currentPosition <= 0)
                content.moveBack.SetActive(false);
        }
        
        public override void Show()
        {
            soundManager.PlaySound("assign", false);
            MusicsOff(music.GetComponent<UIExtrasContent>());
            // Reopens at the remembered page of the last chosen type; the counter reads, for
            // example, "3 / 10" for position 2 of ten.
            int position = GetCurrentPosition(type);

            if(type == UIExtrasType.Music)
            {
                ShowMusic();
            }
            else
                this.UpdateContentPanel(this.sprites[position], string.Format("{0} / {1}", position + 1, sprites.Length));

            base.Show();
            SelectDefaultButton();
            HideMoveButton();
        }

        public override void Hide()
        {
            soundManager.PlaySound("assign", false);
            // Closing waits for HideWait so a playing track is stopped and background music
            // resumed first.
            StartCoroutine(HideWait());
        }

        public void ShowMusic()
        {
            soundManager.PlaySound("assign", false);
            content = SetContent(this.music);
            
            WindowToggle(this.music);            
        }        

        public void ShowWallpapers()
        {
            soundManager.PlaySound("assign", false);
            content = SetContent(this.wallpapers);

            // Reloaded on each call; the per-type position brings back the page last viewed on
            // this tab.
            sprites = GetFiles<Sprite>();
            int position = GetCurrentPosition(type);            
            UpdateContentPanel(sprites[position], string.Format("{0} / {1}", position + 1, sprites.Length));

            WindowToggle(this.wallpapers);
            HideMoveButton();
        }

        public void ShowArt()
        {
            soundManager.PlaySound("assign", false);
            content = SetContent(this.art);

            sprites = GetFiles<Sprite>();
            int position = GetCurrentPosition(type);
            UpdateContentPanel(sprites[position], string.Format("{0} / {1}", position + 1, sprites.Length));

            WindowToggle(this.art);
            HideMoveButton();
        }

        public void SelectButton(Button button)
        {
            DeselectButtons();

            if (button != null)
            {
                // Both the image and the highlighted sprite take the pressed sprite, so hovering
                // keeps the selected look.
                button.image.sprite = button.spriteState.pressedSprite;
            }

            button = UpdateHighlightedSprite(button, button.spriteState.pressedSprite);
        }

        public void GetMaxExtension()
        {
            soundManager.PlaySound("assign", false);
            string title = TR._("ui.extras.save");
            string description = TR._("ui.extras.save.message.documents");			
            Texture2D image = sprites[GetCurrentPosition(type)].texture;
            // Saves a copy of the current texture as jpg under its translated name.
            // GetMinExtension passes 1280×1024 here, and this method passes a zero size.
            bool saving = UiSaveFilePanel.SaveImage(Texture2D.Instantiate(image), "jpg", image != null ? TR._(image.name) : string.Empty, title, default(Vector2));
            if (saving && UiSavePanelWindow.instance != null)
                UiSavePanelWindow.instance.Show(description, false);
        }

        public void GetMinExtension()
        {
            soundManager.PlaySound("assign", false);
            string title = TR._("ui.extras.save");
            string description = TR._("ui.extras.save.message.documents");
            Texture2D image = sprites[GetCurrentPosition(type)].texture;
            bool saving = UiSaveFilePanel.SaveImage(Texture2D.Instantiate(image), "jpg", image != null ? TR._(image.name) : string.Empty, title, new Vector2 { x = 1280, y = 1024 });
            if (saving && UiSavePanelWindow.instance != null)
                UiSavePanelWindow.instance.Show(description, false);
        }

        public void MoveNext()
        {
            soundManager.PlaySound("assign", false);
            int position = GetCurrentPosition(type);

            if (content.moveBack != null && !content.moveBack.activeSelf)
                content.moveBack.SetActive(true);

            // Hides the next button when the step lands on the last image. Example: 5 sprites at
            // position 3 hide it, move to 4 and show "5 / 5"; at 4 the position stays.
            if (content.moveNext != null && position >= sprites.Length - 2)
                content.moveNext.SetActive(false);

            position = position >= sprites.Length - 1 ? position : position + 1;            
            this.UpdateContentPanel(this.sprites[SetCurrentPosition(type, position)], string.Format("{0} / {1}", position + 1, sprites.Length));
        }

        public void MoveBack()
        {
            soundManager.PlaySound("assign", false);
            int position = GetCurrentPosition(type);

            if (content.moveNext != null && !content.moveNext.activeSelf)
                content.moveNext.SetActive(true);

            // Example: at position 1 the back button hides and the position becomes 0, showing "1
            // / 5" for five sprites.
            if (content.moveBack != null && position <= 1)
                content.moveBack.SetActive(false);
            
            position = position <= 0 ? position : position - 1;            
            this.UpdateContentPanel(this.sprites[SetCurrentPosition(type, position)], string.Format("{0} / {1}", position + 1, sprites.Length));
        }

        public void SaveMusic()
        {
            soundManager.PlaySound("assign", false);

            string title = TR._("ui.extras.save");
            string description = TR._("ui.extras.save.message.documents");
            AudioClip clip = clips[GetCurrentPosition(type)];
            bool saving = UiSaveFilePanel.SaveMusic(clip, "wav", clip != null ? TR._(clip.name) : string.Empty, title);
            if (saving && UiSavePanelWindow.instance != null)
                UiSavePanelWindow.instance.Show(description, false);
        }

        /// <summary>
        /// Called by each playlist toggle with its new value. With music volume at zero it shows a
        /// notice, and GetAudio in toggle mode switches the chosen toggle back off instead of
        /// playing it.
        /// </summary>
        public void PlayMusic(bool val)
        {
            Toggle[] buttons = music != null ? music.GetComponentsInChildren<Toggle>() : null;
            if (buttons != null)
            {
                Toggle button = buttons[GetCurrentPosition(UIExtrasType.Music)];
                if(OptionsManager.MusicVolume <= 0)
                {
                    if (UiSavePanelWindow.instance != null)
                        UiSavePanelWindow.instance.Show(TR._("ui.extras.music.volume_off"), true);
                    GetAudio(buttons, val, true);
                }
                else
                    GetAudio(buttons, val);
            }
        }

        private IEnumerator UnPausing()
        {
            yield return new WaitForSeconds(0.5f);
            soundManager.UnPauseMusic();
        }

        private IEnumerator HideWait()
        {
            if (lastAudio != null)
            {
                lastAudio.Stop();
                yield return new WaitForSeconds(0.5f);
                soundManager.UnPauseMusic();
            }
            base.Hide();
            yield return null;
        }

        /// <summary>
        /// Background music is paused first, and the track starts half a second later.
        /// </summary>
        private IEnumerator Pausing(AudioSource audio)
        {            
           soundManager.PauseMusic();            
           yield return new WaitForSeconds(0.5f);
           if(audio != null)
            audio.Play();            
        }

        /// <summary>
        /// Example: track 0 is playing and the user switches on toggle 2. The first loop stops
        /// track 0 and turns its toggle off, which re-enters PlayMusic; by then track 0 is stopped,
        /// so it is not stopped twice. The second loop finds toggle 2 on and silent, stores
        /// position 2 and starts it.
        /// </summary>
        public void GetAudio(Toggle[] buttons, bool playing, bool toggle = false)
        {
            bool isPlay = false;
            int position = GetCurrentPosition(UIExtrasType.Music);

            for (int i = 0; i < buttons.Length; i++)
            {
                AudioSource audio = buttons[i].GetComponentInChildren<AudioSource>();
                if (audio != null && position == i && audio.isPlaying)
                {
                    audio.Stop();
                    buttons[i].isOn = false;
                }
            }

            for (var i = 0; i < buttons.Length; i++)
            {
                AudioSource audio = buttons[i].GetComponentInChildren<AudioSource>();
                if (audio != null)
                {
                    // Set for each source passed, so it ends on the chosen track, or on the last
                    // source when none is chosen.
                    lastAudio = audio;

                    if (buttons[i].isOn && !audio.isPlaying)
                    {
                        SetCurrentPosition(UIExtrasType.Music, i);

                        if (toggle)
                        {
                            buttons[i].isOn = !toggle;
                            break;
                        }

                        StartCoroutine(Pausing(audio));

                        isPlay = true;
                        break;
                    }
                } 
            }

            // Background music resumes only when a toggle was switched off and no new track
            // started.
            if (!playing && !isPlay)
            {
                StartCoroutine(UnPausing());
            }

            position = GetCurrentPosition(UIExtrasType.Music);
            // Afterwards only the row at the remembered position shows as selected.
            for (int i = 0; i < buttons.Length; i++)
            {
                this.Select(buttons[i].GetComponentInChildren<UiExtrasToggleSelect>(), position == i);
            }
        }        
    }
}
