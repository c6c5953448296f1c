/*
 * Plays level obstacles through their whole cycle with clicks and frames. It covers barricade
 * repair stages, a portal pair and ladders, a timer stone reached by ferry, a step object, and a
 * fire that waits for a well. It also covers a melting snowdrift, a rainbow reached by teleport,
 * and the pine and roof visuals. Begin, Get, Active, Events and Text come from InputTests through
 * the static import. Sent clicks a target and returns the one worker given to it, and Track
 * follows that worker frame by frame, so its path and ladder animations are compared as strings.
 */
using System;
using System.Linq;
using Game;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using Xunit;
using static InputTests;

public class ObstacleTests
{
    static bool AllFree()
    {
        // True when every worker is free; tests wait on it before sending the next worker.
        return Get<WorkerManager>().GetAllWorkers().All(w => w.IsFree());
    }

    static PathPoint Point(int i)
    {
        return Play.Find<PathPoint>("World/PathData/o" + i);
    }

    static string State(Component c)
    {
        var states = c.transform.Find("states");
        // Joins the names of the active children under states with commas; a single active child
        // gives just its name, such as patched.
        return string.Join(",", Enumerable.Range(0, states.childCount).Select(states.GetChild).Where(t => t.gameObject.activeSelf).Select(t => t.name));
    }

    [Fact]
    public void ABarricadeIsRepairedStageByStageAndAtItsLastStateLeavesThePathAndTheRoofFades()
    {
        Begin();
        var barricade = Play.Find<ResourceRepairable>("World/barricade_1");
        // Trace is on only around the first repair, so the log holds the goal event and the state
        // machine line that follows it.
        var log = Play.Run("trace on", "click World/barricade_1", "wait 9", "trace off");
        Assert.Equal(1, barricade.level);
        // The LEVEL_UP event is followed directly by the FSM's ON_KEY_ADDED line.
        Assert.Contains("event GoalEventCmd { ev=LEVEL_UP, data=[barricade_1] }\nFSM barricade_1: ON_KEY_ADDED", log);
        Assert.Equal("patched", State(barricade));
        Assert.Equal(2f, barricade.GetInteractCount());
        Assert.Same(barricade.gameObject, Point(2).GetObject());
        Play.Until(AllFree);
        // A second repair, once all workers are free, brings the last state: point 2 is cleared,
        // no work is left and the roof goes away.
        log = Play.Run("click World/barricade_1", "wait 10");
        Assert.Equal("open", State(barricade));
        Assert.Null(Point(2).GetObject());
        Assert.False(barricade.IsWorkAvailable());
        Assert.Contains("FSM barricade_1: ON_RESOURCE_TASK_FINISHED", log);
        Assert.False(Play.Find<Transform>("World/roof").gameObject.activeSelf);
    }

    [Fact]
    public void ARepairedPortalPairsWithItsTwinAndCarriesWorkersAcrossAndALadderTakesThemDownAndUp()
    {
        Begin();
        // Repairing portal_a also raises portal_b to level 1.
        var log = Play.Run("click World/portal_a", "wait 9");
        Assert.Equal(1, Play.Find<Portal>("World/portal_b").level);
        Assert.Contains("audio play portal_open", log);
        Play.Until(AllFree);
        var worker = Sent("World/rune_1");
        // Each jump marks a frame where the worker moved more than a unit, noted with where it
        // landed.
        Assert.Equal("Idle/Idle jump(4,-4.8) jump(1.6,-6)", Track(worker, () => worker.InHome && AllFree()));
        Assert.Equal("raised", State(Play.Find<RunePillar>("World/pillar_1")));
        Assert.Null(Point(14).GetObject());
        worker = Sent("World/sword");
        // The ladder states show on the first layer here, with landings at y -9 going down and
        // -7.4 coming back up.
        Assert.Equal("Idle/Idle LadderDownFlip/Idle jump(0,-9) Idle/Idle LadderUpFlip/Idle jump(0,-7.4) Idle/Idle", Track(worker, () => worker.InHome && AllFree()));
    }

    [Fact]
    public void APortalPairsWithItsTwinThoughALaterLinkOfItsPointHasAnotherSingleObject()
    {
        Begin();
        // An extra link from point 10 to point 20 is added before the repair, and the worker must
        // still take the same portal path.
        Point(10).CreateLink(Point(20));
        Play.Run("click World/portal_a", "wait 9");
        Play.Until(AllFree);
        var worker = Sent("World/rune_1");
        Assert.Equal("Idle/Idle jump(4,-4.8) jump(1.6,-6)", Track(worker, () => worker.InHome && AllFree()));
    }

    static WorkerEntity Sent(string path)
    {
        Play.Run("click " + path, "frames 1");
        // Single asserts that exactly one worker was given the target.
        return Get<WorkerManager>().GetWorkersForTaskTarget(Play.Find<ResourceMapEntity>(path)).Single();
    }

    // Runs until `done`, noting the ladder states of the worker's animator layers as they change, and where it jumps
    // (more than 1 unit in a frame).
    static string Track(WorkerEntity worker, Func<bool> done)
    {
        // seen collects the notes, and was holds the last layer states, so only changes are noted.
        string seen = "", was = "";
        var last = worker.transform.position;
        var animator = worker.GetComponent<Animator>();
        // At most 1200 frames; at the 30 frames per second that Play.Until counts, this is 40
        // seconds.
        for (int i = 0; i < 1200 && !done(); i++)
        {
            Player.Frame();
            var now = worker.transform.position;
            if (Vector2.Distance(now, last) > 1f)
            {
                // The 0.# format keeps at most one decimal, so a landing at (4.03, -4.8) reads
                // jump(4,-4.8).
                seen += string.Format(" jump({0:0.#},{1:0.#})", now.x, now.y);
            }
            last = now;
            // Each layer shows the first name in Scenes.LadderStates that its current state
            // matches, or nothing; two layers both in Idle give Idle/Idle.
            var states = string.Join("/", Enumerable.Range(0, animator.layerCount).Select(n => Scenes.LadderStates.FirstOrDefault(animator.GetCurrentAnimatorStateInfo(n).IsName)));
            if (states != was)
            {
                seen += " " + states;
                was = states;
            }
        }
        // A run that reached the frame limit fails here.
        Assert.True(done(), "timed out");
        return seen.Trim();
    }

    [Fact]
    public void ALadderClimbsOnTheSkinLayerWithTheBagAndGivesTheShadowBackAndTheSwordArmsTheSmallBrother()
    {
        Begin();
        // The small brother joins when his sword comes; here he has not yet got its skin, the workers have their second one.
        uFrameKernel.Instance.Publish(new SpecialResourceDelivered { id = "sword" });
        var workers = Get<WorkerManager>().GetAllWorkers();
        var brothers = workers.Where(w => w.workerType == WorkerEntity.eWorkerType.SMALLBROTHER).ToList();
        Assert.NotEmpty(brothers);
        // In the track below, the bag ladder states show on the second layer, where the first
        // ladder test showed them on the first.
        brothers.ForEach(w => w.GetComponent<Animator>().SetLayerWeight(1, 0));
        workers.Except(brothers).ToList().ForEach(w => w.SetSkinIndex(1));
        var worker = Sent("World/sword");
        worker.SetCarrying(new[] { new Resource(Resource.eType.WOOD, 1) });
        // The first track stops once the task runs at the bottom, and the shadow is back on there.
        Assert.Equal("Idle/Idle Idle/LadderBagDownFlip jump(0,-9) Idle/Idle", Track(worker, () => worker.GetCurrentTask().status == Task.eTaskStatus.RUNNING));
        Assert.True(worker.miscShadow.enabled);
        Assert.Equal("Idle/Idle Idle/LadderBagUpFlip jump(0,-7.4) Idle/Idle", Track(worker, () => worker.InHome && AllFree()));
        Assert.Equal("taken", State(Play.Find<SwordResource>("World/sword")));
        // Taking the sword moves each brother to skin index 1.
        Assert.All(brothers, w => Assert.Equal(1, w.GetSkinIndex()));
    }

    [Fact]
    public void ATimerStoneFallsBackAfterItsRestoreTimeUnlessTheNextTaskComesFirst()
    {
        Begin();
        var timer = Play.Find<TimerEntity>("World/timer_1");
        var ferry = Play.Find<TransportEntity>("World/ferry");
        var worker = Sent("World/timer_1");
        // The worker rides the ferry and is its child while on board.
        Play.Until(() => worker.transform.parent == ferry.transform);
        var x = ferry.transform.position.x;
        Play.Run("frames 15");
        // In 15 frames the ferry moves 1 unit.
        Assert.Equal(x + 1f, ferry.transform.position.x, 2);
        Play.Until(() => timer.level == 1);
        Assert.Equal("half", State(timer));
        Assert.True(timer.GetComponent<Animator>().GetBool("throw"));
        // One timer bar shows while the stone is half raised.
        Assert.Single(Active("simplebar"));
        // After 3.5 s the stone still holds; one more second and it falls back to stone, and its
        // bar is gone.
        Play.Run("wait 3.5");
        Assert.Equal(1, timer.level);
        Play.Run("wait 1");
        Assert.Equal("stone", State(timer));
        Assert.Empty(Active("simplebar"));

        Play.Until(() => AllFree() && worker.InHome);
        Sent("World/timer_1");
        Play.Until(() => timer.level == 1);
        // This time the timer is clicked again while still raised, and that task finishes it: it
        // is gone and point 18 is freed.
        Play.Run("frames 2", "click World/timer_1", "wait 8");
        Assert.Equal("gone", State(timer));
        Assert.Null(Point(18).GetObject());
        Assert.Empty(Active("simplebar"));
    }

    [Fact]
    public void AStepObjectTakesOneStepAndTheFireIsRefusedUntilTheWellIsRepaired()
    {
        Begin();
        // The barricade's state is set to 2 directly instead of being repaired by workers.
        Play.Find<ResourceRepairable>("World/barricade_1").SendMessageSetState(2);
        var logs = Play.Find<ResourceStepEntity>("World/logs_1");
        Sent("World/logs_1");
        // Waits for the wood count to reach 4 after the logs are taken.
        Play.Until(() => Get<ResourceManager>().GetCount(Resource.eType.WOOD) == 4);
        Assert.Equal(1, logs.level);
        Assert.False(logs.gameObject.activeSelf);
        Assert.Null(Point(3).GetObject());

        var fire = Play.Find<FireEntity>("World/fire_1");
        Play.Run("hover World/fire_1", "click World/fire_1");
        // The fire is hovered and clicked before the well works: its hint asks for the well, and
        // no task is made.
        Assert.Equal("Repair the well first", Text("Kernel/UICanvas/ui-hint/header"));
        Assert.Null(Get<TaskService>().GetTaskForTarget(fire));
        Sent("World/well_1");
        Play.Until(() => Play.Find<ResourceRepairable>("World/well_1").level == 1 && AllFree());
        Sent("World/fire_1");
        Play.Until(() => fire.level == 1);
        Assert.Equal("out", State(fire));
    }

    [Fact]
    public void ASnowdriftMeltsAfterItsDelayAndARainbowReachedByTeleportFadesInAndFreesItsCrystal()
    {
        Begin();
        var snow = Play.Find<ResourceDelayed>("World/snowdrift_1");
        var worker = Sent("World/snowdrift_1");
        // While the drift melts, only the melting text is shown; it stays at level 0, and the
        // worker is not on a transport.
        var events = Events(() => Play.Until(() => !snow.isEnabled));
        Assert.Equal(new[] { "It is melting..." }, events.OfType<ShowFloatText>().Select(e => e.text));
        Assert.Equal(0, snow.level);
        Assert.Null(worker.transform.parent.GetComponent<TransportEntity>());
        // 1.6 more seconds finish it: level 1 and a TASK_FINISHED goal event.
        events = Events(() => Play.Run("wait 1.6"));
        Assert.Equal(1, snow.level);
        Assert.Contains(events, e => e is GoalEventCmd && ((GoalEventCmd)e).ev == "TASK_FINISHED");

        var rainbow = Play.Find<RainbowPath>("World/rainbow_1");
        var bridge = Play.Find<SpriteRenderer>("World/rainbow_1/bridge");
        var crystal = Play.Find<ResourceMapEntity>("World/rainbow_far/crystal_1");
        Assert.Equal(0f, bridge.color.a);
        // Hovering fades the bridge to 0.6 alpha within two seconds; hovering elsewhere takes it
        // back to 0 within one.
        Play.Run("hover World/rainbow_1", "wait 2");
        Assert.Equal(0.6f, bridge.color.a, 2);
        Play.Run("hover World/mud", "wait 1");
        Assert.Equal(0f, bridge.color.a);
        Play.Until(AllFree);
        worker = Sent("World/rainbow_1");
        // Reaching the rainbow is a single jump, landing at (-4.4, -4.6).
        Assert.Equal("Idle/Idle jump(-4.4,-4.6)", Track(worker, () => rainbow.level == 1));
        Assert.False(crystal.isEnabled);
        // The crystal stays disabled until the fade-in has run for 1.1 s; then bridge and crystal
        // are fully opaque.
        Play.Run("wait 1.1");
        Assert.Equal(1f, bridge.color.a);
        Assert.Equal(1f, crystal.GetComponent<SpriteRenderer>().color.a);
        Assert.True(crystal.isEnabled);
    }

    [Fact]
    public void APineIsTintedScaledAndSwaysAndARoofSortsOnTopUntilItFadesOut()
    {
        Play.Load("level_1");
        Play.Run("frames 2");
        var pine = Play.Find<Game.Components.Tree>("World/pine");
        var color = pine.GetComponent<SpriteRenderer>().color;
        // Each tint channel is between 0.8 and 1, and the y scale equals the size of x, which may
        // be negative for a flipped pine.
        Assert.All(new[] { color.r, color.g, color.b }, c => Assert.InRange(c, 0.8f, 1f));
        Assert.InRange(Mathf.Abs(pine.transform.localScale.x), 1.4f, 1.6f);
        Assert.Equal(Mathf.Abs(pine.transform.localScale.x), pine.transform.localScale.y);
        var material = pine.GetComponent<SpriteRenderer>().material;
        // _Skew follows the sine of real time times 0.25, read in the same frame.
        Assert.Equal(Mathf.Sin(Time.realtimeSinceStartup) * 0.25f, material.GetFloat("_Skew"), 3);
        var roof = Play.Find<RoofEntity>("World/roof");
        // A z of -1000 puts the roof in front of the rest of the scene.
        Assert.Equal(-1000f, roof.transform.position.z);
        roof.gameObject.SendMessage("Remove");
        Play.Run("wait 0.5");
        // Half way, at 0.5 s, the alpha is near 0.5, and by 1.1 s the roof is off.
        Assert.InRange(roof.GetComponent<SpriteRenderer>().color.a, 0.4f, 0.6f);
        Play.Run("wait 0.6");
        Assert.False(roof.gameObject.activeSelf);
    }
}
