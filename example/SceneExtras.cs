// The extras: the main menu's extras and achievements windows, the credits (titles), two comics and a level part with the strategy guide.
using Game;
using Game.Components;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;
using WBTitles;

public static partial class Scenes
{
    static partial void RegisterExtras()
    {
        // Each scene name maps to a builder method that Player runs when that scene is loaded.
        Player.AddScene("titles", Titles);
        Player.AddScene("comics_intro", ComicsIntro);
        Player.AddScene("comics_final", ComicsFinal);
        Player.AddScene("guide", GuideLevel);
    }

    static partial void MenuExtras(Transform canvas)
    {
        // canvas must already have a "buttons" child, because the Extras opening button is placed
        // there further down.
        var extras = ExtrasWindow<UIExtrasWindow>("Extras", canvas);
        var w = extras.transform.Find("window");
        var nav = UI("nav", w).transform;
        // One SpriteState is shared by all three navigation buttons; the disabled state reuses the
        // normal sprite.
        var state = new SpriteState { highlightedSprite = Blank("nav-hover"), pressedSprite = Blank("nav-pressed"), disabledSprite = Blank("nav-normal") };
        // Each string is both the button's object name and the method it calls on the window. The
        // array order fixes the indices: 0 wallpapers, 1 art, 2 music.
        extras.navigationButtons = System.Array.ConvertAll(new[] { "ShowWallpapers", "ShowArt", "ShowMusic" }, m =>
        {
            var b = ButtonTo(m, nav, extras, m);
            b.spriteState = state;
            return b;
        });
        ButtonTo("close", w, extras, "Hide");
        extras.wallpapers = ExtrasImages("wallpapers", w, extras, UIExtrasType.Wallpapers);
        extras.art = ExtrasImages("art", w, extras, UIExtrasType.ConceptArt);
        extras.music = UI("music", w);
        // The music list holds one track template: a Toggle with a background image, a title
        // label, a looping AudioSource, and a "selected" image handed to UiExtrasToggleSelect.
        var track = Add<Toggle>(UI("track", UI("list", extras.music.transform).transform));
        Add<Image>(track.gameObject);
        Label("title", track.transform);
        Add<AudioSource>(track.gameObject, a => a.loop = true);
        Add<UiExtrasToggleSelect>(track.gameObject, s => s.Selected = Add<Image>(UI("selected", track.transform)));
        Add<UIExtrasContent>(extras.music, c =>
        {
            c.type = UIExtrasType.Music;
            // compositionPanel points at that single track template, which UIExtrasContent is
            // given for the music list.
            c.compositionPanel = track.gameObject;
        });
        ButtonTo("save", extras.music.transform, extras, "SaveMusic");
        ButtonTo("Extras", canvas.Find("buttons"), extras, "Show");
        // Music is the default panel and stays active; the wallpapers and art panels start hidden.
        extras.defaultPanel = extras.music;
        extras.wallpapers.SetActive(false);
        extras.art.SetActive(false);

        // The achievements window gets a list holding one tile template made of a background, an
        // icon and a name label.
        var achievements = ExtrasWindow<UIAchievementsWindow>("Achievements", canvas);
        w = achievements.transform.Find("window");
        achievements.contentTransform = UI("list", w).transform;
        var tile = UI("achievement", achievements.contentTransform);
        Add<Image>(tile);
        Add<Image>(UI("icon", tile.transform));
        Label("name", tile.transform);
        ButtonTo("close", w, achievements, "Hide");
    }

    static T ExtrasWindow<T>(string name, Transform parent) where T : Component
    {
        // The root gets a CanvasGroup and an empty "window" child, and T is added last. Callers
        // then reach the child with transform.Find("window").
        var go = UI(name, parent);
        go.AddComponent<CanvasGroup>();
        UI("window", go.transform);
        return go.AddComponent<T>();
    }

    static GameObject ExtrasImages(string name, Transform parent, UIExtrasWindow window, UIExtrasType type)
    {
        // UIExtrasContent is given a counter label, an image, and next and back buttons wired to
        // the window's MoveNext and MoveBack. The returned panel is stored in the matching window
        // field.
        var panel = UI(name, parent);
        Add<UIExtrasContent>(panel, c =>
        {
            c.type = type;
            c.counterPanel = Label("counter", panel.transform);
            c.imagePanel = Add<Image>(UI("image", panel.transform));
            // moveNext and moveBack hold GameObjects rather than Buttons, hence .gameObject here
            // and below.
            c.moveNext = ButtonTo("next", panel.transform, window, "MoveNext").gameObject;
            c.moveBack = ButtonTo("back", panel.transform, window, "MoveBack").gameObject;
        });
        // The two save buttons sit on the panel itself, outside UIExtrasContent, and call the
        // window's GetMaxExtension and GetMinExtension.
        ButtonTo("save-max", panel.transform, window, "GetMaxExtension");
        ButtonTo("save-min", panel.transform, window, "GetMinExtension");
        return panel;
    }

    static void Titles()
    {
        Camera();
        // The hierarchy runs Canvas, scroll, content, block. The block with its left and right
        // labels becomes WBTitlePlayer's blockSource.
        var scroll = Add<ScrollRect>(UI("scroll", UI("Canvas").transform));
        var block = UI("block", UI("content", scroll.transform).transform);
        Label("left", block.transform);
        Label("right", block.transform);
        Add<WBTitlePlayer>(Obj("Titles"), t =>
        {
            t.blockSource = block;
            t.scrollRect = scroll;
        });
    }

    // The intro comic (pages on a timer or a click), then the map.
    static void ComicsIntro()
    {
        Camera();
        var canvas = UI("Canvas").transform;
        var page = Add<Image>(UI("page", canvas));
        // The text starts on the first page's key, and TextTranslated is added to the same object
        // as that label.
        var text = Label("text", canvas, "comics.intro.1");
        Add<TextTranslated>(text.gameObject);
        Add<ComicsPlayer>(Obj("Comics"), c =>
        {
            c.nextScene = "map";
            c.container = page;
            c.text = text;
            // These five arrays run in parallel, one entry per page: three sprites, 4 seconds
            // each, three text keys, and the scale animation on pages 1 and 3 only.
            c.sprites = new[] { Blank("intro-1"), Blank("intro-2"), Blank("intro-3") };
            c.delays = new[] { 4f, 4f, 4f };
            c.texts = new[] { "comics.intro.1", "comics.intro.2", "comics.intro.3" };
            c.useScaleAnimation = new[] { true, false, true };
        });
    }

    // The final comic: an animation that fades out 3 s before its end (or on Skip), then the credits.
    static void ComicsFinal()
    {
        Camera();
        EventSystemObject();
        var canvas = UI("Canvas").transform;
        var comic = Add<Animator>(UI("comic", canvas), a => a.AddState("final", 0, 8f));
        Add<Image>(comic.gameObject, i => i.sprite = Blank("final"));
        var fade = UI("fade", canvas);
        Add<Image>(fade);
        Add<Animator>(fade, a =>
        {
            a.AddState("idle");
            // The fade's Animator has an animation event named SwitchScene on its Fading state.
            // FadeSceneSwitcher sits on the same object and watches the comic's Animator.
            a.AddEvent("Fading", 1f, "SwitchScene");
        });
        var switcher = Add<FadeSceneSwitcher>(fade, s =>
        {
            s.nextScene = "titles";
            s.observableAnimator = comic;
        });
        // Skip calls SkipComics on the switcher rather than loading titles directly.
        ButtonTo("skip", canvas, switcher, "SkipComics");
    }

    // A level with the strategy guide (its button opens it): the level's GameScene, a kernel with InputService and AchievementService.
    static void GuideLevel()
    {
        Camera();
        EventSystemObject();
        Add<GameScene>(Obj("level1"), s =>
        {
            s.Name = "level1";
            s.Settings.levelNumber = 1;
        });
        // The kernel carries only InputService and AchievementService, and UICanvas is created as
        // its child.
        var canvas = UI("UICanvas", Kernel(typeof(InputService), typeof(AchievementService)).transform).transform;
        // Guide(canvas) is evaluated before ButtonTo runs, so the Guide window is created under
        // the canvas ahead of its opening button.
        ButtonTo("guide-button", canvas, Guide(canvas), "Show");
    }

    public static UIGuideWindow Guide(Transform canvas)
    {
        // The Guide window has the same shape as the extras windows, so "window" is found by name
        // just below.
        var guide = ExtrasWindow<UIGuideWindow>("Guide", canvas);
        var w = guide.transform.Find("window");
        var info = UI("info", w).transform;
        guide.TextInfoPanel = Label("text", info);
        guide.TextScrollbar = Add<Scrollbar>(UI("scrollbar", info));
        guide.ImageInfoPanel = Add<Image>(UI("image", info));
        guide.content = Add<UIGuideContent>(UI("levels", w));
        guide.content.header = Label("header", guide.content.transform);
        // The level button is a single template carrying its own hover, pressed and disabled
        // sprites, and it becomes the content's defaultLevel.
        var level = Add<UIGuideButton>(UI("level", guide.content.transform), b => b.spriteState = new SpriteState { highlightedSprite = Blank("sg-hover"), pressedSprite = Blank("sg-pressed"), disabledSprite = Blank("sg-normal") });
        Add<Image>(level.gameObject);
        Label("label", level.transform);
        // The button itself is passed as the persistent argument, so LevelSelect receives the
        // button that was clicked.
        level.onClick.AddPersistentListener(guide, "LevelSelect", level);
        guide.content.defaultLevel = level;
        guide.ButtonScrollbar = Add<Scrollbar>(UI("scrollbar", guide.content.transform));
        // maps and sceneNames each hold one entry, at index 0.
        guide.maps = new[] { "map" };
        guide.sceneNames = new[] { "level" };
        ButtonTo("close", w, guide, "Hide");
        return guide;
    }
}
