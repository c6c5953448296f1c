// Level part, the buildings: a road north from p1 (points h0-h3) with one building on each leaf: a watchtower (BaseBuilding),
// a house (LivingBuilding), a storage, a mill (ProducingBuilding) with its food pile, an apple tree (ResourceRestoreable),
// a mana altar and a gold mine; the big brother and Heimdall for the main building and the altar; the mill's sleep sign.
using System.Linq;
using Game.Classes;
using Game.Components;
using Game.Services;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Looks up "PathData", p1 and "mainbuilding" by name, so the input and economy parts must have
    /// built them before this runs.
    /// </summary>
    static partial void LevelBuildings(Level l)
    {
        var w = l.world.transform;
        Obj("root", w);
        MoreFx(l, "fx-build-up", "fx-restore");
        var path = w.Find("PathData");
        // Adds a point under PathData at (x, y) and links it from an existing point. The `from`
        // point must already be on the path.
        System.Func<string, float, float, PathPoint, PathPoint> point = (n, x, y, from) =>
        {
            var p = At(n, path, x, y).AddComponent<PathPoint>();
            from.CreateLink(p);
            return p;
        };
        // h0 to h3 run north along x = -2.4, starting from p1, which is at (-3.2, -2.6).
        var h0 = point("h0", -2.4f, -1.2f, Point(l, 1));
        var h1 = point("h1", -2.4f, 0.6f, h0);
        var h2 = point("h2", -2.4f, 2f, h1);
        var h3 = point("h3", -2.4f, 3.4f, h2);

        // With 3 levels and no state names, the tower gets state_0 to state_2 (sprites
        // "tower_state_0" and so on) and both upgrade markers.
        var tower = Building<BaseBuilding>("tower", point("hD", -1f, 2f, h2), 3);
        var stars = Add<SpriteRenderer>(Obj("stars", tower.transform), r => r.sprite = Blank("stars"));
        Add<SpriteRenderer>(Obj("star1", stars.transform));
        Add<SpriteRenderer>(Obj("star2", stars.transform));
        tower.levelUpdateSpriteRenderer = stars;

        var house = Building<LivingBuilding>("house", point("hA", -4.2f, 0.6f, h1), 3);
        // The three slots sit 0.3 apart at local x = -0.3, 0 and 0.3, each 0.7 above the house.
        for (int i = 0; i < 3; i++)
        {
            var slot = Obj("slot_" + i, house.transform);
            slot.transform.localPosition = new Vector3(-0.3f + 0.3f * i, 0.7f, 0);
            Add<SpriteRenderer>(Obj("enabled", slot.transform), r => r.sprite = Blank("slot_on"));
            Add<SpriteRenderer>(Obj("disabled", slot.transform), r => r.sprite = Blank("slot_off"));
            slot.AddComponent<UIClipSlot>();
        }
        // This worker has no parent and sits at the origin. Its status is set before the object is
        // passed to Player.Prefab.
        var worker = Worker("HouseWorker", null, 0, 0);
        worker.GetComponent<WorkerEntity>().workerStatus = WorkerEntity.eWorkerStatus.FREE;
        house.workerPrefab = Player.Prefab(worker);

        Building<StorageBuilding>("storage", point("hB", -5.8f, 0.6f, h1), 3);

        var mill = Building<ProducingBuilding>("mill", point("hC", -4.2f, 2f, h2), 3);
        mill.producePoint = new Vector3(1f, -0.8f, 0);
        mill.iceGameObject = Obj("ice", mill.transform);
        Add<SpriteRenderer>(mill.iceGameObject, r => r.sprite = Blank("ice"));
        // The pile is built at the origin with no parent and is only reached through its
        // "SimpleResources/food" registration.
        var pile = At("foodpile", null, 0, 0);
        Add<SpriteRenderer>(pile, r => r.sprite = Blank("foodpile"));
        Add<BoxCollider2D>(pile, c => c.size = new Vector2(0.6f, 0.6f));
        // Entry's dx 0.4 and dy 0.3 give enter points (-0.4, -0.3) and (0.4, -0.3), plus the
        // pile's own origin.
        Add<ResourceMapEntity>(pile, e => Entry(e, "foodpile", 0.4f, 0.3f));
        Player.AddResource("SimpleResources/food", pile);
        var sleep = Service<BuildingSleepService>(l);
        // The sign object is created under the service, and the same object becomes the service's
        // template.
        Add<SpriteRenderer>(sleep.template = Obj("sleep-sign", sleep.transform), r => r.sprite = Blank("sleep"));

        // With 0 levels the explicit states replace state_N and no upgrade markers are added. The
        // children are "bare", "growing" and "ripe", with sprites "appletree_bare" and so on.
        var apple = Building<ResourceRestoreable>("appletree", point("hF", -4.2f, 3.4f, h3), 0, "bare", "growing", "ripe");
        apple.readyClip = "harvest_ready";
        apple.fxRestore = "fx-restore";
        var altar = Building<ManaAltar>("altar", point("hE", -5.8f, 2f, h2), 0, "spent", "ready");
        altar.readyClip = "harvest_ready";
        Building<MineBuilding>("mine", point("hG", -1f, 3.4f, h3), 0, "empty", "full").count = 3;

        // The big brother and Heimdall are kept out of this level (the tutorial's portal cutscene would take them): their
        // main building and altar still register them when their things arrive. The small brother is the epic hero, on the
        // map at his stand point (SceneCreatures.cs).
        var main = w.Find("mainbuilding").GetComponent<MainBuilding>();
        // Both heroes are still built and given the main building as home, even though neither is
        // available yet.
        main.BigAvailable = altar.HeimdallAvailable = false;
        main.BigBrother = Hero("bigbrother", w, -6f, -2.4f, WorkerEntity.eWorkerType.BIGBROTHER, main);
        altar.Heimdall = Hero("heimdall", w, -6.4f, 1.6f, WorkerEntity.eWorkerType.HEIMDALL, main);
    }

    // A building on its own leaf `at` of the path, half a unit above it: `levels` state children (or the given ones),
    // then its upgrade markers, a collider, an FSM and its balance id; the worker stands on the leaf.
    static T Building<T>(string id, PathPoint at, int levels, params string[] states) where T : ResourceMapEntity
    {
        // A path point's parent is PathData, and PathData's parent is the world, so the building
        // hangs under the world 0.5 above the point.
        var go = At(id, at.transform.parent.parent, at.transform.position.x, at.transform.position.y + 0.5f);
        // Given state names win over `levels`. For example, levels 3 with no names gives
        // "state_0", "state_1" and "state_2".
        foreach (var s in states.Length > 0 ? states : Enumerable.Range(0, levels).Select(i => "state_" + i).ToArray())
        {
            Add<SpriteRenderer>(Obj(s, go.transform), r => r.sprite = Blank(id + "_" + s));
        }
        // Upgrade markers are added only for levels > 0, so the tree, altar and mine have none.
        if (levels > 0)
        {
            Add<SpriteRenderer>(Obj("upgrade-marker-enabled", go.transform), r => r.sprite = Blank("marker_on"));
            Add<SpriteRenderer>(Obj("upgrade-marker-disabled", go.transform), r => r.sprite = Blank("marker_off"));
        }
        Add<BoxCollider2D>(go, c => c.size = new Vector2(0.9f, 0.9f));
        go.AddComponent<PlayMakerFSM>();
        // This replaces any earlier links on the leaf, so each leaf carries only this building.
        at.objectLinks = new[] { go };
        return Add<T>(go, e => Entry(e, id, 0.4f, 0.5f));
    }

    /// <summary>
    /// Shared by buildings and the food pile. id and guid are equal, and the third enter point is
    /// the object's origin.
    /// </summary>
    static void Entry(ResourceMapEntity e, string id, float dx, float dy)
    {
        e.id = e.guid = id;
        // For buildings, dy 0.5 cancels the 0.5 lift in Building, so both side points lie at the
        // leaf's height, 0.4 either side.
        e.enterPoints = new[] { new Vector3(-dx, -dy, 0), new Vector3(dx, -dy, 0), Vector3.zero };
        e.hintPointOffset = new Vector3(0, 0.6f, 0);
        e.taskMarkerOffset = new Vector3(0, 0.8f, 0);
        e.progressBarPointOffset = new Vector3(0, -0.6f, 0);
    }

    // A hero of the main building (or the altar), living there but registered only when his special resource comes.
    static GameObject Hero(string name, Transform parent, float x, float y, WorkerEntity.eWorkerType type, MainBuilding home)
    {
        // Both heroes, Heimdall included, get the main building as `home`.
        var go = Worker(name, parent, x, y);
        var e = go.GetComponent<WorkerEntity>();
        e.workerType = type;
        e.workerStatus = WorkerEntity.eWorkerStatus.FREE;
        e.home = home;
        return go;
    }
}
