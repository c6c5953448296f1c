// The mahjong level scene, set up in code: a GameScene root, its kernel with MahjongRuleController and the level
// services it resolves, the level UI under Kernel/UICanvas, and a MahjongGame board of two layers of chips.
using System;
using Game;
using Game.Components;
using Game.Services;
using Assets.Game.Services;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void RegisterMahjong()
    {
        // Registered as "mahjong_1" with level number 1.
        Player.AddScene("mahjong_1", () => BuildMahjong("mahjong_1", 1));
    }

    static void BuildMahjong(string name, int number)
    {
        Camera();
        EventSystemObject();
        Add<GameScene>(Obj(name), s =>
        {
            s.Name = name;
            s.Settings.levelNumber = number;
        });
        // Unlike BuildLevel, no Level object is made, and the kernel holds a shorter service list
        // led by MahjongRuleController.
        var kernel = Kernel(typeof(MahjongRuleController), typeof(LevelSettingsService), typeof(LevelTimeService), typeof(ScoreService),
            typeof(PauseService), typeof(InputService), typeof(ResourceManager));
        // The rule controller is taken from the kernel's children and given a PlayMakerFSM before
        // its panels are set.
        var rules = kernel.GetComponentInChildren<MahjongRuleController>();
        rules.gameObject.AddComponent<PlayMakerFSM>();
        var canvas = UI("UICanvas", kernel.transform).transform;
        // CanvasGroup and GUIHider are added straight onto UICanvas.
        canvas.gameObject.AddComponent<CanvasGroup>();
        canvas.gameObject.AddComponent<GUIHider>();

        var time = UI("level-time-panel", canvas).transform;
        Add<Image>(UI("fill", time), i => i.fillMethod = Image.FillMethod.Horizontal);
        Add<Image>(UI("freeze", time));
        // Each medal gets "off" and "on" images.
        foreach (var medal in new[] { "bronze", "silver", "gold" })
        {
            var m = UI(medal, time).transform;
            Add<Image>(UI("off", m));
            Add<Image>(UI("on", m));
        }

        rules.uiBriefingPanel = MahjongWindow<UIBriefingPanel>("ui-briefing", canvas);
        // MahjongWindow makes no "window" child, so this line creates the chain
        // window/header_image/header_container with its header label. It has to run before the
        // next line, which finds that "window".
        Label("header_text", UI("header_container", UI("header_image", UI("window", rules.uiBriefingPanel.transform).transform).transform).transform);
        Label("discription", UI("container", UI("main_container", rules.uiBriefingPanel.transform.Find("window")).transform).transform);
        // The close button is placed on the panel root, not inside "window".
        ButtonTo("close", rules.uiBriefingPanel.transform, rules.uiBriefingPanel, "Close");
        rules.uiStartPanel = MahjongWindow<UIStartPanel>("ui-start-panel", canvas);
        rules.uiWinPanel = MahjongWindow<UIWinPanel>("ui-win-panel", canvas);
        var win = rules.uiWinPanel;
        win.currentTimeText = Label("current-time", win.transform);
        win.bestTimeText = Label("time-points", win.transform);
        // The resources score label here is named "chip-points".
        win.bestResourcesText = Label("chip-points", win.transform);
        win.allPointsText = Label("all-points", win.transform);
        // Stars are named star_1 to star_3 and kept in that order on the panel root.
        win.stars = Array.ConvertAll(new[] { "star_1", "star_2", "star_3" }, s => Add<Image>(UI(s, win.transform)));
        ButtonTo("exit-map", win.transform, win, "ExitMap");
        rules.uiLosePanel = MahjongWindow<UILosePanel>("ui-lose-panel", canvas);

        var pause = UI("ui-pause-panel", canvas).transform;
        var ps = kernel.GetComponentInChildren<PauseService>();
        ps.btnContinue = Add<Button>(UI("continue", pause));
        ps.btnOptions = Add<Button>(UI("options", pause));
        ps.btnRestart = Add<Button>(UI("restart", pause));
        ps.btnMap = Add<Button>(UI("map", pause));
        ps.btnMenu = Add<Button>(UI("menu", pause));
        Add<Button>(UI("ui-menu-button", canvas));

        // RestartButton sits on the container, and the restart, shuffle and info buttons call its
        // OnClick, OnShuffleClick and OnInfoClick.
        var buttons = Add<RestartButton>(UI("mahjong-buttons", canvas));
        ButtonTo("restart", buttons.transform, buttons, "OnClick");
        ButtonTo("shuffle", buttons.transform, buttons, "OnShuffleClick");
        ButtonTo("info", buttons.transform, buttons, "OnInfoClick");

        // The board: a row of six chips (types 1 2 3 2 3 1) and, on the layer above, two chips of type 4 over the
        // row's ends, half a chip aside (grid coordinate = position * 2 / size, rounded; placed 0.2 off the exact
        // half step, as by hand, so that a click at a lower chip's centre meets that chip).
        var board = Obj("Mahjong");
        board.AddComponent<MahjongGame>();
        var row = Add<MahjongLayer>(Obj("layer_0", board.transform)).transform;
        // Types pair up: 1 at P1 and P6, 2 at P2 and P4, 3 at P3 and P5, with the two 4s above on
        // layer_1.
        var types = new[] { 1, 2, 3, 2, 3, 1 };
        for (int i = 0; i < 6; i++)
        {
            // x = i - 2.5 places P1 to P6 at -2.5, -1.5, …, 2.5, one unit apart, all at y = 2.
            MahjongTile(row, "P" + (i + 1), types[i], i - 2.5f, 2f);
        }
        var top = Add<MahjongLayer>(Obj("layer_1", board.transform)).transform;
        MahjongTile(top, "Q1", 4, -1.8f, 2f);
        MahjongTile(top, "Q2", 4, 1.8f, 2f);
    }

    static T MahjongWindow<T>(string name, Transform parent) where T : Component
    {
        // Like MenuWindow but without a "window" child, so callers build the panel's content
        // straight on the returned component's object.
        var go = UI(name, parent);
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    static void MahjongTile(Transform layer, string name, int type, float x, float y)
    {
        // The chip sits at (x, y, 0) local to its layer with a BoxCollider2D. Its sprite child
        // uses "chip_" plus the type, for example "chip_4".
        var chip = Obj(name, layer);
        chip.transform.localPosition = new Vector3(x, y, 0f);
        chip.AddComponent<BoxCollider2D>();
        Add<SpriteRenderer>(Obj("sprite", chip.transform), s => s.sprite = Blank("chip_" + type));
        var selection = Obj("Selection", chip.transform);
        Add<SpriteRenderer>(selection, s => s.sprite = Blank("selection"));
        // The Selection highlight starts inactive.
        selection.SetActive(false);
        // MahjongChip is added last, after the collider, the sprite and the Selection children
        // already exist.
        Add<MahjongChip>(chip, c => c.Type = type);
    }
}
