/*
 * Checks screen-size-dependent UI scaling, localized texts and buttons, edition-specific objects
 * and decorative effects on level_1. OnScreen sets a screen size, loads the level and runs the
 * checks. It restores 1024x768 in a finally block, so a failed assertion doesn't leave later tests
 * on another screen size.
 */
using Game.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HelpersTests
{
    static void OnScreen(int width, int height, System.Action check)
    {
        Player.SetScreen(width, height);
        try
        {
            Play.Load("level_1");
            check();
        }
        finally
        {
            Player.SetScreen(1024, 768);
        }
    }

    [Fact]
    public void SmallScreenScalesTheUIKeepsTheAspectInRangeAndSizesTheCamera()
    {
        OnScreen(960, 400, () =>
        {
            Player.MousePosition = new Vector3(960, 400);
            Play.Run("wait 4");
            var scaler = Play.Find<CanvasScaler>("Kernel/UICanvas");
            Assert.Equal(CanvasScaler.ScaleMode.ScaleWithScreenSize, scaler.uiScaleMode);
            Assert.Equal(new Vector2(1024, 768), scaler.referenceResolution);
            // A match value of 1 makes the canvas scale by height, here 400 against the reference
            // 768.
            Assert.Equal(1f, scaler.matchWidthOrHeight);
            // The screen is 960/400 = 2.4 wide, but the backdrop fitter keeps 1.777 as its aspect.
            Assert.Equal(1.777f, Play.Find<AspectRatioFitter>("Kernel/UICanvas/backdrop").aspectRatio);
            Assert.Equal(2f, Play.Find<Camera>("Main Camera").orthographicSize, 3);
            var backdrop = Play.Find<RectTransform>("Kernel/UICanvas/backdrop");
            Assert.InRange(backdrop.offsetMin.x, -20f, -19f);
            Assert.InRange(backdrop.offsetMax.y, -1f, 0f);
        });
    }

    [Fact]
    public void ALargerScreenGoesBackToPixelSizeAndTheLowerAspectBound()
    {
        OnScreen(1280, 1024, () =>
        {
            Play.Run("frames 2");
            Assert.Equal(CanvasScaler.ScaleMode.ConstantPixelSize, Play.Find<CanvasScaler>("Kernel/UICanvas").uiScaleMode);
            // 1280/1024 gives exactly 1.25, the lower aspect value the fitter is expected to hold.
            Assert.Equal(1.25f, Play.Find<AspectRatioFitter>("Kernel/UICanvas/backdrop").aspectRatio);
            Assert.Equal(5.12f, Play.Find<Camera>("Main Camera").orthographicSize, 3);
        });
    }

    [Fact]
    public void TextsAndButtonsTakeTheGamesLanguage()
    {
        Play.Load("level_1");
        Play.Run("frames 1");
        Assert.Equal("Collector's Edition", Play.Find<Text>("Kernel/UICanvas/edition-ce").text);
        var button = Play.Find<Game.Classes.LocalizateButton>("Kernel/UICanvas/localized-button");
        Assert.Equal("button-English", button.GetComponent<Image>().sprite.name);
        Assert.Equal("button-English-pressed", button.spriteState.pressedSprite.name);
    }

    [Fact]
    public void OnlyTheCollectorsEditionObjectsStay()
    {
        Play.Load("level_1");
        Assert.True(Player.Find("Kernel/UICanvas/edition-ce").activeSelf);
        Assert.False(Player.Find("Kernel/UICanvas/edition-se").activeSelf);
    }

    [Fact]
    public void DecorationBlinksHighlightsAnimatesAndTheGUIHides()
    {
        Play.Load("level_1");
        Play.Run("frames 2");
        var highlight = Play.Find<AccidentallyHighlight>("World/decor/flowers");
        // Shortening the timer makes the highlight fire within the next three frames. After that
        // the flash is mid-pulse and a new timeout between 6.9 and 15 seconds has been drawn.
        highlight.timeout = 0.05f;
        Play.Run("frames 3");
        Assert.InRange(highlight.GetComponent<SpriteRenderer>().material.GetFloat("_Flash"), 0.15f, 0.2f);
        Assert.InRange(highlight.timeout, 6.9f, 15f);
        var flag = Play.Find<Animator>("World/decor/flag");
        Assert.Equal(0.8f, flag.speed);
        // The flag's animator runs its "wave" state at 0.8 speed.
        Assert.Equal(Animator.StringToHash("wave"), flag.GetCurrentAnimatorStateInfo(0).fullPathHash);
        var canvas = Play.Find<CanvasGroup>("Kernel/UICanvas");
        // The console commands switch the whole UI canvas off and on through its CanvasGroup
        // alpha.
        Play.Run("console hide_gui");
        Assert.Equal(0f, canvas.alpha);
        Play.Run("console show_gui");
        Assert.Equal(1f, canvas.alpha);
    }

    [Fact]
    public void ABlinkerStartingAtRandomStaysBetweenItsAlphaBounds()
    {
        Play.Load("level_1");
        var glow = Play.Find<SpriteRenderer>("World/decor/glow");
        // min starts at 1 and max at 0, so the first sample replaces both.
        float min = 1f, max = 0f;
        // The 200 frames are expected to cover a full blink, so the low end lands near 0.2 and the
        // high end near 1 whatever the random start.
        for (int i = 0; i < 200; i++)
        {
            Player.Frame();
            min = Mathf.Min(min, glow.color.a);
            max = Mathf.Max(max, glow.color.a);
        }
        Assert.InRange(min, 0.19f, 0.25f);
        Assert.InRange(max, 0.95f, 1f);
    }
}
