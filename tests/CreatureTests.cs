/*
 * Exercises the level's creatures by clicking objects and advancing frames until conditions hold:
 * the raven, ambient animals and birds, raiders and their camp, a trader, an NPC and the epic
 * hero. Begin, Get, Events and Text come from InputTests through the static import. Events
 * collects what a block publishes, so tests can count effect and achievement events. Where a
 * creature acts at random, UnityEngine.Random.InitState fixes the seed so that each run repeats
 * the same choices.
 */
using System;
using System.Linq;
using Game;
using Game.Classes;
using Game.Classes.AnimalActions;
using Game.Classes.Animals;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using Xunit;
using static InputTests;

public class CreatureTests
{
    /// <summary>
    /// Reads the current stock of one resource type from the ResourceManager.
    /// </summary>
    static int Count(Resource.eType type)
    {
        return Get<ResourceManager>().GetCount(type);
    }

    [Fact]
    public void TheRavenStealsFromAFreedSourceThenIsDrivenOffByClicks()
    {
        Begin();
        UnityEngine.Random.InitState(3);
        var raven = Play.Find<RavenBird>("World/raven");
        var berry = Play.Find<ResourceRestoreable>("World/berry_1");
        // With no action for 8 seconds the raven has no target. It only goes for the berry once
        // clearing troll_1 frees that source.
        Play.Run("wait 8");
        Assert.Null(raven.currentTarget);
        Play.Run("click World/troll_1");
        Play.Until(() => raven.currentTarget == berry);
        // While the raven is on the berry, no worker can take it. The berry then enters RESTORE
        // and the raven drops its target before its steal animation shows.
        Assert.False(berry.IsWorkAvailable());
        Play.Until(() => berry.state == ResourceRestoreable.eState.RESTORE);
        Assert.Null(raven.currentTarget);
        Play.Until(() => raven.stealAnimator.gameObject.activeSelf);
        // Three clicks, 15 frames apart, must each play one fx-feathers. Together they drive the
        // raven off, after which the berry is back in READY and open to work.
        var events = Events(() => Play.Run("click World/raven", "frames 15", "click World/raven", "frames 15", "click World/raven"));
        Assert.Equal(3, events.OfType<PlayFXCmd>().Count(e => e.fxName == "fx-feathers"));
        Play.Until(() => raven.currentTarget == null, 3);
        Assert.Equal(ResourceRestoreable.eState.READY, berry.state);
        Assert.True(berry.IsWorkAvailable());
    }

    [Fact]
    public void TheRavenStealsFromTheSourceItFoundFreeNotFromAnEarlierOneAWorkerIsOn()
    {
        Begin();
        var raven = Play.Find<RavenBird>("World/raven");
        var apple = Play.Find<ResourceRestoreable>("World/appletree");
        var altar = Play.Find<ManaAltar>("World/altar");
        // Both sources are made stealable so the raven has a choice. The click that follows puts a
        // worker on the apple tree first.
        apple.isStealable = altar.isStealable = true;
        Play.Until(() => raven.brain.GetCurrentTask() == null);
        Play.Run("click World/appletree", "frames 1");
        Assert.NotEmpty(Get<WorkerManager>().GetWorkersForTaskTarget(apple));
        // This makes the raven look for a target again now that a worker is on the apple tree. It
        // must pick the altar.
        raven.OnSceneLoaded();
        // Its idle flight (about 3 s across the screen) may start in the click's frames, before it looks again.
        Play.Until(() => raven.currentTarget != null, 6);
        Assert.Same(altar, raven.currentTarget);
    }

    [Fact]
    public void AnAnimalWalksInItsAreaAndAtOnceWhenClickedABirdCrossesTheScreen()
    {
        Begin();
        UnityEngine.Random.InitState(5);
        var goat = Play.Find<BaseAnimal>("World/goat");
        var bird = Play.Find<BaseBird>("World/bird");
        // Spans x 5.29 to 6.31 and y -0.61 to -0.19. The goat must stay inside it on every one of
        // 150 walking frames.
        var area = new Rect(5.29f, -0.61f, 1.02f, 0.42f);
        // An off-screen bird sits at x -10000. The test waits for that, then for the goat to take
        // a target and stop, with input enabled and no frame open.
        Play.Until(() => bird.transform.position.x == -10000f);
        Play.Until(() => goat.mover.IsHaveTarget());
        Play.Until(() => !goat.mover.IsHaveTarget() && Get<InputService>().enabled && Get<InputService>().GetCurrentFrame() == null);
        Play.Run("frames 2");
        // A click makes the goat walk at once (it idles a second at least otherwise); a new point within 0.1 of the old
        // one counts as reached at once, and a click in the frame it arrives is lost: click again a few frames later.
        for (int i = 0; i < 5 && !goat.mover.IsHaveTarget(); i++)
        {
            Play.Run("frames 3", "click World/goat", "frames 1");
        }
        Assert.True(goat.mover.IsHaveTarget());
        for (int i = 0; i < 150; i++)
        {
            Player.Frame();
            Assert.True(area.Contains(goat.transform.position));
        }
        // The bird must cross within 5 units of x 0 and then be parked again.
        Play.Until(() => Mathf.Abs(bird.transform.position.x) < 5f);
        Play.Until(() => bird.transform.position.x == -10000f);
    }

    [Fact]
    public void RaidersComeUpToTheirNumberScareWorkersAreDefeatedAndEndWithTheirCamp()
    {
        Begin();
        // Queried afresh on each call, because raiders spawn and die during the test.
        Func<DynamicEnemy[]> raiders = () => UnityEngine.Object.FindObjectsOfType<DynamicEnemy>();
        Play.Until(() => raiders().Length == 1);
        // Nine more seconds still leave exactly one raider, so the camp spawns only up to its
        // number.
        Play.Run("wait 9");
        Assert.Single(raiders());
        var events = Events(() =>
        {
            // With a raider present, sending workers to the camp must publish ENEMY_SCARE_WORKER.
            // The wait ends when no tasks remain.
            Play.Run("click World/camp_1");
            Play.Until(() => Get<TaskService>().taskList.Count == 0);
        });
        Assert.Contains(events, e => e is AchievementCounterEvent && ((AchievementCounterEvent)e).ev == "ENEMY_SCARE_WORKER");
        // A 5-second WORK_FAST spell speeds up the fight, so the click on the spawned raider
        // defeats it.
        Get<SpellService>().StartSpell(eSpellType.WORK_FAST, 5f, false);
        Play.Run("click enemy(Clone)");
        Play.Until(() => raiders().Length == 0);
        events = Events(() =>
        {
            Play.Run("click World/camp_1");
            // Attacking the camp again runs until its spawner reaches level 1, must publish
            // TOWER_DESTROYED, and 10 seconds later no raider has returned.
            Play.Until(() => Play.Find<EnemySpawner>("World/camp_1").level == 1);
        });
        Assert.Contains(events, e => e is AchievementCounterEvent && ((AchievementCounterEvent)e).ev == "TOWER_DESTROYED");
        Play.Run("wait 10");
        Assert.Empty(raiders());
    }

    [Fact]
    public void ATraderTradesAgainAndAgainUnderItsFlag()
    {
        Begin();
        Assert.Equal("gold", Play.Find<SpriteRenderer>("World/trader_1/flag/small/produce_0").sprite.name);
        Assert.False(Play.Find<Transform>("World/trader_1/flag/big").gameObject.activeSelf);
        for (int trade = 1; trade <= 2; trade++)
        {
            Play.Run("click World/trader_1");
            Play.Until(() => Count(Resource.eType.GOLD) == trade);
            // Each trade costs 2 food and brings 1 gold, starting from 4 food: trade 1 leaves 2
            // food and 1 gold, trade 2 leaves 0 food and 2 gold.
            Assert.Equal(4 - 2 * trade, Count(Resource.eType.FOOD));
        }
    }

    [Fact]
    public void TheTraderGetsTheFreeWorkerNearerToItByThePathNotTheOneNearerTheOrigin()
    {
        Begin();
        var near = Play.Find<WorkerEntity>("World/worker_2");
        // worker_2 is placed at c5 and worker_1 at p7. The first path request must come from
        // worker_2.
        near.transform.position = Play.Find<Transform>("World/PathData/c5").position;
        Play.Find<WorkerEntity>("World/worker_1").transform.position = Play.Find<Transform>("World/PathData/p7").position;
        var events = Events(() => Play.Run("click World/trader_1", "frames 2"));
        Assert.Equal(near.gameObject, events.OfType<PathAdvancedRequestEvent>().First().from);
    }

    [Fact]
    public void AnNpcIsDoneAfterItsTaskAndTheEpicHeroFightsTheDraugrThenGoesBackToHisPost()
    {
        Begin();
        var npc = Play.Find<NPCCharacterEntity>("World/npc_1");
        Play.Run("click World/npc_1");
        Play.Until(() => !npc.isEnabled);
        var hero = Play.Find<EpicHeroEntity>("World/smallbrother");
        // Hovering first makes the hint show before the click. The stuck sword flashes so the
        // player knows where to go.
        Play.Run("hover World/draugr_1", "click World/draugr_1");
        Assert.Equal("The small brother needs his sword", Text("Kernel/UICanvas/ui-hint/header"));
        Assert.True(Play.Find<SpriteRenderer>("World/sword/states/stuck").material.GetFloat("_Flash") > 0);
        // The main building takes on its small brother, the epic hero, when a worker brings his sword from its chest.
        Play.Run("click World/swordchest_1");
        // The hero counts as a worker only after the sword has been delivered.
        Play.Until(() => uFrameKernel.Container.Resolve<WorkerManager>().GetAllWorkers().Contains(hero));
        Play.Run("click World/draugr_1");
        // The battle emote is on during the fight and off once the draugr is gone. The hero then
        // ends at home, within 0.1 of his stand point.
        Play.Until(() => hero.transform.Find("battle_emot_effect").gameObject.activeSelf);
        Play.Until(() => !Play.Find<BaseEnemy>("World/draugr_1").gameObject.activeSelf);
        Assert.False(hero.transform.Find("battle_emot_effect").gameObject.activeSelf);
        Play.Until(() => hero.InHome);
        Assert.InRange(Vector2.Distance(hero.StandPoint, hero.transform.position), 0, 0.1f);
    }
}
