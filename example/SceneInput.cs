// Level scene, map input and paths: the main path under World, a sticky mud patch, the hover hint panel
// `ui-hint` and the helper service's arrow and footstep templates.
using System.Globalization;
using System.Linq;
using Game;
using Game.Classes;
using Game.Components;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The main path: a road along y=-2.6 from the main building (p0) east to p6; a branch north from the crossing p3
    // (a sorting layer up) to p7 with the leaves p8 (east), p9 (west) and p10 (north, then p11 east); a leaf p12 north
    // of p1. Map objects are hard-linked to the point they stand on.
    public static readonly Vector2[] PathPoints =
    {
        new Vector2(-4.8f, -2.6f), new Vector2(-3.2f, -2.6f), new Vector2(-1.6f, -2.6f), new Vector2(0, -2.6f), new Vector2(1.6f, -2.6f),
        new Vector2(3.2f, -2.6f), new Vector2(4.6f, -2.6f), new Vector2(0, -1), new Vector2(1.4f, -1), new Vector2(-1.4f, -1),
        new Vector2(0, 0.8f), new Vector2(1.4f, 0.8f), new Vector2(-3.2f, -1)
    };
    /// <summary>
    /// Pairs of point indices, one link per pair, so the length must stay even. For example, (3, 7)
    /// starts the branch north.
    /// </summary>
    static readonly int[] PathLinks = { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 3, 7, 7, 8, 7, 9, 7, 10, 10, 11, 1, 12 };

    public static PathPoint Point(Level l, int i)
    {
        // If the point does not exist, Find returns null and GetComponent throws.
        return l.world.transform.Find("PathData/p" + i).GetComponent<PathPoint>();
    }

    public static GameObject At(string name, Transform parent, float x, float y)
    {
        var go = Obj(name, parent);
        // The world position is set after parenting, so x and y are world coordinates whatever the
        // parent's position.
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    // Further path points, "name x y link" each, linked to a point already on the path (PathData makes links two-way).
    public static void AddPoints(Transform path, string[] points)
    {
        foreach (var p in points.Select(s => s.Split(' ')))
        {
            // Invariant culture makes "2.4" parse the same in every locale. p[3] must already
            // exist under the path.
            var point = At(p[0], path, float.Parse(p[1], CultureInfo.InvariantCulture), float.Parse(p[2], CultureInfo.InvariantCulture)).AddComponent<PathPoint>();
            point.CreateLink(path.Find(p[3]).GetComponent<PathPoint>());
        }
    }

    static partial void LevelInput(Level l)
    {
        // Other parts find "PathData" under the world by this name.
        var path = At("PathData", l.world.transform, 0, 0);
        path.AddComponent<PathData>();
        var points = new PathPoint[PathPoints.Length];
        for (int i = 0; i < points.Length; i++)
        {
            // Names follow the array index, so p<i> sits at PathPoints[i]; Point and MapResource
            // depend on this.
            points[i] = At("p" + i, path.transform, PathPoints[i].x, PathPoints[i].y).AddComponent<PathPoint>();
        }
        for (int i = 0; i < PathLinks.Length; i += 2)
        {
            points[PathLinks[i]].CreateLink(points[PathLinks[i + 1]]);
        }
        points[3].sortingLayerId = (int)MapEntity.eVirtualSortingLayer.DEFAULT_PLUS_1;
        var mud = At("mud", l.world.transform, -1.6f, -2.8f);
        // The mud sits at p2's x, just below the road, and is weak-linked to p2.
        Add<StickyObstacle>(mud, s => { s.SlowCoef = 0.5f; s.Time = 1f; });
        points[2].objectWeakLinks = new[] { mud };

        var hint = UI("ui-hint", l.canvas.transform);
        var rect = hint.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(2.4f, 1.6f);
        // The pivot is at the bottom centre, so the hint grows upward from where it is placed.
        rect.pivot = new Vector2(0.5f, 0f);
        hint.AddComponent<CanvasGroup>();
        Label("header", hint.transform);
        Label("description", hint.transform);
        var container = UI("container", hint.transform).transform;
        HintResources("require", "require-text", container);
        HintResources("produce", "produce-text", container);
        HintResources("willproduce", "will-produce-text", container);
        HintResources("stack", "stack-text", container);
        Bar("bar", UI("producing_bar", container).transform).AddComponent<SimplebarEntity>();

        var helper = Service<HelperService>(l);
        var arrow = Obj("arrow");
        Add<SpriteRenderer>(Obj("sprite", arrow.transform), r => r.sprite = Blank("arrow"));
        helper.originalArrow = Prefab<Entity>(arrow);
        var footstep = Obj("footstep");
        Add<SpriteRenderer>(footstep, r => r.sprite = Blank("footstep"));
        helper.originalFootstep = Prefab<FootstepEntity>(footstep);
        foreach (var type in new[] { "food", "stone", "wood", "gold", "mana", "chest", "smallbrother", "bigbrother", "heimdall" })
        {
            Player.AddResource("Icons/SimpleResources/" + type, Blank(type));
        }
    }

    static void HintResources(string name, string label, Transform parent)
    {
        var go = UI(name, parent);
        Label(label, go.transform);
        for (int i = 0; i < 3; i++)
        {
            var slot = UI("slot_" + i, go.transform);
            Add<Image>(UI("icon", slot.transform));
            Label("count", slot.transform);
            slot.AddComponent<UIHintResourceSlot>();
        }
        go.AddComponent<UIHintResources>();
    }

    // A pool template: the finished object taken out of the scene as a prefab, with its entity.
    public static T Prefab<T>(GameObject go) where T : Component
    {
        // The component is added before Player.Prefab is called, so the template carries it.
        var c = go.AddComponent<T>();
        Player.Prefab(go);
        return c;
    }

    // A progress bar: a UI object with a child `fill` Image.
    static GameObject Bar(string name, Transform parent)
    {
        var go = UI(name, parent);
        Add<Image>(UI("fill", go.transform));
        return go;
    }
}
