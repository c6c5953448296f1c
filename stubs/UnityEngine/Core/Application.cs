// Stand-in for Unity's Application, SceneManager, Resources, Time, Input, Screen, Debug and PlayerPrefs (the engine is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string m_Name;

        internal Scene(string name)
        {
            m_Name = name;
        }

        public string name
        {
            get { return m_Name; }
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene(Player.activeScene);
        }

        public static void LoadScene(string sceneName)
        {
            Player.LoadScene(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Player.LoadScene(sceneName);
        }
    }
}

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath
        {
            get { return Path.Combine(Environment.CurrentDirectory, "src").Replace('\\', '/').TrimEnd('/'); }
        }

        public static bool isEditor
        {
            // Always true in this stub; Unity returns true only when running inside the editor.
            get { return true; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static void LoadLevel(string name)
        {
            Player.LoadScene(name);
        }

        public static void Quit()
        {
            Player.QuitRequested = true;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> disk = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (Player.resources.TryGetValue(path, out asset) && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return FromDisk(path, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var prefix = path.TrimEnd('/') + "/";
            var list = Player.resources.Where(p => p.Key == path || p.Key.StartsWith(prefix)).Select(p => p.Value).OfType<T>().ToList();
            var dir = Path.Combine(Application.dataPath + "/Assets/Resources", path);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var rel = file.Substring(dir.Length).Replace('\\', '/').TrimStart('/');
                    var asset = FromDisk(prefix + rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), typeof(T)) as T;
                    if (asset != null && !list.Contains(asset))
                    {
                        list.Add(asset);
                    }
                }
            }
            else
            {
                var asset = FromDisk(path, typeof(T)) as T;
                if (asset != null)
                {
                    list.Add(asset);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Only .png files (as Texture2D or Sprite) and .wav files (as AudioClip) are read from
        /// disk here, unlike Unity's Resources, which loads any imported asset type.
        /// </summary>
        static Object FromDisk(string path, Type type)
        {
            var file = Application.dataPath + "/Assets/Resources/" + path;
            bool sprite = typeof(Sprite).IsAssignableFrom(type);
            var key = path + (sprite ? "|sprite" : "");
            Object asset;
            if (disk.TryGetValue(key, out asset) && type.IsInstanceOfType(asset))
            {
                return asset;
            }
            asset = null;
            var name = Path.GetFileName(path);
            if (File.Exists(file + ".png") && (sprite || type.IsAssignableFrom(typeof(Texture2D))))
            {
                Object tex;
                if (!disk.TryGetValue(path, out tex) || !(tex is Texture2D))
                {
                    var t = new Texture2D(1, 1);
                    t.LoadImage(File.ReadAllBytes(file + ".png"));
                    t.name = name;
                    disk[path] = tex = t;
                }
                // Every sprite gets a centred pivot and 100 pixels per unit, where Unity takes
                // these from the texture's import settings.
                asset = sprite ? Sprite.Create((Texture2D)tex, new Rect(0f, 0f, ((Texture2D)tex).width, ((Texture2D)tex).height), new Vector2(0.5f, 0.5f), 100f) : tex;
                asset.name = name;
            }
            else if (File.Exists(file + ".wav") && type.IsAssignableFrom(typeof(AudioClip)))
            {
                var b = File.ReadAllBytes(file + ".wav");
                if (b.Length >= 44)
                {
                    int channels = Math.Max(1, (int)BitConverter.ToInt16(b, 22)), bits = Math.Max(8, (int)BitConverter.ToInt16(b, 34));
                    var clip = AudioClip.Create(name, (b.Length - 44) / (channels * bits / 8), channels, BitConverter.ToInt32(b, 24), false);
                    // Only 16-bit WAV data is decoded; other bit depths give a clip whose samples
                    // are never set, whereas Unity imports those formats too.
                    if (bits == 16)
                    {
                        var pcm = new float[(b.Length - 44) / 2];
                        for (int i = 0; i < pcm.Length; i++)
                        {
                            pcm[i] = BitConverter.ToInt16(b, 44 + 2 * i) / 32768f;
                        }
                        clip.SetData(pcm, 0);
                    }
                    asset = clip;
                }
            }
            if (asset != null)
            {
                disk[key] = asset;
            }
            return asset;
        }
    }

    public static class Time
    {
        internal static double now, real;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        public static float time
        {
            get { return (float)now; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)real; }
        }

        /// <summary>
        /// Each frame advances by the fixed Player.Step instead of the measured frame time that
        /// Unity uses.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Player.Step;
            deltaTime = Player.Step * timeScale;
            now += deltaTime;
            real += Player.Step;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324
    }

    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Player.MousePosition; }
        }

        public static bool anyKeyDown
        {
            get { return Player.keysDown.Count > 0 || Player.buttonsDown.Count > 0; }
        }

        public static bool GetMouseButton(int button)
        {
            return Player.buttonsDown.Contains(button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Player.buttonsDown.Contains(button) || Player.keysDown.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Player.buttonsUp.Contains(button);
        }

        /// <summary>
        /// Reads the same set as GetKeyDown in this stub; in Unity GetKey stays true on every frame
        /// a key is held and GetKeyDown only on the frame it is pressed.
        /// </summary>
        public static bool GetKey(KeyCode key)
        {
            return Player.keysDown.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Player.keysDown.Contains(key);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
        public static bool fullScreen { get; set; }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                var sizes = new[] { 800, 600, 1024, 768, 1280, 720, 1366, 768, 1600, 900, 1920, 1080 };
                var list = Enumerable.Range(0, sizes.Length / 2).Select(i => new Resolution { width = sizes[2 * i], height = sizes[2 * i + 1] }).ToList();
                if (!list.Any(r => r.width == width && r.height == height))
                {
                    list.Add(currentResolution);
                }
                return list.OrderBy(r => r.width).ThenBy(r => r.height).ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };

        public int systemWidth
        {
            get { return Screen.width; }
        }

        public int systemHeight
        {
            get { return Screen.height; }
        }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message ?? "Null");
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + (message ?? "Null"));
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + (message ?? "Null"));
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for this process, unlike Unity, which stores them
        /// persistently.
        /// </summary>
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }
    }
}
