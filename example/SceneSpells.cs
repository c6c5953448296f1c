// Level part, the spells: the spell panel, the FSMs of the spell and storm services, and a golden fish on the map.
using System;
using System.Linq;
using Assets.Game.Classes;
using Assets.Game.Services;
using Game.Classes;
using Game.Components;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void LevelSpells(Level l)
    {
        // Templates are added only for names the FX service does not have yet.
        MoreFx(l, "fx-icon", "fx-icon-loop", "fx-gold-fish", "fx-gold-fish-ui", "fx-blizzard-storm", "fx-ice-hit");
        Service<SpellService>(l).gameObject.AddComponent<PlayMakerFSM>();
        Service<StormService>(l).gameObject.AddComponent<PlayMakerFSM>();
        var panel = UI("ui-spell-panel", l.canvas.transform);
        var bar = UI("spell-bar", panel.transform);
        var fill = Add<Image>(UI("fill-bar", bar.transform), i => i.rectTransform.sizeDelta = new Vector2(300, 20));
        // Three slots, slot-0 to slot-2, are built under the bar and handed to the panel in index
        // order.
        var slots = new UISpellSlot[3];
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = UI("slot-" + i, bar.transform);
            var hint = UI("hint", slot.transform);
            Label("Text", hint.transform);
            // The lambda captures this per-iteration copy, so it keeps this slot's number even if
            // it runs after the loop has moved i on.
            var index = i;
            slots[i] = Add<UISpellSlot>(slot, s =>
            {
                s.slotIdx = index;
                s.inactive = Add<Image>(UI("off", slot.transform));
                s.active = Add<Image>(UI("on", slot.transform));
                // The hint's CanvasGroup starts at alpha 0, which hides it.
                s.group = Add<CanvasGroup>(hint, g => g.alpha = 0);
            });
        }
        // Enum.GetNames lists the names in order of their values, so OnSprites[k] and
        // OffSprites[k] belong to the k-th value; a name X gives sprites x_on and x_off.
        var types = Enum.GetNames(typeof(eSpellType));
        Add<UISpellPanel>(panel, p =>
        {
            p.fillImage = fill;
            p.slots = slots;
            p.OnSprites = Array.ConvertAll(types, t => Blank(t.ToLower() + "_on"));
            p.OffSprites = Array.ConvertAll(types, t => Blank(t.ToLower() + "_off"));
        });
        var fish = Obj("goldfish", l.world.transform);
        fish.transform.position = new Vector3(5.5f, 3.5f, 0);
        Add<BoxCollider2D>(fish);
        fish.AddComponent<PlayMakerFSM>();
        var trail = Add<FXEntity>(Obj("trail", fish.transform));
        trail.gameObject.AddComponent<ParticleSystem>();
        Add<GoldFishEntity>(fish, f =>
        {
            f.openState = Obj("open", fish.transform);
            f.closeState = Obj("close", fish.transform);
            f.trail = trail;
        });
    }

    // FX templates for the FX service's pool, besides those already set up.
    static void MoreFx(Level l, params string[] names)
    {
        var service = Service<FXService>(l);
        // A null list counts as empty.
        var have = service.originals ?? new FXEntity[0];
        // Existing templates stay first, and a name already held by an original is skipped, e.g.
        // with fx-icon present, asking for fx-icon and fx-ice-hit builds only fx-ice-hit.
        service.originals = have.Concat(names.Where(n => have.All(o => o.name != n)).Select(n =>
        {
            var fx = Obj(n);
            Add<ParticleSystem>(Obj("particles", fx.transform));
            return Prefab<FXEntity>(fx);
        })).ToArray();
    }
}
