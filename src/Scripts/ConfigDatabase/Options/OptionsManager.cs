/*
 * Holds the user's game options as static properties. Their values live in
 * UserProfileManager.storage, and each setter applies its value to the audio mixers, cursor or
 * screen. LoadOptions either re-assigns every stored value to itself so the setters push it to the
 * engine, or seeds defaults from Profile/settings.ini and saves. It then applies the --display and
 * --windowed command-line arguments. GetPossibleOptions finds the properties by their BaseOption
 * attributes and wraps each in an OptionBinding. The display coroutines move a fullscreen window
 * between monitors by stepping resolutions across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Game.Services;
using UnityEngine;
using Game;
using System.Linq;
using IniParser;

namespace Game.Classes
{
    public static class OptionsManager
    {
        /// <summary>
        /// Stored on a 0 to 100 scale. The setter also sets the MusicVolume mixer parameter from
        /// the value scaled to 0..1 by PreprocessVolume, so 70 becomes MinVolume + 63.
        /// </summary>
        [VolumeOption("_OPTIONS_C_GAME", "_MUSIC_VOLUME")]
        public static float MusicVolume
        {
            get { return UserProfileManager.GetStorageFloat("music_volume"); }
            set
            {
                UserProfileManager.storage["music_volume"] = value;
                SoundManager.GetInstance().musicMixer.audioMixer.SetFloat("MusicVolume",
                    PreprocessVolume(value / 100f));
            }
        }

        /// <summary>
        /// Only stored; this setter touches no mixer.
        /// </summary>
        [VolumeOption("_OPTIONS_C_GAME", "_COMMON_VOLUME")]
        public static float CommonVolume
        {
            get { return UserProfileManager.GetStorageFloat("common_volume"); }
            set
            {
                UserProfileManager.storage["common_volume"] = value;
            }
        }

        /// <summary>
        /// Same scaling as MusicVolume, written to the SFXVolume mixer parameter.
        /// </summary>
        [VolumeOption("_OPTIONS_C_GAME", "_SFX_VOLUME")]
        public static float SFXVolume
        {
            get { return UserProfileManager.GetStorageFloat("sfx_volume"); }
            set
            {
                UserProfileManager.storage["sfx_volume"] = value;
                SoundManager.GetInstance().musicMixer.audioMixer.SetFloat("SFXVolume",
                    PreprocessVolume(value / 100f));
            }
        }

        [BoolOption("_OPTIONS_C_GAME", "_SOUND_ENABLED")]
        public static bool SoundEnabled
        {
            get{return UserProfileManager.GetStorageBool("sound_enabled", true);}
            set
            {UserProfileManager.storage["sound_enabled"] = value;
                // Disabling pushes both mixer parameters to MinVolume but leaves the stored
                // volumes untouched, so enabling sound again can restore them.
                if (!value)
                {
                    SoundManager.GetInstance().musicMixer.audioMixer.SetFloat("MusicVolume", ConstantManager.MinVolume);
                    SoundManager.GetInstance().sfxMixer.audioMixer.SetFloat("SFXVolume", ConstantManager.MinVolume);
                }
                else
                {
                    // Assigning each volume to itself runs its setter, which rewrites the mixer
                    // level from the stored volume.
                    MusicVolume = MusicVolume;
                    SFXVolume = SFXVolume;
                }
            }
        }

        /// <summary>
        /// Set to true at the end of LoadOptions.
        /// </summary>
        public static bool isLoaded;
        [BoolOption("_OPTIONS_C_GAME", "_TUTORIAL_ENABLED")]
        public static bool Tutorial
        {
            // Test mode forces the tutorial off when read, without changing the stored flag.
            get { return UserProfileManager.GetStorageBool("tutorial", true) && !isTestMode; }
            set { UserProfileManager.storage["tutorial"]= value; }
        }

        public static bool isTestMode;

        [BoolOption("_OPTIONS_C_GAME", "_SYSTEM_CURSOR")]
        public static bool SystemCursor
        {
            get { return UserProfileManager.GetStorageBool("systemcursor", false) ; }
            set
            {
                UserProfileManager.storage["systemcursor"] = value;

                // True returns to the system cursor. False loads the custom cursor texture with
                // hotspot (0.1, 0.88).
                if (value)
                {
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

                }
                else
                {
                    Cursor.SetCursor(Resources.Load("Cursor/mouse_cursor") as Texture2D, new Vector2(0.1f, 0.88f), CursorMode.Auto);
                }
            }
        }

        /// <summary>
        /// Without focus, or with SystemCursor on, this sets the default cursor with a zero
        /// hotspot. Otherwise it sets the same custom cursor and hotspot as the SystemCursor
        /// setter.
        /// </summary>
        public static void AutoSetCursor(bool hasFocus)
        {
            var tex = !hasFocus || SystemCursor ? null : Resources.Load("Cursor/mouse_cursor") as Texture2D;
            Cursor.SetCursor(tex, !hasFocus || SystemCursor ? Vector2.zero : new Vector2(0.1f, 0.88f), UnityEngine.CursorMode.Auto);
        }

        [FullscreenOption("_OPTIONS_C_VIDEO", "_OPTION_FULLSCREEN")]
        public static bool Fullscreen
        {
            get
            {
                return UserProfileManager.GetStorageBool("Fullscreen", true);
            }
            set
            {
                // Windowed mode uses the window size from the globalsettings/global section,
                // falling back to the ConstantManager defaults, but only when the current mode is
                // at least that large. A smaller screen keeps its size and stays fullscreen.
                // Example: with a 1920x1080 mode and 1280x720 configured, false gives a 1280x720
                // window; with a 1024x768 mode it stays 1024x768 fullscreen.
                var resolution = Screen.currentResolution;

                var section = ConfigDatabase.instance.GetSection("globalsettings", "global");
                var minWidth = section == null ? ConstantManager.DefaultWindowWidth : section.GetInt("window.width", ConstantManager.DefaultWindowWidth);
                var minHeight = section == null ? ConstantManager.DefaultWindowHeight : section.GetInt("window.height", ConstantManager.DefaultWindowHeight);

                var width =  !value && resolution.width >= minWidth ? minWidth : resolution.width;
                var height = !value && resolution.height >= minHeight ? minHeight : resolution.height;
                Screen.SetResolution(width, height, value || resolution.width < minWidth || resolution.height < minHeight);
                // The event and the storage both get the effective state, which can be true even
                // when false was requested.
                if(FullscreenChanged != null)FullscreenChanged(value || resolution.width < minWidth || resolution.height < minHeight);
                UserProfileManager.storage["Fullscreen"] = value || resolution.width < minWidth || resolution.height < minHeight;
            }
        }


        /// <summary>
        /// Raised by the Fullscreen setter with the effective fullscreen state.
        /// </summary>
        public static event Action<bool> FullscreenChanged;

        [DisplayOption("_OPTIONS_C_VIDEO", "_OPTION_DISPLAY")]
        public static int DisplayNumber
        {
            // Only stored; this setter does not move the window.
            get{return UserProfileManager.GetStorageInt("DisplayNumber");}
            set{UserProfileManager.storage["DisplayNumber"] = value;}
        }

        [ResolutionOption("_OPTIONS_C_VIDEO", "_OPTION_RESOLUTION")]
        public static string Resolution
        {
            get
            {
                // With nothing stored, reports the current window size, such as "1280x720".
                string str = UserProfileManager.GetStorageString("Resolution");
                if(string.IsNullOrEmpty(str))
                    str = Screen.width + "x" + Screen.height;
                return str;
            }
            set
            {
                // Expects WIDTHxHEIGHT. A value with no x or with non-numeric parts throws before
                // anything is stored. The window mode follows the stored Fullscreen flag.
                string[] values = value.Split('x');
                int x = int.Parse(values[0]);
                int y = int.Parse(values[1]);
                Screen.SetResolution(x, y, Fullscreen);
                UserProfileManager.storage["Resolution"] = value;
            }
        }



        /// <summary>
        /// Takes volume and display defaults from Profile/settings.ini, using 70 for missing
        /// volumes and 0 for a missing display. The rest is reset to fixed values, and the current
        /// window size becomes the stored resolution. Each assignment runs its setter, so the
        /// mixers, cursor and screen follow immediately.
        /// </summary>
        public static void ResetToDefaultOptions()
        {
            var parser = new FileIniDataParser();
            var fileData = parser.ReadFile("Profile/settings.ini");
            var f = new IniDataAcessor(fileData);
            MusicVolume = f.GetFloat("Settings", "MusicVolume", 70f);
            CommonVolume = f.GetFloat("Settings", "CommonVolume", 70f);
            SFXVolume = f.GetFloat("Settings", "SFXVolume", 70f);
            Resolution = Screen.width + "x" + Screen.height;
            Fullscreen = true;
            Tutorial = true;
			SoundEnabled = true;
            SystemCursor = false;
            DisplayNumber = f.GetInt("Settings", "Display", 0);
        }

        public static void LoadOptions()
        {
            // Makes sure the config database and the user profile exist before any property reads
            // storage or the globalsettings section.
            if(ConfigDatabase.instance == null)
                ConfigDatabase.GetProjectInstance();
            UserProfileManager.GetInstance();
            // The options_initialized key tells a first run apart from later ones.
            if (UserProfileManager.storage.ContainsKey("options_initialized"))
            {
                //Apply it
                MusicVolume = MusicVolume;
                CommonVolume = CommonVolume;
                SFXVolume = SFXVolume;
                var resolution = Screen.currentResolution;
                // The stored resolution is replaced by the monitor's current mode. The Fullscreen
                // assignment that follows then sets the final window size from that same mode.
                Resolution = resolution.width + "x" + Screen.currentResolution.height;
                Fullscreen = Fullscreen;
                DisplayNumber = DisplayNumber;
                Tutorial = Tutorial;
                SoundEnabled = SoundEnabled;
                SystemCursor = SystemCursor;
            }
            else
            {
                // The flag is written before the defaults are applied, so the SaveOptions call
                // below records it together with them.
                UserProfileManager.storage["options_initialized"] = true;
                ResetToDefaultOptions();
                SaveOptions();
            }
            // Command-line overrides run after the stored or default values and are saved at once,
            // so they carry over to later runs. Any argument starting with --display takes the
            // next argument as the index, as in "--display 1". A non-numeric next argument is
            // ignored.
            var args = Environment.GetCommandLineArgs();
            if (args != null)
            {
                for (int a = 0; a < args.Length; ++a)
                {
                    if (args[a].StartsWith("--display") && a + 1 < args.Length)
                    {
                        int output = 0;
                        if (int.TryParse(args[a + 1], out output))
                        {
                            DisplayNumber = output;
                            UserProfileManager.GetInstance().Save();
                        }
                    }
                    if (args[a] == "--windowed")
                    {
                        Fullscreen = false;
                        UserProfileManager.GetInstance().Save();
                    }
                }
            }
            isLoaded = true;
        }
		
		public static void SaveOptions()
		{
			UserProfileManager.GetInstance().Save();
		}

        /// <summary>
        /// Scans the public static properties of OptionsManager for BaseOption-derived attributes.
        /// A null or empty tag returns all of them; otherwise only those whose tag matches exactly,
        /// such as "_OPTIONS_C_VIDEO". The order follows what reflection returns.
        /// </summary>
        public static OptionBinding[] GetPossibleOptions(string tag = null)
        {
            var lst = new List<OptionBinding>();
            var type = typeof (OptionsManager);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Static);
            foreach (var p in properties)
            {
                var customAttributes = p.GetCustomAttributes(typeof (BaseOption), true);
                foreach (var a in customAttributes)
                {
                    if (a is BaseOption)
                    {
                        if (string.IsNullOrEmpty(tag) || tag == (a as BaseOption).GetTag())
                        {
                            lst.Add(new OptionBinding(p, a as BaseOption, type));
                        }
                    }
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Acts only when the index differs from UnitySelectMonitor in PlayerPrefs and the game is
        /// fullscreen. It then stores the new index there and sets Resolution to that display's
        /// native size. When windowed, nothing is stored. An index past the end of Display.displays
        /// throws.
        /// </summary>
        public static void SetMonitorIndex(int newMonitorIndex)
        {
            if (UnityEngine.PlayerPrefs.GetInt("UnitySelectMonitor", 0) != newMonitorIndex)
            {
                if (Fullscreen)
                {
                    UnityEngine.PlayerPrefs.SetInt("UnitySelectMonitor", newMonitorIndex);
                    Display display = Display.displays[newMonitorIndex];
                    int resWidth = display.systemWidth;
                    int resHeight = display.systemHeight;
                    Resolution = resWidth + "x" +  resHeight;
                }
            }
        }

        /// <summary>
        /// Coroutine that waits one frame and remembers the resolution. With more than one display
        /// and a fullscreen screen, it switches to another display (1 when idx is 0, otherwise 0)
        /// and then back to idx, setting each display's native resolution and running
        /// SwitchDisplay. Example: idx 2 goes to display 0, then to 2. Finally it restores the
        /// remembered resolution.
        /// </summary>
        public static IEnumerator FalloffSwitching(int idx)
        {
            yield return null;
            string storedResolution = OptionsManager.Resolution;
            if (Display.displays.Length > 1 && Screen.fullScreen)
            {
                int switchIdx = idx != 0 ? 0 : 1;
                UnityEngine.PlayerPrefs.SetInt("UnitySelectMonitor", switchIdx);
                Display display = Display.displays[switchIdx];
                int resWidth = display.systemWidth;
                int resHeight = display.systemHeight;
                OptionsManager.Resolution = resWidth + "x" +  resHeight;
                yield return SwitchDisplay(switchIdx);
                switchIdx = idx;
                UnityEngine.PlayerPrefs.SetInt("UnitySelectMonitor", switchIdx);
                display = Display.displays[switchIdx];
                resWidth = display.systemWidth;
                resHeight = display.systemHeight;
                OptionsManager.Resolution = resWidth + "x" +  resHeight;
                yield return SwitchDisplay(switchIdx);
            }

            yield return null;
            OptionsManager.Resolution = storedResolution;
        }

        /// <summary>
        /// Waits two frames, reads the resolution, and then steps through the display's native
        /// size, then 1024x768, then that stored resolution, with one frame between changes.
        /// </summary>
        public static IEnumerator SwitchDisplay(int idx)
        {
            yield return null;
            yield return null;
            var storedResolution = OptionsManager.Resolution;
            yield return null;
            OptionsManager.Resolution = Display.displays[idx].systemWidth + "x" + Display.displays[idx].systemHeight;

            yield return null;
            OptionsManager.Resolution = "1024x768";
            yield return null;
            OptionsManager.Resolution = storedResolution;
            yield return null;


        }

        /// <summary>
        /// Maps 0..1 linearly onto MinVolume..MinVolume+90. For example, 0.5 gives MinVolume + 45.
        /// </summary>
        public static float PreprocessVolume(float volume)
        {
            var diff = 90;
            return ConstantManager.MinVolume + volume * diff;
        }
    }
}
