// The level's tutorial, dialogues, cutscenes and start/end scenes: the tooltip windows, the tutorial arrows and
// black screen, the letterbox bars, and the level's PlayMaker FSM whose states hold the FSM_* actions.
using System;
using System.Linq;
using Assets.Game.Classes;
using Game;
using Game.Classes;
using Game.Components;
using Game.Services;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void LevelTutorial(Level l)
    {
        var ui = l.canvas.transform;
        var panel = UI("dialogues-panel", ui).transform;
        // Two tooltip windows are built, each with an icon image and a back button wired to the
        // dialogue service's NextDialogue.
        for (int i = 0; i < 2; i++)
        {
            var win = UI("window-" + i, panel);
            Add<Image>(UI("Image", UI("icon", win.transform).transform));
            Label("Text", ButtonTo("back", win.transform, Service<DialogueService>(l), "NextDialogue").transform);
            win.AddComponent<UIDialogueTooltip>();
        }

        var tutor = UI("tutorial", ui).transform;
        // Builds a tutorial image whose CanvasGroup starts at alpha 0, so the back image and the
        // four arrows stay hidden until shown.
        System.Func<string, Image> faded = n =>
        {
            var image = Add<Image>(UI(n, tutor));
            image.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
            return image;
        };
        var ts = Service<TutorialService>(l);
        ts.pauseService = Service<PauseService>(l);
        ts.backImage = faded("back");
        ts.arrow1 = faded("arrow1");
        ts.arrow2 = faded("arrow2");
        ts.arrow3 = faded("arrow3");
        ts.arrow4 = faded("arrow4");

        var cutscene = Service<CutsceneService>(l);
        cutscene.top = UI("cutscene-top", ui);
        cutscene.bottom = UI("cutscene-bottom", ui);
        // The letterbox bars sit 100 units above and below their anchor.
        cutscene.top.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 100f);
        cutscene.bottom.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -100f);

        var world = Obj("tutorial", l.world.transform).transform;
        var black = Obj("blackscreen", world);
        Add<SpriteRenderer>(black, r => r.sprite = Blank("black"));
        black.AddComponent<TutorialBlackScreen>();
        // The dialogue icons are registered under these resource paths with sprites from Blank.
        Player.AddResource("Icons/Dialogues/odin", Blank("odin"));
        Player.AddResource("Icons/Dialogues/thor", Blank("thor"));
        var fx = Service<FXService>(l);
        // Appends two templates after whatever originals the service already has.
        fx.originals = (fx.originals ?? new FXEntity[0]).Concat(new[] { "fx-flash-big", "fx-vanish" }.Select(n =>
        {
            var go = Obj(n);
            Add<ParticleSystem>(Obj("particles", go.transform));
            return Prefab<FXEntity>(go);
        })).ToArray();

        var npc = At("npc", world, 6f, -2.6f);
        Add<SpriteRenderer>(npc, r => r.sprite = Blank("npc"));
        npc.AddComponent<Animator>();
        npc.AddComponent<CharacterEntity>();
        var spot = At("npc-spot", world, 2f, -2.6f);
        // The NPC's destination, with one enter point 0.4 below it.
        Add<MapEntity>(spot, e => e.enterPoints = new[] { new Vector3(0f, -0.4f, 0f) });
        var bridge = At("bridge", world, 3f, -3.6f);
        Add<BoxCollider2D>(bridge);
        var states = Obj("states", bridge.transform).transform;
        foreach (var state in new[] { "state_0", "state_1" })
        {
            Add<SpriteRenderer>(Obj(state, states), r => r.sprite = Blank(state));
        }
        Add<ResourceRepairable>(bridge, r => { r.id = "bridge"; r.guid = "bridge"; });
        // The bridge's own FSM starts in locked, whose action runs when the FSM starts.
        var locked = bridge.AddComponent<PlayMakerFSM>();
        locked.AddState("locked", new FSM_DisableObjectWithNotification());
        locked.StartState = "locked";
        var portal = At("portal", world, 5f, -2.2f);
        Add<SpriteRenderer>(portal, r => r.sprite = Blank("portal"));
        // Shared setup for either portal cutscene: id and guid portal, fx-vanish when finished,
        // and three enter points, two 0.5 to each side and 0.8 below, and one at the centre.
        Action<ResourceMapEntity> heroesLeave = c =>
        {
            c.id = c.guid = "portal";
            c.fxFinished = "fx-vanish";
            c.enterPoints = new[] { new Vector3(-0.5f, -0.8f, 0), new Vector3(0.5f, -0.8f, 0), Vector3.zero };
        };
        if (l.root.name == "level_20")
        {
            // The chapter's last level: its portal scene also tells the portal's own FSM that the task is done.
            portal.AddComponent<PlayMakerFSM>();
            Add<Cutscene02>(portal, heroesLeave);
        }
        else
        {
            Add<Cutscene01>(portal, heroesLeave);
        }

        var odin = At("odin", world, -3f, -4f);
        Add<SpriteRenderer>(odin, r => r.sprite = Blank("odin"));
        Add<BoxCollider2D>(odin);
        odin.AddComponent<Animator>();
        // Makes an entity at y -3.6 that is disabled as an entity, has an enter point 0.5 above
        // it, and is active or not as asked; the two thrown cups and the gold start inactive.
        Func<string, float, bool, GameObject> cup = (n, x, active) =>
        {
            var go = At(n, world, x, -3.6f);
            Add<SpriteRenderer>(go, r => r.sprite = Blank(n));
            Add<ResourceMapEntity>(go, e => { e.isEnabled = false; e.enterPoints = new[] { new Vector3(0f, 0.5f, 0f) }; });
            go.SetActive(active);
            return go;
        };
        Add<Cutscene03>(odin, c =>
        {
            c.id = c.guid = "odin";
            c.leftCup = cup("cup-left", -4.5f, true);
            c.rightCup = cup("cup-right", -3.5f, true);
            c.leftCupThrow = cup("cup-left-thrown", -4.8f, false);
            c.rightCupThrow = cup("cup-right-thrown", -3.2f, false);
            c.gold = cup("gold", -4f, false);
        });
        Add<SpecialResourceEntity>(At("exitmarker", world, 6.5f, -2.4f), e => e.id = e.guid = "exitmarker");
        var afterWin = Obj("cutscene-after-win", world);
        Add<CutsceneAfterWin>(afterWin, c => c.CutsceneScene = "comics_final");
        // Only level_20 keeps the after-win cutscene active, matching the Cutscene02 choice above.
        afterWin.SetActive(l.root.name == "level_20");
        var target = At("tutor_target", world, -0.8f, -1.6f);
        Add<SpriteRenderer>(target, r => r.sprite = Blank("stone"));
        Add<BoxCollider2D>(target);
        Add<ResourceMapEntity>(target, e => e.id = e.guid = "tutor_target");

        var final = Obj("FinalEntity", l.world.transform);
        var fxAnimate = Obj("FxAnimate", final.transform);
        fxAnimate.SetActive(false);
        Add<FinalEntity>(final, f => { f.FxAnimate = fxAnimate; f.finalDuration = 2f; f.ownerDuration = true; f.finalDurationBeforeWin = 1f; });

        // A kernel FSM is added only when none exists, so a second PlayMakerFSM is never stacked
        // on the kernel.
        if (!l.kernel.GetComponent<PlayMakerFSM>())
        {
            l.kernel.AddComponent<PlayMakerFSM>();
        }
        var script = Obj("FSMEntity", l.world.transform);
        Add<FSMEntity>(script, e => e.TeleportDuration = 1f);
        var fsm = script.AddComponent<PlayMakerFSM>();
        // Builds an owner-default that points an action at another object rather than at the FSM's
        // owner.
        Func<GameObject, FsmOwnerDefault> other = go => new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = { Value = go } };
        var w = l.world.transform;
        // The states run in this chain: tutorial, tutorial-wait, open-crate, npc-walk, npc-act,
        // bridge-up, cutscene, done.
        fsm.AddState("tutorial", new FSM_LockEntities { guid = { Value = "tutor_target" }, dialogName = { Value = "level_1.tutorial" } });
        fsm.AddState("tutorial-wait");
        // An object named crate_1 must exist directly under the world, or Find returns null and
        // .gameObject throws; the state enables the crate and disables the tutor target.
        fsm.AddState("open-crate", new FSM_EnableObject { gameObject = { Value = w.Find("crate_1").gameObject } }, new FSM_DisableObject { gameObject = { Value = target } });
        fsm.AddState("npc-walk", new FSM_GoToTarget { npc = { Value = npc }, target = other(spot) });
        fsm.AddState("npc-act", new FSM_ActionidxPlay { npc = other(npc), actionidx = 2, actiontime = 1f });
        fsm.AddState("bridge-up", new FSM_ChangeObjectLevel { gameObject = { Value = bridge } });
        // Sends StartScene to the portal object, which holds the Cutscene01 or Cutscene02 added
        // above.
        fsm.AddState("cutscene", new SendMessage { gameObject = other(portal), functionCall = new FunctionCall { FunctionName = "StartScene" } });
        fsm.AddState("done");
        // With no from-state, game start enters tutorial from any state.
        fsm.AddTransition("ON_GAME_STARTED", "tutorial");
        fsm.AddTransition("FINISHED", "tutorial-wait", "tutorial");
        // tutorial-wait has no actions and no FINISHED transition, so only SKIP_TUTORIAL moves it
        // on, and only from that state.
        fsm.AddTransition("SKIP_TUTORIAL", "open-crate", "tutorial-wait");
        fsm.AddTransition("FINISHED", "npc-walk", "open-crate");
        fsm.AddTransition("FINISHED", "npc-act", "npc-walk");
        fsm.AddTransition("FINISHED", "bridge-up", "npc-act");
        fsm.AddTransition("FINISHED", "cutscene", "bridge-up");
        // done has no actions and no outgoing transition, so the chain ends there.
        fsm.AddTransition("FINISHED", "done", "cutscene");
    }

}
