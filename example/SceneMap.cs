// The level map scene: UIGlobalMapWindow under the kernel with its level buttons, road, arrows and hint.
using Assets.Game.Components;
using Game.Components;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void RegisterMap()
    {
        // map and bonusmap both build the same Map.
        Player.AddScene("map", Map);
        // The bonus chapter's map (the main menu's bonusLevelName), set up as the first one.
        Player.AddScene("bonusmap", Map);
        // The map loads sceneName + levelNum ("level1"): the first level under the name its buttons use.
        Player.AddScene("level1", () => BuildLevel("level1", 1));
    }

    static void Map()
    {
        Camera();
        EventSystemObject();
        // The map UI goes under the transform of the kernel that Kernel() returns.
        var map = UI("map", Kernel().transform);
        var scroll = Add<ScrollRect>(UI("scroll", map.transform));
        var content = UI("content", scroll.transform);
        var hint = UI("level-hint", map.transform);
        Label("text", hint.transform);
        var road = Add<Animator>(UI("road", content.transform));
        Add<Image>(UI("fx-icon-loop", content.transform));
        Sprite on = Blank("level-on"), off = Blank("level-off");
        var levels = new[] { "level_1", "mahjong_1", "level_2", "level_3", "level_20" };
        for (int i = 0; i < levels.Length; i++)
        {
            var b = UI(levels[i], content.transform);
            // Buttons are 300 apart from x -450 (i=0) to 750 (i=4); their y alternates between 0
            // and 100.
            b.transform.localPosition = new Vector3(300 * i - 450, i % 2 * 100, 0);
            Add<Image>(b);
            Add<Button>(b);
            Label("label", b.transform);
            for (int s = 1; s <= 3; s++)
            {
                Add<Image>(UI("star" + s, b.transform));
            }
            Add<UILevelMapButton>(b, m =>
            {
                // Only mahjong entries use the "mahjong_" scene name, and only they are marked
                // last in their group. levelNum is the text after the last underscore, as
                // "level_20" gives 20.
                m.sceneName = levels[i].StartsWith("mahjong") ? "mahjong_" : "level";
                m.levelNum = int.Parse(levels[i].Substring(levels[i].LastIndexOf('_') + 1));
                m.isLastLevelInGroup = m.sceneName != "level";
                // The first two buttons are in group "1", the rest in "2"; only level_1 is forced
                // available.
                m.levelGroup = i < 2 ? "1" : "2";
                m.overrideIsAvailable = i == 0;
                m.enableSprite = on;
                m.disableSprite = off;
                m.levelHint = hint;
            });
        }
        var window = Add<UIGlobalMapWindow>(map, w =>
        {
            w.scrollRect = scroll;
            // The content's LayoutElement, with a preferred width of 2048, serves as the window's
            // background.
            w.background = Add<LayoutElement>(content, e => e.preferredWidth = 2048);
            w.NextLevelRoad = road;
            w.arrowLeft = Add<Image>(UI("arrow-left", map.transform));
            w.arrowRight = Add<Image>(UI("arrow-right", map.transform));
            w.LevelSelectSound = "assign";
            w.RoadMovingSound = "build_up";
        });
        ButtonTo("Play", map.transform, window, "Play");
        ButtonTo("MainMenu", map.transform, window, "MainMenu");
    }
}
