/*
 * Drives the game world's buildings through console-style input and published commands, then
 * checks their level, their child objects and the events they raise. Each test starts with Begin;
 * Play.Run feeds lines such as click, wait and frames, and Play.Until steps the game until its
 * condition holds. Events wraps an action and yields what was published while it ran, so
 * assertions can pick out commands such as RegisterWorkerCmd or PushTaskCmd. Begin, Events, Get
 * and Player come in through the static import of InputTests.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Game.Services;
using Game;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using Xunit;
using static InputTests;

public class BuildingTests
{
    /// <summary>
    /// activeSelf reads only the object's own flag, so a child counts as active even while a parent
    /// is inactive.
    /// </summary>
    static bool Active(string path)
    {
        return Player.Find(path).activeSelf;
    }

    static int Food
    {
        get { return Get<ResourceManager>().GetCount(Resource.eType.FOOD); }
    }

    /// <summary>
    /// Adds resources by publishing a PushResourcesCmd through the kernel, so counts change without
    /// any click or worker trip.
    /// </summary>
    static void Push(Resource.eType type, int count, string id = "")
    {
        uFrameKernel.Instance.Publish(new PushResourcesCmd { resources = new[] { new Resource(type, count, id) }, isPlayerAchievement = true });
    }

    [Fact]
    public void AClickWithTheResourcesBuildsTheBuildingThenUpgradesItUpToItsMaxLevel()
    {
        Begin();
        var tower = Play.Find<BaseBuilding>("World/tower");
        // The disabled marker shows until maxresources makes the tower affordable; the console
        // output then reports the FSM state BUILDING_AVAILABLE.
        Assert.True(Active("World/tower/upgrade-marker-disabled"));
        Assert.Contains("FSM tower: BUILDING_AVAILABLE", Play.Run("console maxresources"));
        Assert.True(Active("World/tower/upgrade-marker-enabled"));
        var output = "";
        var events = Events(() => output = Play.Run("click World/tower", "wait 9"));
        Assert.Equal(1, tower.level);
        Assert.True(Active("World/tower/state_1") && !Active("World/tower/state_0"));
        // build_complete has to appear before the FSM reaches LEVEL_UP in the same output.
        Assert.Matches("build_complete(.|\n)*FSM tower: LEVEL_UP", output);
        Assert.Contains(events, e => e is GoalEventCmd && ((GoalEventCmd)e).ev == "TASK_FINISHED_0");
        Assert.Equal("Watchtower (level 1)", tower.GetHeader());
        Assert.Contains("build_up", Play.Run("click World/tower", "wait 9"));
        Assert.Equal(2, tower.level);
        // Once the tower is at level 2, neither marker shows.
        Assert.False(Active("World/tower/upgrade-marker-enabled") || Active("World/tower/upgrade-marker-disabled"));
        // A further click must publish no PushTaskCmd, so no new work is queued.
        Assert.Empty(Events(() => Play.Run("click World/tower", "frames 3")).OfType<PushTaskCmd>());
    }

    [Fact]
    public void ABuiltHouseMakesItsWorkerWhoLivesThereAndLeavesItForWork()
    {
        Begin();
        Play.Run("console maxresources");
        var house = Play.Find<LivingBuilding>("World/house");
        // Single throws unless building the house registers exactly one worker.
        var worker = Events(() => Play.Run("click World/house", "wait 9")).OfType<RegisterWorkerCmd>().Single().worker;
        Assert.Same(house, worker.home);
        // The new worker takes slot 0, and slot 1 stays hidden.
        Assert.True(worker.InHome && Active("World/house/slot_0/enabled") && !Active("World/house/slot_1"));
        var first = Play.Find<WorkerEntity>("World/worker_1");
        Play.Until(() => first.InHome);
        // Work on the tree has to draw the house's worker out, which switches slot 0 from enabled
        // to disabled.
        Play.Run("click World/appletree");
        Play.Until(() => !worker.InHome, 3);
        Assert.True(Active("World/house/slot_0/disabled") && !Active("World/house/slot_0/enabled"));
    }

    [Fact]
    public void TheMainBuildingRegistersItsHeroesWhenTheirThingsArriveAndKeepsABonusWorkerForTheSpellsTime()
    {
        Begin();
        var events = Events(() =>
        {
            // Each special item registers one hero, in the order pushed: sword, hammer and amulet
            // give smallbrother, bigbrother and heimdall.
            Push(Resource.eType.SPECIAL, 1, "sword");
            Push(Resource.eType.SPECIAL, 1, "hammer");
            Push(Resource.eType.SPECIAL, 1, "amulet");
        });
        Assert.Equal("smallbrother bigbrother heimdall", string.Join(" ", events.OfType<RegisterWorkerCmd>().Select(r => r.worker.name)));
        Assert.True(Play.Find<Animator>("World/bigbrother").GetBool("active"));
        events = Events(() =>
        {
            // The wait of 3 outlasts the spell's 2, so the bonus worker is registered and then
            // unregistered within the same capture.
            Get<SpellService>().StartSpell(eSpellType.BONUS_WORKER, 2f);
            Play.Run("wait 3");
        });
        var bonus = events.OfType<RegisterWorkerCmd>().Single().worker;
        Assert.Equal("mainbuilding", bonus.home.name);
        Assert.Same(bonus, events.OfType<UnRegisterWorkerCmd>().Single().worker);
        Assert.False(bonus.gameObject.activeSelf);
    }

    [Fact]
    public void AStorehouseRaisesTheResourceCapWhenBuiltAndOnEachLevel()
    {
        Begin();
        Play.Run("console maxresources", "click World/storage", "wait 9");
        Push(Resource.eType.FOOD, 50);
        // Pushing 50 food leaves the count at the cap: 30 after building the storehouse, then 40
        // after one upgrade.
        Assert.Equal(30, Food);
        Play.Run("click World/storage", "wait 9");
        Push(Resource.eType.FOOD, 50);
        Assert.Equal(40, Food);
    }

    [Fact]
    public void AWorkingMillMakesAPileEachDayAndSleepsWhileItIsFullUntilAWorkerTakesFromIt()
    {
        Begin();
        var mill = Play.Find<ProducingBuilding>("World/mill");
        // Levelling up sets the mill working.
        mill.LevelUp();
        Play.Until(() => Player.Find("World/root/foodpile(Clone)") != null);
        var pile = Play.Find<ResourceMapEntity>("World/root/foodpile(Clone)");
        Assert.Same(mill, pile.ProducedBy);
        // Each production adds 3 to the pile, so the wait for 6 covers a second production, after
        // which the mill must sleep exactly once.
        Assert.Equal(3, pile.produce[0].Count);
        var events = Events(() => Play.Until(() => pile.produce[0].Count == 6));
        Assert.Same(mill, events.OfType<SleepBuildingEvent>().Single().target);
        // The sleep sign is the service's second child.
        var sign = Play.Find<Transform>("Kernel/BuildingSleepService").GetChild(1).gameObject;
        Assert.True(sign.activeSelf);
        var food = Food;
        events = Events(() =>
        {
            Play.Run("click World/root/foodpile(Clone)");
            // The worker carries 5 of the 6 away, leaving 1 in the pile; the wake-up event targets
            // the sign, not the mill, and the sign then compares as null.
            Play.Until(() => Food == food + 5);
        });
        Assert.Same(sign, events.OfType<WakeUpBuildingEvent>().Single().target);
        Assert.Equal(1, pile.produce[0].Count);
        Assert.True(sign == null);
    }

    [Fact]
    public void AnUnloadedSceneTakesItsSleepSignsAlongAndLaterSleepsStillGetTheirSign()
    {
        Begin();
        var mill = Play.Find<ProducingBuilding>("World/mill");
        var service = Play.Find<Transform>("Kernel/BuildingSleepService");
        uFrameKernel.Instance.Publish(new SleepBuildingEvent { target = mill });
        var sign = service.GetChild(1).gameObject;
        // Unloading the game scene must remove the sign one frame later.
        uFrameKernel.Instance.Publish(new SceneLoaderEvent { State = SceneState.Unloaded, SceneRoot = UnityEngine.Object.FindObjectOfType<GameScene>() });
        Play.Run("frames 1");
        Assert.True(sign == null);
        uFrameKernel.Instance.Publish(new SleepBuildingEvent { target = mill });
        Play.Run("frames 1");
        // A later sleep has to create a fresh sign as the second child again, and that sign is
        // shown.
        Assert.Equal(2, service.childCount);
        Assert.True(service.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void SourcesRegrowOverTheirTimeTheAltarAtOnceAndAMineGivesItsGoldOverItsTrips()
    {
        Begin();
        var tree = Play.Find<ResourceRestoreable>("World/appletree");
        Play.Run("click World/appletree");
        // The harvested tree shows bare, then growing after 3.5, then ripe with the harvest_ready
        // sound after 3 more.
        Play.Until(() => tree.state == ResourceRestoreable.eState.RESTORE);
        Assert.True(Active("World/appletree/bare") && !Active("World/appletree/ripe"));
        Play.Run("wait 3.5");
        Assert.True(Active("World/appletree/growing"));
        Assert.Contains("audio play harvest_ready", Play.Run("wait 3"));
        Assert.True(tree.state == ResourceRestoreable.eState.READY && Active("World/appletree/ripe"));

        // The altar restores at once: its achievement event fires, and it has work available
        // again.
        var events = Events(() => Play.Run("click World/altar", "wait 8"));
        Assert.Contains(events, e => e is AchievementCounterEvent && ((AchievementCounterEvent)e).ev == "LEVEL_ALTAR_COMPLETE");
        Assert.True(Play.Find<ManaAltar>("World/altar").IsWorkAvailable() && Active("World/altar/ready"));

        var gold = Get<ResourceManager>();
        // Each trip brings 2 gold, so the totals run 2, 4 and 6 over the three trips.
        for (int trip = 1; trip <= 3; trip++)
        {
            Assert.True(Active("World/mine/full"));
            Play.Run("click World/mine");
            Play.Until(() => gold.GetCount(Resource.eType.GOLD) == 2 * trip);
        }
        Assert.True(Active("World/mine/empty") && !Active("World/mine/full"));
        // An empty mine must publish no PushTaskCmd when clicked.
        Assert.Empty(Events(() => Play.Run("click World/mine", "frames 3")).OfType<PushTaskCmd>());
    }

    [Fact]
    public void TheSnowstormFreezesAWorkingMillUntilThreeClicksBreakItsIce()
    {
        Begin();
        var mill = Play.Find<ProducingBuilding>("World/mill");
        // A storm on a mill that is not working leaves it without ice.
        uFrameKernel.Instance.Publish(new StartSnowStormEvent { tapCount = 3, type = "snow" });
        Assert.False(Active("World/mill/ice"));
        mill.LevelUp();
        uFrameKernel.Instance.Publish(new StartSnowStormEvent { tapCount = 3, type = "snow" });
        Assert.True(Active("World/mill/ice"));
        // With a tapCount of 3, the first two clicks each play ice_crash and the ice stays.
        var output = Play.Run("click World/mill", "click World/mill");
        Assert.Equal(2, Regex.Matches(output, "audio play ice_crash").Count);
        Assert.True(Active("World/mill/ice"));
        // The third click plays the ice-hit effect, removes the ice and leaves tapCount at 0.
        Assert.Contains("fx-ice-hit", string.Join(" ", Events(() => Play.Run("click World/mill")).OfType<PlayFXCmd>().Select(f => f.fxName)));
        Assert.False(Active("World/mill/ice"));
        Assert.Equal(0, mill.tapCount);
    }
}
