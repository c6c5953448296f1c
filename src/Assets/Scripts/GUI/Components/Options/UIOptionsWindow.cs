/*
 * Backs the options dialog, where sliders and toggles write straight into OptionsManager as they
 * change and the user then either keeps or undoes the changes. Show snapshots every option's
 * current string value and copies OptionsManager into the controls and private temporary fields.
 * Apply saves and closes. Discard restores the snapshot strings, writes the temporary fields back
 * and closes. The SFX volume recorded at Show is also used to shift the volume of AudioSources
 * that have no mixer group by the same amount on Apply.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Classes;
using Game.Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using uFrame.Kernel;
using UnityEngine.EventSystems;

namespace Game.Components
{
	public class UIOptionsWindow : BaseWindow
	{
		/// <summary>
		/// Set in Awake so other code can reach the single window through this field.
		/// </summary>
		public static UIOptionsWindow instance = null;
		/// <summary>
		/// One string per option, in the order returned by GetPossibleOptions. RestoreDefaults uses
		/// the same positions.
		/// </summary>
		public string[] defaults;

		public SoundSlider musicSlider = default(SoundSlider);

		public SoundSlider sfxSlider = default(SoundSlider);

		public UnityEngine.UI.Toggle fullscreenToggle = default(UnityEngine.UI.Toggle);

		public UnityEngine.UI.Toggle tutorialToggle = default(UnityEngine.UI.Toggle);

	    public UnityEngine.UI.Toggle systemCursorToggle;

        private float temporaryMusicVal
		{
			get;
			set;
		}

		private float temporarySoundVal
		{
			get;
			set;
		}

		private bool temporaryFullscreen
		{
			get;
			set;
		}

		private bool temporaryTutorial
		{
			get;
			set;
		}

        private bool temporarySystemCursor
        {
            get;
            set;
        }

		/// <summary>
		/// The configured window size from global settings, with width and height defaulting to 0.
		/// Switching to windowed mode is allowed only when the screen is at least this size.
		/// </summary>
		private UnityEngine.Resolution configResolution
		{
			get;
			set;
		}

		public override void Awake()
		{
			instance = this;

			base.Awake();
			// Controls receive their values before any listener is attached, so this first sync
			// does not run the change handlers.
			UpdateStates();
			if (this.musicSlider != null)
			{
				if (musicSlider.onValueChanged != null)
					musicSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnMusicSliderChanged));

				if (musicSlider.OnPointerUpCallback != null)
					musicSlider.OnPointerUpCallback.AddListener(new UnityAction(this.OnMusicPointerUp));
			}
			if (this.sfxSlider != null)
			{
				if (sfxSlider.onValueChanged != null)
					sfxSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnSfxSliderChanged));

				if (sfxSlider.OnPointerUpCallback != null)
					sfxSlider.OnPointerUpCallback.AddListener(new UnityAction(this.OnSFXPointerUp));
			}
			if (this.fullscreenToggle != null && fullscreenToggle.onValueChanged != null)
			{
				this.fullscreenToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnFullscreenToggleChanged));
			}
			if (this.tutorialToggle != null && tutorialToggle.onValueChanged != null)
			{
				this.tutorialToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnTutorialToggleChanged));
			}

            if (systemCursorToggle != null && systemCursorToggle.onValueChanged != null)
            {
                systemCursorToggle.onValueChanged.AddListener(this.OnSystemCursorToggleChanged);
            }
			if (ConfigDatabase.instance != null)
			{
				this.configResolution = new UnityEngine.Resolution
				{
					width = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("window.width", 0), 
					height = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("window.height", 0)
				};
			}
			// The window starts hidden after wiring itself up.
			base.gameObject.SetActive(false);
		}

		public void OnSFXPointerUp()
		{
			SoundManager.GetInstance().PlayTestSound(1f, "TestSoundVolume");
		}

		public void OnMusicPointerUp()
		{
			SoundManager.GetInstance().PlayTestSound(1f, "TestMusicVolume");
		}

		public override void Show()
		{
			base.Show();
			this.StoreDefaults();
			this.UpdateStates();
		    // Records the SFX volume when the dialog opens, so UpdateBackgroundSounds can work out
		    // how far it moved.
		    oldSoundVal = OptionsManager.SFXVolume;
		}

		public void ShowInGame()
		{
			// Pushes an "options" input context, and Hide pops the top context whenever the
			// container and service are present.
			uFrameKernel.Container.Resolve<InputService>().Push("options");
			this.Show();
		}

		public override void Hide()
		{
		    // Re-baselines the SFX volume on close, so a later Apply only applies changes made
		    // after this point.
		    oldSoundVal = OptionsManager.SFXVolume;
			base.Hide();
			if (uFrameKernel.Container != null)
			{
				InputService inputService = uFrameKernel.Container.Resolve<InputService>();
				if (inputService != null)
				{
					inputService.Pop();
				}
			}
		}

		/// <summary>
		/// Must run before RestoreDefaults, which indexes the array it fills. Show takes care of
		/// this.
		/// </summary>
		public void StoreDefaults()
		{
			OptionBinding[] possibleOptions = OptionsManager.GetPossibleOptions(null);
			this.defaults = new string[possibleOptions.Length];
			for (int i = 0; i < possibleOptions.Length; i++)
			{
				this.defaults[i] = possibleOptions[i].GetCurrentValue();
			}
		}

		public void RestoreDefaults()
		{
			OptionBinding[] possibleOptions = OptionsManager.GetPossibleOptions(null);
			for (int i = 0; i < possibleOptions.Length; i++)
			{
				// Assumes GetPossibleOptions returns the same options in the same order as when
				// the defaults were stored.
				possibleOptions[i].SetValue(this.defaults[i]);
			}
		}

		/// <summary>
		/// Copies OptionsManager into the controls and keeps the same values in the temporary
		/// fields, which Revert later writes back.
		/// </summary>
		public void UpdateStates()
		{
			if (this.musicSlider != null)
			{
				this.musicSlider.value = OptionsManager.MusicVolume;
				this.temporaryMusicVal = this.musicSlider.value;
			}
			if (this.sfxSlider != null)
			{
				this.sfxSlider.value = OptionsManager.SFXVolume;
				this.temporarySoundVal = this.sfxSlider.value;
			}
			if (this.fullscreenToggle != null)
			{
				this.fullscreenToggle.isOn = OptionsManager.Fullscreen;
				this.temporaryFullscreen = this.fullscreenToggle.isOn;
			}
			if (this.tutorialToggle != null)
			{
				this.tutorialToggle.isOn = OptionsManager.Tutorial;
				this.temporaryTutorial = this.tutorialToggle.isOn;
			}

            if (systemCursorToggle != null)
            {
                systemCursorToggle.isOn = OptionsManager.SystemCursor;
                this.temporarySystemCursor = this.systemCursorToggle.isOn;
            }
		}

        float oldSoundVal; 

        void UpdateBackgroundSounds()
        {
            // Only sources without an output mixer group are adjusted.
            var sources =
                FindObjectsOfType<AudioSource>().Where(a => a != null && a.outputAudioMixerGroup == null).ToList();

            // Volumes are on a 0-100 scale. For example, going from 50 to 70 gives a delta of 0.2,
            // so a source at 0.5 becomes 0.7, clamped to 0-1. An SFX volume of 0 mutes these
            // sources outright.
            float deltaSound = (OptionsManager.SFXVolume - oldSoundVal)/100f;

            foreach (var source in sources)
            {
                source.volume = OptionsManager.SFXVolume > 0f ? Mathf.Clamp01(source.volume + deltaSound) : 0f;
            }
        }
		public void Apply()
		{
            // Runs before Hide, because Hide resets oldSoundVal and would make the delta zero.
            UpdateBackgroundSounds();
		    SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
			OptionsManager.SaveOptions();
			this.Hide();
		}

		private void Revert()
		{
			OptionsManager.MusicVolume = this.temporaryMusicVal;
			OptionsManager.SFXVolume = this.temporarySoundVal;
			OptionsManager.Fullscreen = this.temporaryFullscreen;
			OptionsManager.Tutorial = this.temporaryTutorial;
            OptionsManager.SystemCursor = this.temporarySystemCursor;
		}

		public void Update()
		{
		}

		/// <summary>
		/// Restores the stored option strings first, then writes back the control values saved at
		/// the last UpdateStates, and closes.
		/// </summary>
		public void Discard()
		{
			SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
			this.RestoreDefaults();
			this.Revert();
			this.Hide();
		}

		public void OnMusicSliderChanged(float val)
		{
			OptionsManager.MusicVolume = val;
		}

		public void OnSfxSliderChanged(float val)
		{
			OptionsManager.SFXVolume = val;
		}

		public void OnFullscreenToggleChanged(bool val)
		{
			Resolution currentResolution = Screen.currentResolution;
			// Turning fullscreen on is always accepted. Turning it off is accepted only if the
			// screen is at least the configured window size: with a config of 1280x720, a 1024x768
			// screen is refused because its height is smaller.
			if ((currentResolution.width >= this.configResolution.width && currentResolution.height >= this.configResolution.height) || val)
			{
				OptionsManager.Fullscreen = val;
			}
			else if (!val)
			{
				// Puts the toggle back on and shows the required window size in the save panel,
				// when one exists.
				this.fullscreenToggle.isOn = !val;
				if (UiSavePanelWindow.instance != null)
				{
					var message = string.Format(TR._("ui.options.window.size"), (" " + this.configResolution.width + "x" + this.configResolution.height));
					UiSavePanelWindow.instance.Show(message, true);
				}
			}
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
		}

		public void SetSceneInCenter(Resolution resolution)
		{
			base.StartCoroutine(SetScenePosition(resolution));
		}
		
		private System.Collections.IEnumerator SetScenePosition(Resolution resolution)
		{
			yield return new WaitForSeconds(0.5f);
			Scene scene = base.GetComponent<Scene>();
			// Waits half a second, then moves the Scene component's transform to the middle of the
			// given resolution. Integer division means 1366x768 gives 683, 384.
			scene.transform.position = new Vector3(resolution.width / 2, resolution.height / 2, 0f);
			yield return null;
		}

		public void OnTutorialToggleChanged(bool val)
		{
			OptionsManager.Tutorial = val;
			SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
		}

        public void OnSystemCursorToggleChanged(bool val)
        {
            OptionsManager.SystemCursor = val;
            SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);

        }
	}
}
