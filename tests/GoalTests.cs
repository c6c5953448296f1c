/*
 * Checks level goals on level_1: each test loads the level through Load and then moves goals
 * forward. It either publishes commands through the kernel, as game objects do, or calls a goal
 * object directly. It then checks the active goal rows, the briefing list and the printed trace.
 * Publish captures console output around a synchronous kernel publish and appends what one more
 * traced frame returns, so a single string holds both. Rows reads only rows active in the
 * hierarchy, so hidden and finished goals drop out of it.
 */
using System.Linq;
using Game;
using Game.Classes.Goals;
using Game.Components;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class GoalTests
{
    static GoalService Load()
    {
        // The one-second wait lets the goal rows and briefing exist before the service is resolved
        // and rows are read.
        Play.Load("level_1");
        Play.Run("wait 1");
        return uFrameKernel.Container.Resolve<GoalService>();
    }

    static string[] Rows()
    {
        // Row order follows object lookup, so callers either sort the result or use Contains.
        return Object.FindObjectsOfType<UIGoalEntity>().Where(r => r.gameObject.activeInHierarchy)
            .Select(r => r.GetComponentInChildren<UnityEngine.UI.Text>().text).ToArray();
    }

    // Publishes a command as the game's objects do; returns what the game printed then and in the next frame.
    static string Publish(object e)
    {
        Play.Run("trace on");
        var old = System.Console.Out;
        var w = new System.IO.StringWriter();
        // Output is redirected only around the publish and is put back before the extra frame is
        // run.
        System.Console.SetOut(w);
        uFrameKernel.Instance.Publish(e);
        System.Console.SetOut(old);
        return w + Play.Run("frames 1", "trace off");
    }

    static string Push(Resource.eType type, int count)
    {
        return Publish(new PushResourcesCmd { resources = new[] { new Resource(type, count) } });
    }

    [Fact]
    public void GoalsAppearWithTheLevelAndTheBriefingListsThem()
    {
        var goals = Load();
        var rows = Rows();
        // Sorting descending gives a fixed order: "Gather..." sorts after "Clear...", so it comes
        // first.
        Assert.Equal(new[] { "Gather food: 4/12", "Clear the tree and the bush 0/2" }, rows.OrderByDescending(r => r).ToArray());
        Assert.Equal(rows.OrderBy(r => r), goals.GetStringGoals().OrderBy(r => r));
        Assert.Equal("Gather food: 4/12", Play.Find<UnityEngine.UI.Text>("Kernel/UICanvas/ui-briefing-panel/window/main_container/container/goals/goal0/text").text);
    }

    static string Finished(string guid)
    {
        return Publish(new GoalEventCmd { ev = "TASK_FINISHED", data = new object[] { guid } });
    }

    [Fact]
    public void ProgressChecksRowsCountsEachObjectOnceAndActivatesHiddenGoals()
    {
        Load();
        // Finishing bush_1 twice and then rock_1, which the clearing goal does not target, moves
        // that goal only to 1/2.
        Finished("bush_1");
        Finished("bush_1");
        Finished("rock_1");
        Assert.Contains("Clear the tree and the bush 1/2", Rows());
        var section = ConfigDatabase.instance.GetSection("levelbalance", "test_event_goal");
        section.Set("event", "level_up");
        section.Set("guid", "tree_1");
        // A goal built by hand from a config section completes only on its configured event;
        // "level_up" in config matches the published "LEVEL_UP".
        var byEvent = new TaskEventGoal(section);
        byEvent.OnEvent("TASK_FINISHED", "tree_1");
        Assert.False(byEvent.IsComplete());
        byEvent.OnEvent("LEVEL_UP", "tree_1");
        Assert.True(byEvent.IsComplete());
        Assert.Equal("tree_1", byEvent.GetTargets().Single().name);
        // The stone goal stays hidden until the food goal is complete.
        Assert.DoesNotContain("Break the rock for stone: 0/3", Rows());
        // The level starts at 4 food, so 4 + 7 = 11 of 12 leaves the goal open; one more reaches
        // 12/12 and brings the done job and the level-target effect.
        var output = Push(Resource.eType.FOOD, 7);
        Assert.DoesNotContain("job _done", output);
        Assert.Contains("Gather food: 11/12", Rows());
        output = Push(Resource.eType.FOOD, 1);
        Assert.Contains("job _done", output);
        Assert.Contains("fxName=fx-level-target", output);
        Assert.Contains("Break the rock for stone: 0/3", Rows());
        // The finished row sets its animator's isComplete flag and is deactivated within 1.6
        // seconds.
        var done = Object.FindObjectsOfType<UIGoalEntity>().First(r => r.goal.id == "food");
        Assert.True(done.GetComponent<Animator>().GetBool("isComplete"));
        Play.Run("wait 1.6");
        Assert.False(done.gameObject.activeSelf);

        var rock = Player.Find("World/rock_1").GetComponentInChildren<SpriteRenderer>().material;
        // Hovering the stone goal's row flashes its target rock; once the hover ends, the flash
        // falls under 0.2 within two seconds.
        EventSystem.Hover(Object.FindObjectsOfType<UIGoalEntity>().First(r => r.goal.id == "stone").gameObject);
        Assert.True(rock.GetFloat("_Flash") >= 0.4f);
        EventSystem.Hover(null);
        Play.Run("wait 2");
        Assert.True(rock.GetFloat("_Flash") < 0.2f);
    }

    [Fact]
    public void CompletingTheLastGoalWinsTheLevel()
    {
        Load();
        // Finishes the goals in turn: tree_1 here and bush_1 later for the clearing goal, 4 + 8
        // food, then 3 stone. Only the last one brings the win event.
        Finished("tree_1");
        Push(Resource.eType.FOOD, 8);
        Assert.DoesNotContain("LevelGameWin", Finished("bush_1"));
        var output = Push(Resource.eType.STONE, 3);
        Assert.Contains("game_complete", output);
        Assert.Contains("FSM GoalService: GOALS_COMPLETED", output);
        Assert.Contains("event LevelGameWin", output);
    }
}
