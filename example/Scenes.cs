// The scenes and prefabs of the game, set up in code in place of Unity's scene and prefab files:
// only the objects, components and field values that the game's scripts look up or read.
using System;
using Game;
using Game.Classes;
using Game.Components;
using Game.Services;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using uFrame.Kernel;

public static partial class Scenes
{
    /// <summary>
    /// Each name becomes a half-second clip in SoundManagerPrefab, and RegisterPrefabs later
    /// appends more clips after these.
    /// </summary>
    public static readonly string[] Clips = { "assign", "bonus_ready", "bonus_activate", "chip_click", "take_sheet", "mahjong_win", "chips_shuffle", "test", "impossible_task", "job _done", "game_complete", "build_complete", "build_up",
        "harvest_ready", "portal_open", "portal_in", "portal_out" };

    /// <summary>
    /// Makes Register run only once, so a second call adds no resource or scene twice.
    /// </summary>
    static bool registered;

    public static void Register()
    {
        if (registered)
        {
            return;
        }
        registered = true;
        // Added before any scene, because RegisterPrefabs at the end loads this prefab by path and
        // appends clips to it.
        Player.AddResource("Services/SoundManager", SoundManagerPrefab());
        Player.AddScene("splash", Splash);
        Player.AddScene("init", Init);
        Player.AddScene("mainmenu", MainMenu);
        RegisterLevels();
        RegisterMap();
        RegisterMahjong();
        RegisterExtras();
        RegisterPrefabs();
    }

    // Further scenes and prefabs, each area in its own file: the map scene, the mahjong level, titles and comics, shared prefabs.
    static partial void RegisterMap();
    static partial void RegisterMahjong();
    static partial void RegisterExtras();
    static partial void RegisterPrefabs();

    // Helpers: a world object, a UI object (with a RectTransform), a component with its fields set.
    public static GameObject Obj(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the object sits at local zero under its parent. A null
        // parent leaves it at the scene root.
        go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject UI(string name, Transform parent = null)
    {
        // Created with a RectTransform from the start, so the UI components added later get one.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        // set runs right after AddComponent, so the values it assigns replace the component's
        // defaults. A null set returns the component with its defaults.
        var c = go.AddComponent<T>();
        if (set != null)
        {
            set(c);
        }
        return c;
    }

    public static Text Label(string name, Transform parent, string text = "")
    {
        return Add<Text>(UI(name, parent), t => t.text = text);
    }

    public static Button ButtonTo(string name, Transform parent, UnityEngine.Object target, string method, object argument = null)
    {
        var b = Add<Button>(UI(name, parent));
        Add<Image>(b.gameObject);
        b.onClick.AddPersistentListener(target, method, argument);
        return b;
    }

    public static Sprite Blank(string name = "blank", int w = 4, int h = 4)
    {
        // The rect covers the whole w by h texture, 4 by 4 by default, with the pivot at the
        // centre.
        var s = Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    // The kernel object: uFrameKernel with the scene's SystemLoaders and its services as children.
    public static GameObject Kernel(params Type[] services)
    {
        var kernel = Obj("Kernel");
        kernel.AddComponent<uFrameKernel>();
        Add<GameSystemLoader>(Obj("GameSystemLoader", kernel.transform));
        // Each service type gets its own child named after the type, so typeof(PoolService) gives
        // a child called PoolService. With no types, only the GameSystemLoader child is made.
        foreach (var type in services)
        {
            Obj(type.Name, kernel.transform).AddComponent(type);
        }
        return kernel;
    }

    public static GameObject EventSystemObject()
    {
        var go = Obj("EventSystem");
        go.AddComponent<EventSystem>();
        return go;
    }

    static GameObject SoundManagerPrefab()
    {
        var root = Player.Prefab(new GameObject("SoundManager"));
        var audio = Obj("Audio", root.transform);
        audio.AddComponent<AudioSource>();
        var mixer = new AudioMixer();
        // All five groups share the one mixer, and each group is named for its role.
        Func<string, AudioMixerGroup> group = n => new AudioMixerGroup { name = n, audioMixer = mixer };
        Add<SoundManager>(root, s =>
        {
            // Each clip is 22050 samples at 44100 Hz, which is half a second of mono sound.
            s._clips = Array.ConvertAll(Clips, n => AudioClip.Create(n, 22050, 1, 44100, false));
            s.footStepsMixer = group("FootSteps");
            s.sfxMixer = group("SFX");
            s.musicMixer = group("Music");
            s.testMixer = group("TestMusic");
            s.testSoundMixer = group("TestSound");
            // The pooled original is the AudioPoolable on the Audio child, which also carries the
            // AudioSource added above.
            s.original = audio.AddComponent<AudioPoolable>();
        });
        return root;
    }

    static void Splash()
    {
        Camera();
        var canvas = UI("Canvas");
        Add<Image>(UI("splash", canvas.transform));
        Obj("SplashPlayer").AddComponent<SplashPlayer>();
    }

    /// <summary>
    /// The PreloaderService sits on the Preloader root, above a panel with a CanvasGroup, a
    /// progress image and a hint label, and a separate fade image.
    /// </summary>
    static void Init()
    {
        Camera();
        var preloader = Obj("Preloader");
        var panel = UI("preloader-panel", preloader.transform);
        panel.AddComponent<CanvasGroup>();
        Add<Image>(UI("preloader-progress-front", panel.transform));
        Label("preloader-hint", panel.transform);
        Add<Image>(UI("preloader-fade", preloader.transform));
        preloader.AddComponent<PreloaderService>();
    }

    static void MainMenu()
    {
        Camera();
        EventSystemObject();
        // No extra services, so the kernel has only its GameSystemLoader child.
        Kernel();
        var canvas = UI("Canvas");
        Add<MusicPlaylist>(Obj("music"), m =>
        {
            // Plays the 10-second menu_theme clip that RegisterPrefabs appends.
            m.tracks = new[] { "menu_theme" };
            m.volume = new[] { 1f };
        });
        var menu = Add<MainMenuController>(Obj("MainMenu"), m =>
        {
            m.levelName = "map";
            m.bonusLevelName = "bonusmap";
        });
        var buttons = UI("buttons", canvas.transform).transform;
        // Each button is named after the MainMenuController method it calls, with no argument. For
        // example, Exit calls the controller's Exit.
        foreach (var name in new[] { "LoadLevel", "LoadBonusLevel", "Options", "SelectCredits", "Credits", "Difficulty", "Achievements", "Exit" })
        {
            ButtonTo(name, buttons, menu, name);
        }
        var profile = UI("profile", canvas.transform);
        profile.AddComponent<CanvasGroup>();
        // The name label is created inside the profile object and handed to UIProfileDisplay as
        // the display is added.
        Add<UIProfileDisplay>(profile, d => d.profileName = Label("name", profile.transform));
        MenuWindows(canvas.transform);
        MenuExtras(canvas.transform);
    }

    // The main menu's windows: profiles, options, modes, chapters, prompts; and the extras and achievements windows.
    static partial void MenuWindows(Transform canvas);
    static partial void MenuExtras(Transform canvas);

    public static Camera Camera()
    {
        var cam = Obj("Main Camera");
        // MainCamera is the tag that Unity's Camera.main looks up.
        cam.tag = "MainCamera";
        return cam.AddComponent<Camera>();
    }
}
