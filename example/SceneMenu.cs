// The main menu's windows: profiles, game mode, options, chapter select, message, prompt and info box.
using Game.Classes;
using Game.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void MenuWindows(Transform canvas)
    {
        // A MainMenu object with MainMenuController and a canvas child "profile" with
        // UIProfileDisplay must already exist. GameObject.Find finds active objects only.
        var menu = GameObject.Find("MainMenu").GetComponent<MainMenuController>();
        var display = canvas.Find("profile").GetComponent<UIProfileDisplay>();
        ButtonTo("change", display.transform, display, "SelectProfile");

        var select = MenuWindow<UIProfileSelectWindow>("ProfileSelect", canvas);
        var w = select.transform.Find("window");
        var list = UI("list", w);
        list.AddComponent<ScrollRect>();
        select.listTransform = UI("content", list.transform).transform;
        // Ten fixed profile slots, slot0 to slot9, each get a background, a mark image and a name
        // label.
        for (int i = 0; i < 10; i++)
        {
            var slot = UI("slot" + i, select.listTransform);
            Add<Image>(slot);
            Add<Image>(UI("mark", slot.transform));
            Label("name", slot.transform);
        }
        MenuControl<Scrollbar>("scrollbar", w);
        // These three buttons are both stored on the window and wired to its handlers.
        select.createProfileButton = ButtonTo("create", w, select, "OnCreate");
        select.removeProfileButton = ButtonTo("remove", w, select, "OnRemove");
        select.selectProfileButton = ButtonTo("select", w, select, "OnSelect");
        ButtonTo("close", w, select, "Hide");

        var create = MenuWindow<UIProfileCreateWindow>("ProfileCreate", canvas);
        w = create.transform.Find("window");
        MenuControl<InputField>("InputField", w);
        ButtonTo("create", w, create, "Create");
        // CancelButton holds the GameObject, not the Button.
        create.CancelButton = ButtonTo("cancel", w, create, "Hide").gameObject;

        var mode = MenuWindow<UIModeSelectWindow>("ModeSelect", canvas);
        w = mode.transform.Find("window");
        mode.relaxedToggle = MenuControl<Toggle>("relaxed", w);
        mode.challengeToggle = MenuControl<Toggle>("challenge", w);
        ButtonTo("ok", w, mode, "Select");
        ButtonTo("close", w, mode, "Hide");

        OptionsWindow("Options", canvas);

        var chapter = MenuWindow<UiSelectChapter>("SelectChapter", canvas);
        w = chapter.transform.Find("window");
        // chapter1 calls LoadLevel on the main menu controller, not on the chapter window.
        ButtonTo("chapter1", w, menu, "LoadLevel");
        chapter.bonusChapter = MenuControl<Button>("bonus", w);
        // The LockedPanel sits on a "lock" child of the bonus chapter button.
        chapter.lockedPanel = Add<LockedPanel>(UI("lock", chapter.bonusChapter.transform));
        ButtonTo("close", w, chapter, "Hide");

        var message = MenuWindow<UIMessageWindow>("Message", canvas);
        Label("Text", UI("list", message.transform.Find("window")).transform);
        ButtonTo("ok", message.transform.Find("window"), message, "Ok");

        PromptWindow("Prompt", canvas);

        var save = MenuWindow<UiSavePanelWindow>("SavePanel", canvas);
        save.text = Label("Text", UI("list", save.transform.Find("window")).transform, "{0}");
        ButtonTo("ok", save.transform.Find("window"), save, "Ok");
    }

    // The options and prompt windows, in the main menu and in a level's pause menu.
    static UIOptionsWindow OptionsWindow(string name, Transform canvas)
    {
        var options = MenuWindow<UIOptionsWindow>(name, canvas);
        var w = options.transform.Find("window");
        // Two volume sliders and three toggles are stored in the window's fields, then Apply and
        // Discard buttons are added.
        options.musicSlider = MenuSlider("music", w);
        options.sfxSlider = MenuSlider("sfx", w);
        options.fullscreenToggle = MenuControl<Toggle>("fullscreen", w);
        options.tutorialToggle = MenuControl<Toggle>("tutorial", w);
        options.systemCursorToggle = MenuControl<Toggle>("cursor", w);
        ButtonTo("apply", w, options, "Apply");
        ButtonTo("discard", w, options, "Discard");
        return options;
    }

    static UIPromptWindow PromptWindow(string name, Transform canvas)
    {
        var prompt = MenuWindow<UIPromptWindow>(name, canvas);
        var w = prompt.transform.Find("window");
        Label("Text", UI("list", w).transform);
        ButtonTo("ok", w, prompt, "Ok");
        ButtonTo("cancel", w, prompt, "Cancel");
        return prompt;
    }

    static T MenuWindow<T>(string name, Transform canvas) where T : Component
    {
        // Same shape as ExtrasWindow: the root with a CanvasGroup, an empty "window" child, and T
        // added last on the root.
        var go = UI(name, canvas);
        go.AddComponent<CanvasGroup>();
        UI("window", go.transform);
        return go.AddComponent<T>();
    }

    static T MenuControl<T>(string name, Transform parent) where T : Selectable
    {
        // The Image is added after the Selectable, on the same object.
        var c = Add<T>(UI(name, parent));
        Add<Image>(c.gameObject);
        return c;
    }

    static SoundSlider MenuSlider(string name, Transform parent)
    {
        var s = MenuControl<SoundSlider>(name, parent);
        // The range goes up to 100, and OnPointerUpCallback gets its own empty UnityEvent that
        // listeners can be added to.
        s.maxValue = 100f;
        s.OnPointerUpCallback = new UnityEvent();
        return s;
    }
}
