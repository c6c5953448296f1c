// Level part, the goals: the goals panel with its row template, and the FSM the goal service tells of victory.
using Game.Components;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void LevelGoals(Level l)
    {
        MoreFx(l, "fx-level-target");
        // The goal service's object gets its own FSM.
        Service<GoalService>(l).gameObject.AddComponent<PlayMakerFSM>();
        var panel = UI("goals-panel", l.canvas.transform);
        var row = UI("goal", panel.transform);
        row.AddComponent<Animator>();
        // The mark image is nested under the row's Text, not directly under the row.
        Add<Image>(UI("mark-image", Label("Text", row.transform).transform));
        var image = UI("Image", row.transform);
        Add<Image>(UI("normal", image.transform));
        Add<Image>(UI("checked", image.transform));
        row.AddComponent<UIGoalEntity>();
    }
}
