/*
 * Checks map input, hover hints, pathfinding, worker movement and helper arrows on level_1. Begin
 * plays the opening as a user would, then steps frames until InputService is enabled and both
 * workers are at home and free, for at most 900 frames. Most tests start from that state. Events
 * sets the kernel's Trace delegate for the span of one action and clears it in finally, so the
 * events published meanwhile can be filtered by type; LevelFlowTests reuses it. Active lists the
 * active children of a PoolService pool, which is how footsteps and arrows are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InputTests
{
    // Starts level_1 as a player does (briefing, start, tutorial step) and runs until the map takes input again
    // and both workers are at home.
    internal static void Begin()
    {
        // Blocking links are honoured during these checks; only the path test sets ignorepath to
        // true, briefly.
        DebugService.ignorepath = false;
        Play.Load("level_1");
        Play.Run("wait 1", "click Kernel/UICanvas/ui-briefing-panel/window/close", "click World", "frames 5");
        // When the tutorial locks input to its target, only a click on tutor_target moves it on;
        // otherwise a click on the map does.
        Play.Run(Get<TutorialService>().isTutorLockType1 ? "click World/tutorial/tutor_target" : "click World");
        var workers = new[] { "World/worker_1", "World/worker_2" }.Select(Play.Find<WorkerEntity>).ToArray();
        // The 900-frame cap ends the loop even if that state never comes; Begin then returns
        // without failing and the caller's assertions catch it.
        for (int i = 0; i < 900 && !(Get<InputService>().enabled && workers.All(w => w.InHome && w.IsFree())); i++)
        {
            Player.Frame();
        }
    }

    internal static T Get<T>() where T : class
    {
        return uFrameKernel.Container.Resolve<T>();
    }

    // The events the kernel publishes meanwhile.
    internal static List<object> Events(Action action)
    {
        var events = new List<object>();
        // Trace holds one callback, so nesting Events calls would replace the outer list until the
        // inner one clears it.
        uFrameKernel.Trace = events.Add;
        try
        {
            action();
        }
        finally
        {
            uFrameKernel.Trace = null;
        }
        return events;
    }

    internal static string Text(string path)
    {
        return Play.Find<Text>(path).text;
    }

    internal static GameObject[] Active(string pool)
    {
        var holder = Play.Find<Transform>("Kernel/PoolService/" + pool);
        // Pooled objects stay children of their holder while unused, so activeSelf is what
        // separates the ones on screen.
        return Enumerable.Range(0, holder.childCount).Select(i => holder.GetChild(i).gameObject).Where(g => g.activeSelf).ToArray();
    }

    [Fact]
    public void ClicksAndHoverReachTheObjectThroughItsProxyColliderWhileNoWindowHoldsInput()
    {
        Begin();
        var input = Get<InputService>();
        var tree = Play.Find<ResourceMapEntity>("World/tree_1");
        // While a "window" frame is on the input stack, hover, click and right-click on the tree
        // start no task.
        input.Push("window");
        Assert.Equal("window", input.GetCurrentFrame());
        Assert.Empty(Events(() => Play.Run("hover World/tree_1", "click World/tree_1", "rclick World/tree_1")).OfType<PushTaskCmd>());
        input.Pop();
        // Hovering the mud first makes the later tree hover a fresh enter: it shows a hint with
        // click false, and the single click produces exactly one hit event and a task.
        var events = Events(() => Play.Run("hover World/mud", "hover World/tree_1", "click World/tree_1"));
        Assert.Equal(tree.gameObject, events.OfType<InputHitObjectEvent>().Single().gameObject);
        Assert.Contains(events, e => e is ShowHintCmd && ((ShowHintCmd)e).target == tree && !((ShowHintCmd)e).click);
        Assert.NotNull(Get<TaskService>().GetTaskForTarget(tree));
        // A right-click on the same object arrives as ALTERNATE input and cancels its task; moving
        // the hover to the mud hides the hint.
        events = Events(() => Play.Run("rclick World/tree_1", "hover World/mud"));
        Assert.Equal(eInputType.ALTERNATE, events.OfType<InputHitObjectEvent>().Single().inputType);
        Assert.Contains(events, e => e is CancelTaskCmd);
        Assert.Contains(events, e => e is HideHintCmd && ((HideHintCmd)e).target == tree);

        Play.Run("click World/mud");
        // After a click on the mud, the SLEEP achievement counter is expected between 29.5 and
        // 30.5 seconds of no input.
        Func<string, bool> sleep = wait => Events(() => Play.Run(wait)).OfType<AchievementCounterEvent>().Any(e => e.ev == "SLEEP");
        Assert.False(sleep("wait 29.5"));
        Assert.True(sleep("wait 1"));
    }

    [Fact]
    public void PathsEndAtTheEntryPointAndAreBlockedByHardLinksUntilTheLinkIsRemoved()
    {
        DebugService.ignorepath = false;
        Play.Load("level_1");
        // Path data is expected within three frames of loading, announced by EventPathLoaded.
        Assert.Contains(Events(() => Play.Run("frames 3")), e => e is EventPathLoaded);
        var main = GameObject.Find("mainbuilding");
        var tree = GameObject.Find("tree_1");
        var toChest = new PathRequestEvent { from = main, to = GameObject.Find("chest_1") };
        // Publish fills result synchronously, so the path is read right after the call.
        uFrameKernel.Instance.Publish(toChest);
        // The path to the chest runs p0 to p5, and tree_1 is its blocking object.
        Assert.Equal("p0 p1 p2 p3 p4 p5", string.Join(" ", toChest.result.points.Select(p => p.name)));
        Assert.Same(tree, toChest.result.GetBlockerObject());
        DebugService.ignorepath = true;
        Assert.False(toChest.result.IsBlocked());
        DebugService.ignorepath = false;

        var toTree = new PathAdvancedRequestEvent { from = main, to = tree, slot = 1 };
        uFrameKernel.Instance.Publish(toTree);
        // With slot 1 the path ends at that slot's walk point (2.1, -2.6), not at the tree itself,
        // and the tree does not block a path to itself.
        Assert.Equal(new Vector2(2.1f, -2.6f), (Vector2)toTree.result.walkPoints.Last());
        Assert.False(toTree.result.IsBlocked());
        // A target needing one worker (slot -1) with a single entry point: the path ends at that point.
        var toMain = new PathAdvancedRequestEvent { from = tree, to = main, slot = -1 };
        uFrameKernel.Instance.Publish(toMain);
        Assert.Equal(-4.3f, toMain.result.walkPoints.Last().x, 3);
        Assert.Equal(-2.6f, toMain.result.walkPoints.Last().y, 3);
        var announced = new RequestAnnouncedPointsCmd { target = GameObject.Find("mud") };
        uFrameKernel.Instance.Publish(announced);
        // The mud announces exactly one point, p2.
        Assert.Equal("p2", announced.result.Single().name);

        // Removing the tree's link raises EventPathChanged; publishing the same request object
        // again recomputes its result, now unblocked.
        Assert.Contains(Events(() => uFrameKernel.Instance.Publish(new PathRemoveObjectLinkCmd { target = tree })), e => e is EventPathChanged);
        uFrameKernel.Instance.Publish(toChest);
        Assert.False(toChest.result.IsBlocked());
    }

    [Fact]
    public void WorkersWalkPointByPointSlowedInTheMudTakingEachPointsLayerAndWaitForEachOther()
    {
        Begin();
        Play.Run("click World/tree_1", "frames 1");
        // Exactly one worker is assigned to the tree.
        var worker = Get<WorkerManager>().GetWorkersForTaskTarget(Play.Find<ResourceMapEntity>("World/tree_1")).Single();
        var animator = worker.GetComponent<Animator>();
        var passed = new List<string>();
        var speeds = new List<float>();
        var headings = new List<float>();
        // Steps frames until the action flag turns on, at most 150. It records each path point the
        // worker passes within 0.1, once and in order, and records speed and rounded horizontal
        // orientation while the mover has a target.
        for (int i = 0; i < 150 && !animator.GetBool("action"); i++)
        {
            Player.Frame();
            var near = Scenes.PathPoints.Select((p, n) => new { p, n }).FirstOrDefault(x => Vector2.Distance(x.p, worker.transform.position) <= 0.1f);
            if (near != null && !passed.Contains("p" + near.n))
            {
                passed.Add("p" + near.n);
            }
            if (worker.mover.IsHaveTarget())
            {
                speeds.Add(worker.mover.speed);
                headings.Add(Mathf.Round(animator.GetFloat("h_orientation")));
            }
        }
        Assert.Equal("p0 p1 p2 p3", string.Join(" ", passed));
        // Only changes in speed are kept: speeds 2,2,1,1,2 reduce to 2,1,2, that is slower in the
        // mud and back to 2 after it.
        Assert.Equal(new[] { 2f, 1f, 2f }, speeds.Where((v, n) => n == 0 || v != speeds[n - 1]));
        Assert.Equal(new[] { -1f, 1f }, headings.Distinct());
        // The worker stops at its slot point (1.1, -2.6) and plays action 1 standing still.
        Assert.True(Vector2.Distance(new Vector2(1.1f, -2.6f), worker.transform.position) <= 0.1f);
        Assert.Equal(1f, animator.GetFloat("action_idx"));
        Assert.Equal(0f, animator.GetFloat("speed"));

        for (int i = 0; i < 600 && !Get<WorkerManager>().GetAllWorkers().All(w => w.InHome && w.IsFree()); i++)
        {
            Player.Frame();
        }
        var rock = Play.Find<ResourceMapEntity>("World/rock_1");
        Play.Run("click World/rock_1", "frames 1");
        var tasks = Get<TaskService>().GetTasksForTarget(rock);
        // The rock takes two workers. The first waits for the other while the second is still
        // preparing, and both run only once the second arrives and one more frame passes.
        for (int i = 0; i < 300 && tasks[0].status != Task.eTaskStatus.WAITING_OTHERS; i++)
        {
            Player.Frame();
        }
        Assert.Equal(Task.eTaskStatus.PREPARING, tasks[1].status);
        for (int i = 0; i < 300 && tasks[1].status == Task.eTaskStatus.PREPARING; i++)
        {
            Player.Frame();
        }
        Play.Run("frames 1");
        Assert.All(tasks, t => Assert.Equal(Task.eTaskStatus.RUNNING, t.status));
        foreach (var other in Get<WorkerManager>().GetWorkersForTaskTarget(rock))
        {
            // At the rock each worker takes the point's DEFAULT_PLUS_1 layer, and its z is kept 80
            // below its y, so y = -2.6 gives z = -82.6.
            Assert.Equal(MapEntity.eVirtualSortingLayer.DEFAULT_PLUS_1, other.sortingLayer);
            Assert.Equal(other.transform.position.y - 80f, other.transform.position.z, 3);
        }
    }

    [Fact]
    public void HoverShowsTheHintWithWhatIsMissingInRedFollowsTheObjectAndHides()
    {
        Begin();
        var gold = Play.Find<ResourceMapEntity>("World/gold_1");
        Play.Run("hover World/gold_1", "frames 10");
        var hint = Play.Find<RectTransform>("Kernel/UICanvas/ui-hint");
        Assert.Equal(1f, hint.GetComponent<CanvasGroup>().alpha);
        Assert.Equal("Gold nuggets", Text("Kernel/UICanvas/ui-hint/header"));
        Assert.Equal("Shiny nuggets in the grass.", Text("Kernel/UICanvas/ui-hint/description"));
        Assert.Equal("Needs", Text("Kernel/UICanvas/ui-hint/container/require/require-text"));
        var need = Play.Find<Text>("Kernel/UICanvas/ui-hint/container/require/slot_0/count");
        Assert.Equal("3", need.text);
        // Red marks a resource the player lacks; the gold needs 3 wood.
        Assert.Equal(Color.red, need.color);
        Assert.Equal("wood", Play.Find<Image>("Kernel/UICanvas/ui-hint/container/require/slot_0/icon").sprite.name);
        Assert.False(Play.Find<Transform>("Kernel/UICanvas/ui-hint/container/require/slot_1").gameObject.activeSelf);
        Assert.Equal("2", Text("Kernel/UICanvas/ui-hint/container/produce/slot_0/count"));
        Assert.False(Play.Find<Transform>("Kernel/UICanvas/ui-hint/container/willproduce").gameObject.activeSelf);
        // The expected hint height is the screen top less HintService.top_offset_c, converted to
        // world units, then 1.6 lower.
        var top = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height - HintService.top_offset_c)).y;
        Assert.Equal(top - 1.6f, hint.position.y, 3);
        Assert.True(gold.GetComponent<SpriteRenderer>().material.GetFloat("_Flash") > 0.05f);

        // An empty require list with a worker type puts that worker's icon in the first require
        // slot and leaves the second hidden.
        uFrameKernel.Instance.Publish(new ShowHintCmd { target = gold, overrideRequire = new Resource[0], workerType = WorkerEntity.eWorkerType.BIGBROTHER });
        Assert.Equal("bigbrother", Play.Find<Image>("Kernel/UICanvas/ui-hint/container/require/slot_0/icon").sprite.name);
        Assert.Equal(Color.red, need.color);
        Assert.False(Play.Find<Transform>("Kernel/UICanvas/ui-hint/container/require/slot_1").gameObject.activeSelf);

        // Asked to show no header, the hint hides it; a missing resource leaves its slot out and the next one is shown.
        uFrameKernel.Instance.Publish(new ShowHintCmd { target = gold, showHeader = false, overrideProduce = new Resource[] { null, new Resource(Resource.eType.FOOD, 4) } });
        Assert.False(Player.Find("Kernel/UICanvas/ui-hint/header").activeSelf);
        Assert.False(Player.Find("Kernel/UICanvas/ui-hint/container/produce/slot_0").activeSelf);
        Assert.Equal("4", Text("Kernel/UICanvas/ui-hint/container/produce/slot_1/count"));
        Assert.Equal("food", Play.Find<Image>("Kernel/UICanvas/ui-hint/container/produce/slot_1/icon").sprite.name);

        // Moving the gold 0.3 right puts the hint at x 0.3 one frame later, so the hint tracks the
        // object.
        gold.transform.position += Vector3.right * 0.3f;
        Play.Run("frames 1");
        Assert.Equal(0.3f, hint.position.x, 3);
        // Moving the hover away fades the hint to alpha 0 within 20 frames and stops the gold's
        // flash.
        Play.Run("hover World/mud", "frames 20");
        Assert.Equal(0f, hint.GetComponent<CanvasGroup>().alpha);
        Assert.True(gold.GetComponent<SpriteRenderer>().material.GetFloat("_Flash") < 0.05f);
    }

    [Fact]
    public void ABlockedPathShowsFootprintsAndAnArrowForAWhileAndADisabledObjectPointsAtItsTarget()
    {
        Begin();
        var tree = Play.Find<ResourceMapEntity>("World/tree_1");
        Play.Run("hover World/chest_1", "click World/chest_1");
        // The chest's path is blocked by tree_1, so the hint reports the blocked way.
        Assert.Equal("The way is blocked", Text("Kernel/UICanvas/ui-hint/header"));
        var steps = Active("footstep");
        Assert.True(steps.Length > 10);
        // Footsteps lie between x -4.9 and the tree, that is up to the blocker, and the single
        // arrow sits at the tree's hint position.
        Assert.All(steps, s => Assert.InRange(s.transform.position.x, -4.9f, tree.transform.position.x));
        Assert.Equal(tree.GetHintPosition(), Active("arrow").Single().transform.position);
        // The arrow is gone after 2 seconds and the footsteps after 6 in all.
        Play.Run("wait 2");
        Assert.Empty(Active("arrow"));
        Play.Run("wait 4");
        Assert.Empty(Active("footstep"));

        Play.Run("hover World/barrel_1", "click World/barrel_1");
        // The disabled barrel names its target in a red header and shows one arrow again.
        Assert.Equal("Clear the tree first", Text("Kernel/UICanvas/ui-hint/header"));
        Assert.Equal(new Color(188f / 255, 11f / 255, 11f / 255), Play.Find<Text>("Kernel/UICanvas/ui-hint/header").color);
        Assert.Single(Active("arrow"));

        var helper = Get<HelperService>();
        Play.Run("wait 2");
        // An arrow shown by key through HelperService stays past the timed arrow's 2 seconds until
        // HideArrow is called with the same key. One second after that, both the pool and
        // arrowDictionary are empty.
        helper.ShowArrow("tree", tree);
        Play.Run("wait 3");
        Assert.Single(Active("arrow"));
        helper.HideArrow("tree");
        Play.Run("wait 1");
        Assert.Empty(Active("arrow"));
        Assert.Empty(helper.arrowDictionary);
    }
}
