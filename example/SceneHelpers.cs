// Screen fitting, localised texts and buttons, edition switch and small visual helpers, on the level's camera, UI and decoration.
using System.Linq;
using Game.Classes;
using Game.Components;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void LevelHelpers(Level l)
    {
        // CameraAutoSize goes on the level's camera; the scaler, fitter, CanvasGroup and GUIHider
        // go on its UI canvas.
        Add<CameraAutoSize>(l.camera.gameObject);
        Add<CanvasScaler>(l.canvas);
        Add<LowResolutionFitter>(l.canvas);
        // A CanvasGroup is added only when an earlier part of the level has not already put one
        // there.
        if (l.canvas.GetComponent<CanvasGroup>() == null)
        {
            Add<CanvasGroup>(l.canvas);
        }
        Add<GUIHider>(l.canvas);
        var backdrop = Add<ParallaxImage>(UI("backdrop", l.canvas.transform), i => i.sprite = Blank("backdrop"));
        // The backdrop starts with a zero sizeDelta before the two aspect components are added to
        // it.
        backdrop.rectTransform.sizeDelta = Vector2.zero;
        Add<AspectRatioFitter>(backdrop.gameObject);
        Add<UIAspectRatioRange>(backdrop.gameObject);

        // One label is made per edition, with its own object name and text key, and each carries
        // an EditionSwitcher set to that edition.
        foreach (var edition in new[] { EditionSwitcher.Edition.EditionCE, EditionSwitcher.Edition.EditionSE })
        {
            var ce = edition == EditionSwitcher.Edition.EditionCE;
            var label = Label(ce ? "edition-ce" : "edition-se", l.canvas.transform, ce ? "ui.edition.ce" : "ui.edition.se");
            Add<TextTranslated>(label.gameObject);
            Add<EditionSwitcher>(label.gameObject, e => e.ForEdition = edition);
        }
        var button = Add<LocalizateButton>(UI("localized-button", l.canvas.transform));
        Add<Image>(button.gameObject, i => i.sprite = Blank("button"));
        // Each language gets a child named after its enum value. For example, Russian uses
        // "button-Russian", "button-Russian-highlighted", "button-Russian-pressed" and
        // "button-Russian-disabled".
        button.Datas = new[] { SystemLanguage.Russian, SystemLanguage.English }.Select(lang => Add<LocalizationButtonData>(Obj(lang.ToString(), button.transform), d =>
        {
            d.Language = lang;
            d.DefaultSprite = Blank("button-" + lang);
            d.HighlightedSprite = Blank("button-" + lang + "-highlighted");
            d.PressedSprite = Blank("button-" + lang + "-pressed");
            d.DisabledSprite = Blank("button-" + lang + "-disabled");
        })).ToArray();

        // Decoration sits under World, apart from the UI: a blinking glow, highlightable flowers,
        // a waving flag with random animation, and a spawn marker.
        var decor = Obj("decor", l.world.transform).transform;
        var glow = Obj("glow", decor);
        Add<SpriteRenderer>(glow, r => r.sprite = Blank("glow"));
        Add<AlphaBlinker>(glow, b => b.randomStartAlpha = true);
        var flowers = Obj("flowers", decor);
        Add<SpriteRenderer>(flowers, r => r.sprite = Blank("flowers"));
        Add<Highlighter>(flowers);
        Add<AccidentallyHighlight>(flowers);
        var flag = Obj("flag", decor);
        Add<Animator>(flag, a => a.AddState("wave"));
        Add<RandomAnimation>(flag, r =>
        {
            r.RandomStart = true;
            // RandomStart is on and SpeedScale is 0.8, applied to the flag's single "wave" state.
            r.SpeedScale = 0.8f;
        });
        Add<GizmoIcon>(Obj("spawn-marker", decor), g => g.gizmoIcon = "spawn.png");
    }
}
