/*
 * Checks resource bookkeeping and the feedback around tasks: stock counts and caps, the resource
 * bar texts, whether a task is accepted or refused, cancellation, and the markers, bars and
 * floating texts shown over targets. Commands are published straight onto the uFrame kernel
 * through Publish, and counts are read from the ResourceManager in the container. RunUntil stops
 * quietly when its frame budget runs out, so an assertion after each call shows whether the
 * condition was actually reached.
 */
using System.Linq;
using Game;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static InputTests;

public class EconomyTests
{
    /// <summary>
    /// Resolved on every access, so it follows the scene that is loaded at the time.
    /// </summary>
    static ResourceManager Resources
    {
        get { return Get<ResourceManager>(); }
    }

    static void Publish(object e)
    {
        uFrameKernel.Instance.Publish(e);
    }

    /// <summary>
    /// The budget is seconds × 30 frames, so the default of 20 gives 600 frames. The condition is
    /// checked before each frame, so if it already holds, no frame runs.
    /// </summary>
    static void RunUntil(System.Func<bool> done, float seconds = 20)
    {
        for (int i = 0; i < seconds * 30 && !done(); i++)
        {
            Player.Frame();
        }
    }

    [Fact]
    public void TheLevelStartsWithItsResourcesCapsThemShowsThemOnTheBarAndClearsThem()
    {
        Play.Load("level_1");
        // frames 3 lets the bar fill after the load. The level starts with 4 food and 2 wood.
        Play.Run("frames 3");
        Assert.Equal(4, Resources.GetCount(Resource.eType.FOOD));
        Assert.Equal("2", Text("Kernel/UICanvas/resources/wood/Text"));
        // Pushing 30 food onto 4 stops at the cap of 20. Reaching it publishes exactly one
        // EventMaxResourcesReached for FOOD.
        var events = Events(() => Publish(new PushResourcesCmd { resources = new[] { new Resource(Resource.eType.FOOD, 30) } }));
        Assert.Equal(Resource.eType.FOOD, events.OfType<EventMaxResourcesReached>().Single().type);
        Assert.Equal("20", Text("Kernel/UICanvas/resources/food/Text"));
        // Raising the cap by 10 makes it 30, and another push of 30 lands exactly on it. Popping
        // then gives 30 − 7 = 23 food and 2 − 2 = 0 wood.
        Publish(new AddMaxResourcesCmd { maxResources = 10 });
        Publish(new PushResourcesCmd { resources = new[] { new Resource(Resource.eType.FOOD, 30) } });
        Assert.Equal(30, Resources.GetCount(Resource.eType.FOOD));
        Publish(new PopResourcesCmd { resources = new[] { new Resource(Resource.eType.FOOD, 7), new Resource(Resource.eType.WOOD, 2) } });
        Assert.Equal("23", Text("Kernel/UICanvas/resources/food/Text"));
        Assert.Equal("0", Text("Kernel/UICanvas/resources/wood/Text"));
        // Special resources are counted by id, apart from the typed counts, and a delivery
        // publishes SpecialResourceDelivered with that id.
        events = Events(() => Publish(new PushResourcesCmd { resources = new[] { new Resource(Resource.eType.SPECIAL, 1, "sword") }, isPlayerAchievement = true }));
        Assert.Equal("sword", events.OfType<SpecialResourceDelivered>().Single().id);
        Assert.Equal(1, Resources.GetSpecialCount("sword"));

        // Clearing empties the stock and tells the bar.
        Resources.Clear();
        Assert.Equal("0", Text("Kernel/UICanvas/resources/food/Text"));
        Assert.Equal(0, Resources.GetCount(Resource.eType.FOOD));
        Assert.Equal(0, Resources.GetSpecialCount("sword"));
    }

    [Fact]
    public void AClickOnAResourceSendsAWorkerWhoBringsItsProduceHomeInTripsOfABagful()
    {
        Begin();
        var events = Events(() =>
        {
            Play.Run("click World/tree_1");
            // Wood goes from 2 to 5, so the tree yields 3. Afterwards the tree is hidden and path
            // points p3 and p4 hold no object links.
            RunUntil(() => Resources.GetCount(Resource.eType.WOOD) == 5);
        });
        Assert.Equal("5", Text("Kernel/UICanvas/resources/wood/Text"));
        Assert.Equal("tree_1", events.OfType<GoalEventCmd>().Single(e => e.ev == "TASK_FINISHED").data.Single());
        Assert.False(GameObject.Find("World").transform.Find("tree_1").gameObject.activeSelf);
        Assert.Empty(Point(3).objectLinks.Concat(Point(4).objectLinks));

        var bush = Play.Find<ResourceMapEntity>("World/bush_1");
        Play.Run("click World/bush_1");
        // A trip brings at most 5: food goes from 4 to 9, and 3 stay on the bush, which remains
        // shown. The second trip adds those 3 to make 12 and empties the bush, which is then
        // hidden.
        RunUntil(() => Resources.GetCount(Resource.eType.FOOD) > 4);
        Assert.Equal(9, Resources.GetCount(Resource.eType.FOOD));
        Assert.Equal(3, bush.GetProduce().Single().Count);
        Assert.True(bush.gameObject.activeSelf);
        // The test waits for every worker to be free before clicking the bush again.
        RunUntil(() => Get<WorkerManager>().GetAllWorkers().All(w => w.IsFree()));
        Play.Run("click World/bush_1");
        RunUntil(() => Resources.GetCount(Resource.eType.FOOD) > 9);
        Assert.Equal(12, Resources.GetCount(Resource.eType.FOOD));
        Assert.False(bush.gameObject.activeSelf);
    }

    /// <summary>
    /// Looks up a path point by its number under World/PathData.
    /// </summary>
    static PathPoint Point(int i)
    {
        return Play.Find<PathPoint>("World/PathData/p" + i);
    }

    [Fact]
    public void ATaskIsRefusedWithTheReasonWhenResourcesPathOrWorkersAreMissing()
    {
        Begin();
        var tasks = Get<TaskService>();
        // gold_1 asks for something the player lacks. The hint lists a requirement of 1, the
        // output contains impossible_task, and wood stays at 2.
        var output = Play.Run("hover World/gold_1", "click World/gold_1");
        Assert.Equal("Not enough resources", Text("Kernel/UICanvas/ui-hint/header"));
        Assert.Equal("1", Text("Kernel/UICanvas/ui-hint/container/require/slot_0/count"));
        Assert.Contains("impossible_task", output);
        Assert.Equal(2, Resources.GetCount(Resource.eType.WOOD));
        Play.Run("hover World/chest_1", "click World/chest_1");
        Assert.Equal("The way is blocked", Text("Kernel/UICanvas/ui-hint/header"));
        // Removing worker_2 leaves too few workers for rock_1. After all three refusals no task
        // exists and food is still 4, so nothing was charged.
        Publish(new UnRegisterWorkerCmd { worker = Play.Find<WorkerEntity>("World/worker_2") });
        Play.Run("hover World/rock_1", "click World/rock_1");
        Assert.Equal("More workers needed", Text("Kernel/UICanvas/ui-hint/header"));
        Assert.Empty(tasks.taskList);
        Assert.Equal(4, Resources.GetCount(Resource.eType.FOOD));
    }

    [Fact]
    public void ARightClickCancelsATaskNotRunningYetReturningWhatItTookOnce()
    {
        Begin();
        // rock_1 creates two tasks and takes 2 food, leaving 2. A right click before either task
        // runs gives the 2 back exactly once, bringing food to 4.
        Play.Run("click World/rock_1", "frames 5");
        Assert.Equal(2, Get<TaskService>().taskList.Count);
        Assert.Equal(2, Resources.GetCount(Resource.eType.FOOD));
        Play.Run("rclick World/rock_1", "frames 1");
        Assert.Equal(4, Resources.GetCount(Resource.eType.FOOD));
        Assert.Empty(Get<TaskService>().taskList);
        // RunUntil alone would not fail on timeout, so Assert.All confirms that every worker got
        // home.
        RunUntil(() => Get<WorkerManager>().GetAllWorkers().All(w => w.InHome && w.IsFree() && w.GetCurrentTask() == null));
        Assert.All(Get<WorkerManager>().GetAllWorkers(), w => Assert.True(w.InHome));

        var tree = Play.Find<ResourceMapEntity>("World/tree_1");
        Play.Run("click World/tree_1");
        RunUntil(() => tree.isTaskStarted);
        // Once the tree's task has started, a right click no longer cancels it.
        Play.Run("rclick World/tree_1", "frames 1");
        Assert.Equal(Task.eTaskStatus.RUNNING, Get<TaskService>().GetTaskForTarget(tree).status);
    }

    [Fact]
    public void ATaskShowsItsMarkerBarAndFloatingProduceFromThePools()
    {
        Begin();
        var tree = Play.Find<ResourceMapEntity>("World/tree_1");
        Play.Run("click World/tree_1");
        // The marker appears at the click, before the task starts, and is gone a second after the
        // start.
        Assert.Equal(tree.GetTaskMarkerPosition(), Active("task-marker").Single().transform.position);
        RunUntil(() => tree.isTaskStarted);
        Play.Run("wait 1");
        Assert.Empty(Active("task-marker"));
        var bar = Active("simplebar").Single();
        Assert.Equal(tree.GetProgressBarPosition(), bar.transform.position);
        // The fill is checked against a range because frame timing moves it around the halfway
        // point.
        Assert.InRange(bar.transform.Find("fill").GetComponent<Image>().fillAmount, 0.4f, 0.6f);
        RunUntil(() => Active("float-resource").Length > 0);
        Assert.Empty(Active("simplebar"));
        // The floating text shows the tree's 3 wood with the wood sprite. It and the development
        // effect are gone after 3 seconds.
        Assert.Equal("3", Active("float-resource").Single().GetComponentInChildren<Text>().text);
        Assert.Equal("wood", Active("float-resource").Single().transform.Find("Image").GetComponent<Image>().sprite.name);
        Assert.Single(Active("fx-resource-development"));
        Play.Run("wait 3");
        Assert.Empty(Active("float-resource").Concat(Active("fx-resource-development")));

        Publish(new ShowFloatText { text = "Hey", position = Vector3.one });
        Assert.Equal("Hey", Active("float-text").Single().GetComponentInChildren<Text>().text);
        var bush = Play.Find<ResourceMapEntity>("World/bush_1");
        Publish(new CreateNewResourceCounter { target = bush });
        var counter = Active("resource-counter").Single();
        // The counter shows the bush's full produce: 5 for the first trip plus 3 for the second
        // makes 8.
        Assert.Equal("8", counter.GetComponentInChildren<Text>().text);
        Publish(new HideResourceCounter { target = counter.GetComponent<ResourceCounterEntity>() });
        Assert.Empty(Active("resource-counter"));
        // Console output is captured around a publish with an unknown effect name, so the logged
        // KeyNotFoundException can be checked.
        var log = new System.IO.StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        Publish(new PlayFXCmd { fxName = "fx-nosuch" });
        System.Console.SetOut(console);
        Assert.Contains("KeyNotFoundException", log.ToString());
    }

    [Fact]
    public void RoundBarsAndResourcesUnderHeadsAnswerTheirCommands()
    {
        // Loaded without Begin, since these commands need no tutorial or workers.
        Play.Load("level_1");
        Play.Run("frames 3");
        var tree = Play.Find<ResourceMapEntity>("World/tree_1");
        Publish(new ShowRoundbarCmd { target = tree });
        Publish(new ProgressRoundbarCmd { target = tree, progress = 0.25f });
        var bar = Active("roundbar").Single();
        Assert.Equal(tree.GetProgressBarPosition(), bar.transform.position);
        Assert.Equal(0.25f, bar.transform.Find("fill").GetComponent<Image>().fillAmount);
        Publish(new HideRoundbarCmd { target = tree });
        Assert.Empty(Active("roundbar"));

        var worker = GameObject.Find("worker_1");
        Publish(new ShowResourceUnderHeadCmd { target = worker, resource = new Resource(Resource.eType.GOLD, 2) });
        var head = Active("resource-under-head").Single();
        Assert.Equal("2", head.GetComponentInChildren<TextMesh>().text);
        worker.transform.position += Vector3.right;
        Play.Run("frames 1");
        // The label follows the worker on the next frame, 0.1 above it.
        Assert.Equal(worker.transform.position + Vector3.up * 0.1f, head.transform.position);
        Publish(new HideResourceUnderHeadCmd { target = worker });
        Assert.Empty(Active("resource-under-head"));
    }
}
