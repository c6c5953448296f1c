// The flow of a level: briefing, start, win and lose panels, the clock panel, the level name and the pause menu.
using System;
using Game.Components;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // A window: a CanvasGroup object with a "window" child (returned) for its content.
    static Transform FlowWindow(string name, Transform parent)
    {
        var go = UI(name, parent);
        go.AddComponent<CanvasGroup>();
        // The "window" child is returned, and callers reach the CanvasGroup root through its
        // parent to add the panel component.
        return UI("window", go.transform).transform;
    }

    static Transform FlowPath(Transform t, string path)
    {
        // Each path step reuses an existing child of that name or creates one. For example,
        // "header_image/header_container" on a fresh window creates both and returns the inner
        // one, and a later "header_image/x" reuses header_image.
        foreach (var name in path.Split('/'))
        {
            t = t.Find(name) ?? UI(name, t).transform;
        }
        return t;
    }

    static partial void LevelFlow(Level l)
    {
        var ui = l.canvas.transform;
        var rules = Service<LevelRuleController>(l);
        // A PlayMakerFSM is added on the LevelRuleController's object from the kernel before the
        // panels are attached to the controller.
        rules.gameObject.AddComponent<PlayMakerFSM>();

        var w = FlowWindow("ui-briefing-panel", ui);
        // Panel components go on the window's root, the one with the CanvasGroup, and not on the
        // "window" child.
        rules.uiBriefingPanel = w.parent.gameObject.AddComponent<UIBriefingPanel>();
        Label("header_text", FlowPath(w, "header_image/header_container"));
        Label("text", FlowPath(w, "main_container/container/discription"));
        var goals = FlowPath(w, "main_container/container/goals");
        // Three goal slots, goal0 to goal2, each get a "text" label under goals.
        for (int i = 0; i < 3; i++)
        {
            Label("text", UI("goal" + i, goals).transform);
        }
        ButtonTo("close", w, rules.uiBriefingPanel, "Close");

        w = FlowWindow("ui-start-panel", ui);
        Label("text", w, "Click to start");
        rules.uiStartPanel = w.parent.gameObject.AddComponent<UIStartPanel>();

        w = FlowWindow("ui-win-panel", ui);
        // win takes the same panel assigned to rules, so the restart and exit-map buttons call
        // methods on it.
        var win = rules.uiWinPanel = Add<UIWinPanel>(w.parent.gameObject, p =>
        {
            p.currentTimeText = Label("current-time", w);
            p.bestTimeText = Label("time-points", w);
            p.bestResourcesText = Label("resource-points", w);
            p.allPointsText = Label("all-points", w);
            // Stars are kept in the order star1, star2, star3, each an Image on its own child of
            // the window.
            p.stars = Array.ConvertAll(new[] { "star1", "star2", "star3" }, n => Add<Image>(UI(n, w)));
        });
        ButtonTo("restart", w, win, "Restart");
        ButtonTo("exit-map", w, win, "ExitMap");

        w = FlowWindow("ui-lose-panel", ui);
        Label("text", w, "Time is up");
        rules.uiLosePanel = w.parent.gameObject.AddComponent<UILosePanel>();

        var time = UI("level-time-panel", ui).transform;
        // The fill bar is a horizontal fill Image sized 400 by 20.
        Add<Image>(UI("fill", time), i => i.fillMethod = Image.FillMethod.Horizontal).rectTransform.sizeDelta = new Vector2(400, 20);
        var freeze = Add<Image>(UI("freeze", time));
        freeze.gameObject.AddComponent<Animator>();
        // Appear and disappear particle systems are children of the freeze image, which also
        // carries an Animator.
        Obj("appear_particles", freeze.transform).AddComponent<ParticleSystem>();
        Obj("disappear_particles", freeze.transform).AddComponent<ParticleSystem>();
        foreach (var medal in new[] { "bronze", "silver", "gold" })
        {
            var m = UI(medal, time).transform;
            Add<Image>(UI("back", m));
            Add<Image>(UI("icon", m));
        }

        Add<UILevelNameComponent>(UI("level-name", ui), c => c.levelName = Add<Text>(c.gameObject));

        Add<Button>(UI("ui-menu-button", ui));
        var pause = Service<PauseService>(l);
        w = UI("ui-pause-panel", ui).transform;
        // Each call creates a named child of the pause panel with a Button, and the five results
        // are assigned to PauseService's button fields.
        Func<string, Button> button = n => Add<Button>(UI(n, w));
        pause.btnContinue = button("continue");
        pause.btnOptions = button("options");
        pause.btnRestart = button("restart");
        pause.btnMap = button("map");
        pause.btnMenu = button("menu");

        // The prompt and options windows use the same builders as the main menu, here under the
        // level canvas.
        PromptWindow("ui-prompt-window", ui);
        OptionsWindow("ui-options-window", ui);
    }
}
