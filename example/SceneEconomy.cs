// Level scene, the core loop: the main building at p0 with two workers to live in it, the resource
// objects on the path's leaves, the HUD resource bar and the pool templates of the overlay services.
using System.Linq;
using Game;
using Game.Classes;
using Game.Components;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void LevelEconomy(Level l)
    {
        var w = l.world.transform;
        // At (-4.6, -1.6), one unit above and 0.2 east of p0 at (-4.8, -2.6). Other parts find
        // this object by the name mainbuilding directly below World.
        var main = At("mainbuilding", w, -4.6f, -1.6f);
        Add<SpriteRenderer>(Obj("state_0", main.transform), r => r.sprite = Blank("mainbuilding"));
        Add<BoxCollider2D>(main, c => c.size = new Vector2(1.6f, 1.6f));
        Add<MainBuilding>(main, b =>
        {
            b.id = "mainbuilding";
            b.guid = "mainbuilding";
            // The worker prefab is a Worker made with no parent at the origin.
            b.workerPrefab = Player.Prefab(Worker("Worker", null, 0, 0));
            // Only the first entry point is offset, at (0.3, -1); the other two are zero.
            b.enterPoints = new[] { new Vector3(0.3f, -1f, 0), Vector3.zero, Vector3.zero };
            b.hintPointOffset = new Vector3(0, 1.2f, 0);
        });
        // Needs PathData/p0, which LevelInput builds before this part runs.
        Point(l, 0).objectLinks = new[] { main };
        // Both workers stand 0.3 above the road at y -2.6.
        Worker("worker_1", w, -1.6f, -2.3f);
        Worker("worker_2", w, 0.4f, -2.3f);

        // Index 4 is PathPoints[4] at (1.6, -2.6), so the tree stands at (1.6, -1.8). It gets no
        // collider of its own; the crown child's collider is proxied to it instead.
        var tree = MapResource<ResourceMapEntity>(l, "tree_1", "tree", 4, false);
        var crown = Obj("crown", tree.transform);
        Add<BoxCollider2D>(crown, c => c.size = new Vector2(1, 1.4f));
        Add<ProxyCollider>(crown, p => p.parent = tree.gameObject);
        MapResource<ResourceMapEntity>(l, "bush_1", "bush", 8, true);
        MapResource<ResourceMapEntity>(l, "rock_1", "rock", 9, true);
        MapResource<ResourceMapEntityFlying>(l, "gold_1", "gold", 10, true);
        MapResource<SpecialResourceEntity>(l, "chest_1", "chest", 6, true);
        // The crate stands on p12 and the barrel on p11. Each starts disabled with eventOnDisabled
        // set, and its DisableNotification points at the tree with the given hint key.
        foreach (var name in new[] { "crate", "barrel" })
        {
            var locked = MapResource<ResourceMapEntity>(l, name + "_1", name, name == "crate" ? 12 : 11, true);
            locked.isEnabled = false;
            locked.eventOnDisabled = true;
            Add<DisableNotification>(locked.gameObject, d => { d.target = tree.gameObject; d.hintText = "game.message.treefirst"; });
        }

        // One slot per resource type, each with an icon Image, a Text starting at "0" and a
        // particle child. UIResourceManager is added only after all five slots exist.
        var bar = UI("resources", l.canvas.transform);
        foreach (var type in new[] { "food", "stone", "wood", "gold", "mana" })
        {
            var slot = UI(type, bar.transform).transform;
            Add<Image>(UI("Image", slot), i => i.sprite = Blank(type));
            Label("Text", slot, "0");
            Add<ParticleSystem>(Obj("fx-stars-bonus", slot));
        }
        bar.AddComponent<UIResourceManager>();

        var marker = Obj("task-marker");
        Add<SpriteRenderer>(marker, r => r.sprite = Blank("task-marker"));
        Add<Animator>(marker, a => a.AddState("start"));
        Service<TaskMarkerService>(l).original = Prefab<TaskMarkerEntity>(marker);
        // Each of the three FX names becomes a template with a particles child, and FXService's
        // originals gets them in this order.
        Service<FXService>(l).originals = new[] { "fx-resource-development", "fx-repairs", "fx-resources-gold" }.Select(name =>
        {
            var fx = Obj(name);
            Add<ParticleSystem>(Obj("particles", fx.transform));
            return Prefab<FXEntity>(fx);
        }).ToArray();
        var floatResource = Overlay("float-resource");
        Add<Image>(UI("Image", floatResource.transform));
        Service<FloatResourceVisualizer>(l).original = Prefab<FloatResourceEntity>(floatResource);
        Service<FloatTextVisualizer>(l).original = Prefab<FloatTextEntity>(Overlay("float-text"));
        Service<ResourceCounterService>(l).template = Prefab<ResourceCounterEntity>(Overlay("resource-counter"));
        Service<NpcMarkService>(l).template = Prefab<NpcMarkEntity>(Overlay("npc-marker"));
        Service<SimplebarService>(l).original = Prefab<SimplebarEntity>(Bar("simplebar", null));
        Service<RoundbarService>(l).original = Prefab<RoundbarEntity>(Bar("roundbar", null));
        var head = Obj("resource-under-head");
        Add<SpriteRenderer>(Obj("icon", head.transform));
        Add<TextMesh>(Obj("count", head.transform));
        Service<ResourceUnderHeadService>(l).original = Prefab<ResourceUnderHeadEntity>(head);
        var outline = Obj("outline-hint");
        outline.AddComponent<SpriteRenderer>();
        // The assignment returns the entity, so o is the outline template. All three sizes share
        // one normal sprite and one unavailable sprite.
        var o = Service<OutlineHintService>(l).original = Prefab<OutlineHintEntity>(outline);
        o.smallNormal = o.mediumNormal = o.bigNormal = Blank("outline");
        o.smallUnavailable = o.mediumUnavailable = o.bigUnavailable = Blank("outline-unavailable");
    }

    // A worker: it finds the main building as its home when the kernel is loaded, walks there and registers.
    static GameObject Worker(string name, Transform parent, float x, float y)
    {
        var go = At(name, parent, x, y);
        Add<SpriteRenderer>(go, r => r.sprite = Blank("worker"));
        go.AddComponent<Animator>();
        // Every worker gets the id "worker", whatever its name.
        Add<WorkerEntity>(go, e => { e.id = "worker"; e.canWorkerWork = true; });
        return go;
    }

    // A resource object above path point `point`, hard-linked to it, with its config in balance `<id>__0`;
    // workers stand at its two entry points either side of the point.
    static T MapResource<T>(Level l, string name, string id, int point, bool collider) where T : ResourceMapEntity
    {
        // The position comes from the PathPoints array, not from the scene object. With y plus
        // 0.8, index 10 at (0, 0.8) puts the object at (0, 1.6).
        var p = PathPoints[point];
        var go = At(name, l.world.transform, p.x, p.y + 0.8f);
        Add<SpriteRenderer>(go, r => r.sprite = Blank(id));
        if (collider)
        {
            Add<BoxCollider2D>(go, c => c.size = new Vector2(1, 1.4f));
        }
        // This still needs the scene's p<point> object under PathData for the link.
        Point(l, point).objectLinks = new[] { go };
        return Add<T>(go, e =>
        {
            e.id = id;
            e.guid = name;
            // At y -0.8 the entry points are back at the path point's height, 0.5 to either side.
            e.enterPoints = new[] { new Vector3(-0.5f, -0.8f, 0), new Vector3(0.5f, -0.8f, 0), Vector3.zero };
            e.hintPointOffset = new Vector3(0, 0.8f, 0);
            e.taskMarkerOffset = new Vector3(0, 1f, 0);
            e.progressBarPointOffset = new Vector3(0, -0.9f, 0);
        });
    }

    // A UI overlay: a CanvasGroup with a Text.
    static GameObject Overlay(string name)
    {
        // The Text child gets no initial string here.
        var go = UI(name);
        go.AddComponent<CanvasGroup>();
        Label("Text", go.transform);
        return go;
    }
}
