// Level scene, creatures, on path points of their own, north-east of p7 (c0, c1): a trader (c2), a troll (c3)
// guarding the berry bush (c4) the raven steals from, an NPC (c5); east (c6) the raiders' camp (c7), whose raiders
// patrol across the way to it; the epic hero's stand point (c8) by the portal and, north (c9, c10), a draugr only
// he may fight; south-east (c11) the chest with his sword; a goat, a bird and the raven.
using System;
using System.Linq;
using Game;
using Game.Classes;
using Game.Classes.AnimalActions;
using Game.Classes.Animals;
using Game.Components;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// AddPoints reads each entry as name, x, y and the point to link to, and looks that point up
    /// under PathData as it goes. So every link must name a point that exists by then: c0 and c8
    /// hang on the main path's p7 and p6, and c10 on c9, which comes before it. For example "c4 3.6
    /// 3.6 c3" places c4 at (3.6, 3.6) and links it to c3.
    /// </summary>
    static readonly string[] CreaturePoints = { "c0 2.4 0.4 p7", "c1 2.4 2 c0", "c2 0.9 2 c1", "c3 3.6 2 c1", "c4 3.6 3.6 c3",
        "c5 2.4 3.5 c1", "c6 4.4 0.6 c0", "c7 6 1.2 c6", "c8 5.6 -3.2 p6", "c9 1.2 3.2 c1", "c10 0 3.8 c9",
        "c11 3.4 -0.2 c0" };

    static partial void LevelCreatures(Level l)
    {
        var w = l.world.transform;
        var path = w.Find("PathData");
        // These points must exist before any Creature call below, since Creature finds its point
        // by the path "PathData/" plus its name. PathData itself comes from LevelInput, which
        // BuildLevel runs before this part.
        AddPoints(path, CreaturePoints);
        MoreFx(l, "fx-feathers");

        // Creature at c2 (0.9, 2) with up 0.8 puts the trader at (0.9, 2.8). The animator state
        // added here and interactAnimationName must carry the same name.
        var trader = Creature<TraderEntity>(l, "trader_1", "c2", 0.8f);
        trader.GetComponent<Animator>().AddState("trade");
        trader.interactAnimationName = "trade";
        var flag = Obj("flag", trader.transform);
        // Builds a child of the flag named n, with one SpriteRenderer child for each part name:
        // the small sign gets two parts and the big one three.
        Func<string, string[], GameObject> sign = (n, parts) =>
        {
            var f = Obj(n, flag.transform);
            foreach (var part in parts)
            {
                Obj(part, f.transform).AddComponent<SpriteRenderer>();
            }
            return f;
        };
        trader.flagComponent = Add<TraderFlagComponent>(flag, f =>
        {
            f.resourceSprites = new[] { "food", "stone", "wood", "gold" }.Select(n => Blank(n)).ToArray();
            f.smallFlag = sign("small", new[] { "requare_0", "produce_0" });
            f.bigFlag = sign("big", new[] { "requare_0", "requare_1", "produce_0" });
        });
        Creature<NPCCharacterEntity>(l, "npc_1", "c5", 0.7f);
        var troll = Creature<BaseEnemy>(l, "troll_1", "c3", 0.8f);
        Creature<BaseEnemy>(l, "draugr_1", "c10", 0.7f).isNeedSword = true;
        Creature<SpecialResourceEntity>(l, "swordchest_1", "c11", 0.7f);
        // With art false, Creature adds no sprite to the berry's root, so its looks come only from
        // the growing and ready children below.
        var berry = Creature<ResourceRestoreable>(l, "berry_1", "c4", 0.7f, false);
        Add<SpriteRenderer>(Obj("growing", berry.transform), r => r.sprite = Blank("berry-growing"));
        Add<SpriteRenderer>(Obj("ready", berry.transform), r => r.sprite = Blank("berry"));
        berry.isStealable = true;
        // The raven spot at (3.6, 4.7) is 0.4 above the bush itself, which stands at c4's y 3.6
        // plus 0.7, that is 4.3.
        berry.ravenPosition = At("raven-spot", w, 3.6f, 4.7f);
        berry.isEnabled = false;
        // The berry starts disabled. This FSM on the troll enables the berry's object in its freed
        // state, reached on the ON_RESOURCE_TASK_FINISHED event.
        var freed = troll.gameObject.AddComponent<PlayMakerFSM>();
        freed.AddState("freed", new HutongGames.PlayMaker.Actions.FSM_EnableObject { gameObject = { Value = berry.gameObject } });
        freed.AddTransition("ON_RESOURCE_TASK_FINISHED", "freed");

        // The raider template has no parent and sits at the origin; it becomes the camp's
        // EnemyPrefab below.
        var enemy = At("enemy", null, 0, 0);
        Add<SpriteRenderer>(enemy, r => r.sprite = Blank("enemy"));
        enemy.AddComponent<Animator>();
        Add<BoxCollider2D>(enemy, c => c.size = new Vector2(0.8f, 0.8f));
        Add<DynamicEnemy>(enemy, e =>
        {
            e.AttackRange = 1f;
            e.fxProgressSpell = "fx-resource-development";
            e.enterPoints = new[] { new Vector3(-1f, -0.8f, 0), new Vector3(1f, -0.8f, 0), Vector3.zero };
            e.hintPointOffset = new Vector3(0, 0.6f, 0);
        });
        // The patrol is its own PathData with MainPath false and two points, linked in both
        // directions here.
        var patrol = At("enemy_path", w, 0, 0);
        var start = At("e0", patrol.transform, 5.34f, 0.53f).AddComponent<PathPoint>();
        var finish = At("e1", patrol.transform, 5.06f, 1.27f).AddComponent<PathPoint>();
        start.CreateLink(finish);
        finish.CreateLink(start);
        var patrolPath = Add<PathData>(patrol, d => { d.MainPath = false; d.PointStart = start.gameObject; d.PointFinish = finish.gameObject; });
        // The camp's looks are the two state children under states; it spawns from the template at
        // most one unit, with SpawnTime 8.
        var camp = Creature<EnemySpawner>(l, "camp_1", "c7", 0.6f, false);
        var states = Obj("states", camp.transform).transform;
        Add<SpriteRenderer>(Obj("state_0", states), r => r.sprite = Blank("camp"));
        Add<SpriteRenderer>(Obj("state_1", states), r => r.sprite = Blank("camp-ruin"));
        camp.EnemyPrefab = Player.Prefab(enemy);
        camp.path = patrolPath;
        camp.SpawnTime = 8f;
        camp.MaxUnitsNumber = 1;

        var goat = At("goat", w, 5.8f, -0.4f);
        Add<SpriteRenderer>(goat, r => r.sprite = Blank("goat"));
        goat.AddComponent<Animator>();
        Add<BoxCollider2D>(goat, c => c.size = new Vector2(0.6f, 0.6f));
        Add<BaseAnimal>(goat, a => { a.width = 1f; a.height = 0.4f; });
        var bird = At("bird", w, 0, 0);
        Add<SpriteRenderer>(bird, r => r.sprite = Blank("bird"));
        bird.AddComponent<Animator>();
        bird.AddComponent<BaseBird>();

        var raven = At("raven", w, 0, 6f);
        // One child per clip name, each with its own sprite, an animator with a state of that
        // name, and a handler pointing back at the raven. Every clip except fly and steal gets an
        // event: hit at 0.3, the others at 0.5. Every clip except fly gets a collider proxied to
        // the raven and starts inactive, so at the start only fly is active.
        var clips = new[] { "fly", "fly_to_main", "steal", "hit", "main_to_fly" }.Select(n =>
        {
            var state = Obj(n, raven.transform);
            Add<SpriteRenderer>(state, r => r.sprite = Blank("raven_" + n));
            var a = Add<Animator>(state, x => x.AddState(n));
            Add<RavenAnimationHandler>(state, h => h.parent = raven);
            if (n != "fly" && n != "steal")
            {
                a.AddEvent(n, n == "hit" ? 0.3f : 0.5f, "SendAnimEvent", n);
            }
            if (n != "fly")
            {
                Add<BoxCollider2D>(state, c => c.size = new Vector2(0.8f, 0.8f));
                Add<ProxyCollider>(state, p => p.parent = raven);
                state.SetActive(false);
            }
            return a;
        }).ToArray();
        // The clips array keeps the order of the names, so index 0 is fly, 1 fly_to_main, 2 steal,
        // 3 hit and 4 main_to_fly.
        Add<RavenBird>(raven, r =>
        {
            r.flyAnimator = clips[0];
            r.flyToMainAnimator = clips[1];
            r.stealAnimator = clips[2];
            r.hitAnimator = clips[3];
            r.mainToAnimator = clips[4];
            r.min_wait_time = 3;
            r.max_wait_time = 5;
            r.min_idle_time = 8;
            r.max_idle_time = 12;
            r.steal_timeout = 4;
            r.hit_count = 3;
        });

        // The epic hero is the main building's small brother: on the map from the start (walked to the portal by the
        // tutorial's cutscene like any hero), he works once his sword arrives, has no home and goes back to his stand point.
        var hero = At("smallbrother", w, 5.6f, -3.2f);
        // The hero stands exactly on c8 at (5.6, -3.2), not raised above it the way Creature
        // places its objects.
        Add<SpriteRenderer>(hero, r => r.sprite = Blank("hero"));
        // Sets the animator's layer 1 to full weight.
        Add<Animator>(hero, a => a.SetLayerWeight(1, 1));
        Obj("battle_emot_effect", hero.transform);
        Add<EpicHeroEntity>(hero, e =>
        {
            e.workerType = WorkerEntity.eWorkerType.SMALLBROTHER;
            e.workerStatus = WorkerEntity.eWorkerStatus.FREE;
            e.canWorkerWork = true;
            e.InHome = true;
        });
        // The main building comes from LevelEconomy, which BuildLevel runs before this part, under
        // the name mainbuilding directly below World.
        var main = w.Find("mainbuilding").GetComponent<MainBuilding>();
        main.SmallBrother = hero;
        main.SmallAvailable = true;
    }

    // A map creature or target standing `up` above its path point, hard-linked to it, with workers' entry points either side.
    static T Creature<T>(Level l, string name, string point, float up, bool art = true) where T : ResourceMapEntity
    {
        // Once point has been found under PathData, the object is placed `up` above it on World,
        // not under PathData.
        var p = l.world.transform.Find("PathData/" + point);
        var go = At(name, l.world.transform, p.position.x, p.position.y + up);
        if (art)
        {
            Add<SpriteRenderer>(go, r => r.sprite = Blank(name));
        }
        go.AddComponent<Animator>();
        Add<BoxCollider2D>(go, c => c.size = new Vector2(0.8f, 1f));
        // Replaces the point's object links with this one object.
        p.GetComponent<PathPoint>().objectLinks = new[] { go };
        return Add<T>(go, e =>
        {
            // The id is the name up to its first underscore, as "troll_1" gives "troll"; the guid
            // keeps the whole name.
            e.id = name.Split('_')[0];
            e.guid = name;
            // The entry points sit at -up, back at the path point's height: with up 0.8 they are
            // (-0.5, -0.8) and (0.5, -0.8).
            e.enterPoints = new[] { new Vector3(-0.5f, -up, 0), new Vector3(0.5f, -up, 0), Vector3.zero };
            e.hintPointOffset = new Vector3(0, 0.6f, 0);
            e.taskMarkerOffset = new Vector3(0, 0.8f, 0);
            e.progressBarPointOffset = new Vector3(0, -0.7f, 0);
        });
    }
}
