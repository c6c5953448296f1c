// Level part, the obstacles: a lower terrace south of p3 (points o0-o23). A barricade repaired in stages bars the logs (a step
// object) under a roof; a well and the fire behind it; a ladder down to the sword; a portal pair to the rune button and
// its pillar; a ferry to the timer stone; a snowdrift that melts after its delay; a teleporter to the rainbow and the
// crystal beyond it; a pine. A worker stands on the point before the object's own point (no entry points).
using Game.Classes;
using Game.Components;
using Game.Services;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Entries read as a name, x, y and a link to p3 or an earlier entry; the coordinates match
    /// what is built below, e.g. o20 at (-1.6, -4.6) is where the teleporter pad stands, and o6 and
    /// o7 bound the ladder.
    /// </summary>
    static readonly string[] ObstaclePoints = { "o0 0 -4.6 p3", "o1 0 -6 o0", "o2 -1.6 -6 o1", "o3 -3.2 -6 o2", "o4 -1.6 -7.6 o1",
        "o5 -3.2 -7.6 o4", "o6 0 -7.4 o1", "o7 0 -9 o6", "o8 -1 -9.6 o7", "o9 -2 -9.6 o8", "o10 1.6 -6 o1", "o11 4 -4.8 o10",
        "o12 5 -4.8 o11", "o13 5.8 -4.8 o12", "o14 5.8 -6 o13", "o15 2 -7.6 o1", "o16 4.4 -7.6 o15", "o17 5.2 -7.6 o16",
        "o18 6 -7.6 o17", "o19 2 -9 o15", "o20 -1.6 -4.6 o0", "o21 -4.4 -4.6 o20", "o22 -5.6 -4.6 o21", "o23 -5.6 -6 o22" };

    public static readonly string[] LadderStates = { "Idle", "LadderUp", "LadderDown", "LadderUpFlip", "LadderDownFlip",
        "LadderBagUp", "LadderBagDown", "LadderBagUpFlip", "LadderBagDownFlip" };

    static partial void LevelObstacles(Level l)
    {
        var w = l.world.transform;
        var path = w.Find("PathData");
        AddPoints(path, ObstaclePoints);
        // Both workers must already exist under the world root: Find returns null for a missing
        // name, and the next lines would then throw.
        foreach (var name in new[] { "worker_1", "worker_2" })
        {
            var worker = w.Find(name);
            Add<SpriteRenderer>(Obj("Misc_Shadow", worker), r => r.sprite = Blank("shadow"));
            var animator = worker.GetComponent<Animator>();
            // Layers 0 and 1 each get all nine ladder states, so each worker's animator gains 18
            // states.
            for (int layer = 0; layer < 2; layer++)
            {
                foreach (var state in LadderStates)
                {
                    animator.AddState(state, layer);
                }
            }
        }

        // The roof is a plain object, not an obstacle, so it has no point link; the barricade's
        // FSM removes it.
        var roof = At("roof", w, -3.2f, -5f);
        Add<SpriteRenderer>(roof, r => r.sprite = Blank("roof"));
        roof.AddComponent<RoofEntity>();
        // Point 2 lies at (-1.6, -6), so Obstacle places the barricade at (-1.6, -5.3) with three
        // state sprites: barricade_broken, barricade_patched and barricade_open.
        var barricade = Obstacle<ResourceRepairable>(l, "barricade_1", "barricade", 2, "broken", "patched", "open");
        var fsm = barricade.gameObject.AddComponent<PlayMakerFSM>();
        // The action targets the roof rather than the FSM's own object, so entering open sends
        // Remove to the roof.
        fsm.AddState("open", new SendMessage { gameObject = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = { Value = roof } }, functionCall = new FunctionCall { FunctionName = "Remove" } });
        // With no from-state this is a global transition: the event opens the barricade from
        // whatever state is active.
        fsm.AddTransition("ON_RESOURCE_TASK_FINISHED", "open");
        Obstacle<ResourceStepEntity>(l, "logs_1", "logs", 3, "logs");
        Obstacle<ResourceRepairable>(l, "well_1", "well", 4, "dry", "full").gameObject.tag = "Well";
        Obstacle<FireEntity>(l, "fire_1", "fire", 5, "burning", "out");

        // Point -1 gives no point link and places the ladder at the origin, so its position is set
        // by hand next.
        var ladder = Obstacle<LadderEntity>(l, "ladder_1", "ladder", -1, "ladder");
        // -8.2 is halfway between o6 (y -7.4) and o7 (y -9), whose y values the top and bottom
        // children also use.
        ladder.transform.position = new Vector3(0, -8.2f, 0);
        ladder.downGameObject = At("top", ladder.transform, 0, -7.4f);
        ladder.upGameObject = At("bottom", ladder.transform, 0, -9f);
        // The chained assignment gives both points one shared array that holds the ladder.
        OPoint(l, 6).objectWeakLinks = OPoint(l, 7).objectWeakLinks = new[] { ladder.gameObject };
        Obstacle<SwordResource>(l, "sword", "sword", 9, "stuck", "taken").gameObject.AddComponent<Highlighter>();

        foreach (var n in new[] { 10, 11 })
        {
            // Obstacle hard-links each portal to its point, and the portal is weak-linked to the
            // same point below.
            var portal = Obstacle<Portal>(l, n == 10 ? "portal_a" : "portal_b", "portal", n, "ruin", "open");
            portal.gameObject.AddComponent<Animator>();
            portal.portalCreateSound = "portal_open";
            portal.animationInSound = "portal_in";
            portal.animationOutSound = "portal_out";
            portal.animationInTimeLine = portal.animationOutTimeLine = 1f;
            OPoint(l, n).objectWeakLinks = new[] { portal.gameObject };
        }
        // The pillar is built first so that the button at point 13 can be given it.
        var pillar = Obstacle<RunePillar>(l, "pillar_1", "pillar", 14, "down", "raised");
        Obstacle<RuneButton>(l, "rune_1", "rune", 13, "dark", "lit").Pillar = pillar;

        // The ferry is not an obstacle: it has no state children, collider or hard link, only weak
        // links from o15 and o16.
        var ferry = At("ferry", w, 4.2f, -7.9f);
        Add<SpriteRenderer>(ferry, r => r.sprite = Blank("ferry"));
        Add<TransportEntity>(ferry, t => t.enterPoints = new[] { new Vector3(-1.8f, 0, 0), Vector3.zero });
        OPoint(l, 15).objectWeakLinks = OPoint(l, 16).objectWeakLinks = new[] { ferry };
        Obstacle<TimerEntity>(l, "timer_1", "timer", 18, "stone", "half", "gone").gameObject.AddComponent<Animator>();
        Obstacle<ResourceDelayed>(l, "snowdrift_1", "snowdrift", 19, "snow", "melted").Delay = 1.5f;

        // The pad sits on o20's coordinates and is weak-linked from that point.
        var pad = At("teleporter", w, -1.6f, -4.6f);
        Add<SpriteRenderer>(pad, r => r.sprite = Blank("teleporter"));
        pad.AddComponent<PathPointTeleporter>();
        OPoint(l, 20).objectWeakLinks = new[] { pad };
        var far = At("rainbow_far", w, -5.6f, -5.3f);
        var crystal = Obstacle<ResourceMapEntity>(l, "crystal_1", "crystal", 23);
        // Passing true keeps the crystal's world position, (-5.6, -5.3) from point 23, while it
        // moves under rainbow_far, which the rainbow then holds as its Objects.
        crystal.transform.SetParent(far.transform, true);
        // The crystal is given no state names, so its states child stays empty and the sprite goes
        // on the object itself.
        Add<SpriteRenderer>(crystal.gameObject, r => r.sprite = Blank("crystal"));
        var rainbow = Obstacle<RainbowPath>(l, "rainbow_1", "rainbow", 22, "stone", "lit");
        var bridge = At("bridge", rainbow.transform, -5f, -5.3f);
        Add<SpriteRenderer>(bridge, r => r.sprite = Blank("rainbow"));
        rainbow.PathObject = bridge;
        rainbow.Objects = far;

        // The pine is scenery with a Tree component and no point link.
        Add<SpriteRenderer>(At("pine", w, -4.6f, -8.6f), r => r.sprite = Blank("pine")).gameObject.AddComponent<Tree>();
    }

    static PathPoint OPoint(Level l, int i)
    {
        // Looks up the point by name under PathData, e.g. 6 gives PathData/o6; a missing point
        // makes GetComponent throw on the null Find result.
        return l.world.transform.Find("PathData/o" + i).GetComponent<PathPoint>();
    }

    // An obstacle 0.7 above its point `point` (hard-linked to it; -1: none) with its state children and a collider.
    static T Obstacle<T>(Level l, string name, string id, int point, params string[] states) where T : ResourceMapEntity
    {
        var at = point < 0 ? Vector3.zero : OPoint(l, point).transform.position;
        // The 0.7 is added to the point's y, e.g. o4 at (-1.6, -7.6) puts the well at (-1.6,
        // -6.9).
        var go = At(name, l.world.transform, at.x, at.y + 0.7f);
        var parent = Obj("states", go.transform).transform;
        foreach (var s in states)
        {
            // Each state child's sprite is named id_state, e.g. fire_burning.
            Add<SpriteRenderer>(Obj(s, parent), r => r.sprite = Blank(id + "_" + s));
        }
        Add<BoxCollider2D>(go, c => c.size = new Vector2(0.8f, 0.8f));
        if (point >= 0)
        {
            // This replaces the point's links rather than appending to them, so the point keeps
            // only this obstacle.
            OPoint(l, point).objectLinks = new[] { go };
        }
        // id is the shared kind and guid the per-object name, e.g. well and well_1.
        return Add<T>(go, e => { e.id = id; e.guid = name; });
    }
}
