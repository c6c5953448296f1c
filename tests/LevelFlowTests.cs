/*
 * Checks the level's flow on level_1: briefing and start panel, the clock and its medals, relax
 * mode, losing, winning and the pause menu. Each test calls Profile first, which boots the game,
 * selects the mode and marks the tutorial skipped under that mode's storage prefix. xUnit calls
 * Dispose after every test; it removes that mark in both RELAX and CHALLENGE and leaves the
 * profile in CHALLENGE. Start and CloseBriefing wrap the opening that most tests go through.
 */
using System;
using System.Linq;
using Assets.Game.Services;
using Game;
using Game.Components;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelFlowTests : IDisposable
{
    const string UI = "Kernel/UICanvas/";

    // The tests play without the tutorial, in the given mode; Dispose puts the profile back.
    internal static UserProfile Profile(eGameMode mode = eGameMode.CHALLENGE)
    {
        Play.Boot();
        var p = UserProfileManager.GetInstance().GetCurrentProfile(true);
        p.SetGameMode(mode);
        // MODE_PREFIX keys storage per mode, so a skip set in CHALLENGE does not apply in RELAX;
        // this is why Dispose clears both.
        p.storage[p.MODE_PREFIX("TUTORIAL_SKIPPED")] = true;
        return p;
    }

    public void Dispose()
    {
        // Profile switches the mode before each removal, so each key is removed from the mode it
        // was set in; the last call returns to the default CHALLENGE.
        var p = Profile(eGameMode.RELAX);
        p.storage.Remove(p.MODE_PREFIX("TUTORIAL_SKIPPED"));
        p = Profile();
        p.storage.Remove(p.MODE_PREFIX("TUTORIAL_SKIPPED"));
    }

    // The briefing's close button (called directly: a click's press would also pass the start panel shown in its frame).
    static void CloseBriefing()
    {
        Play.Run("wait 1");
        Play.Find<UIBriefingPanel>(UI + "ui-briefing-panel").Close();
        Play.Run("wait 0.5");
    }

    // Loads level_1, closes the briefing and clicks the start panel.
    static void Start()
    {
        Play.Load("level_1");
        CloseBriefing();
        Play.Run("click World");
    }

    /// <summary>
    /// A missing object counts as inactive instead of throwing.
    /// </summary>
    static bool Active(string path)
    {
        var go = Player.Find(UI + path);
        return go != null && go.activeInHierarchy;
    }

    [Fact]
    public void BriefingThenStartPanelThenAClickStartsTheLevel()
    {
        Profile();
        Play.Load("level_1");
        Play.Run("wait 1");
        var settings = uFrameKernel.Container.Resolve<LevelSettingsService>();
        Assert.Equal(1, settings.currentLevel);
        // The level config gives 240 seconds, which the relax and lose tests measure their waits
        // against.
        Assert.Equal(240f, settings.levelConfig.GetFloat("time"));
        Assert.Equal("The first winter", Play.Find<Text>(UI + "ui-briefing-panel/window/header_image/header_container/header_text").text);
        Assert.Equal("Level 1: The first winter", Play.Find<Text>(UI + "level-name").text);
        Assert.False(Active("ui-start-panel"));
        CloseBriefing();
        Assert.True(Active("ui-start-panel"));
        Assert.Contains("event LevelGameStart", Play.Run("trace on", "click World", "trace off"));
        // The click on the start panel publishes LevelGameStart and fades the panel to alpha 0.
        Assert.Equal(0f, Play.Find<CanvasGroup>(UI + "ui-start-panel").alpha);
    }

    [Fact]
    public void ABriefingShownAgainWithMoreGoalsShowsEachOfThem()
    {
        Profile();
        Play.Load("level_1");
        Play.Run("wait 1");
        var briefing = Play.Find<UIBriefingPanel>(UI + "ui-briefing-panel");
        // The first call shows one goal and the second shows three, so a second showing must
        // switch on rows left inactive by the first.
        briefing.ShowWithCallback(null, "header", "description", new[] { "first" });
        Assert.False(Player.Find(UI + "ui-briefing-panel/window/main_container/container/goals/goal2").activeSelf);
        briefing.ShowWithCallback(null, "header", "description", new[] { "first", "second", "third" });
        Assert.True(Player.Find(UI + "ui-briefing-panel/window/main_container/container/goals/goal2").activeSelf);
        Assert.Equal("third", Play.Find<Text>(UI + "ui-briefing-panel/window/main_container/container/goals/goal2/text").text);
    }

    [Fact]
    public void ClockCountsDaysDropsMedalsAndStopsForPauseTime()
    {
        Profile();
        Start();
        var time = uFrameKernel.Container.Resolve<LevelTimeService>();
        var gold = Play.Find<Transform>(UI + "level-time-panel/gold").GetChild(1).GetComponent<Image>();
        Assert.Equal(3, time.GetStarsCount());
        // Splitting on the event text gives one more part than it has occurrences; 41 seconds
        // bring 2 days.
        var days = Play.Run("trace on", "wait 41", "trace off").Split(new[] { "event DayLeftEvent" }, 0).Length - 1;
        Assert.Equal(2, days);
        // At 96 seconds in, the gold medal is gone and 2 stars remain; a fill near 0.6 matches the
        // 144 of 240 seconds left.
        Play.Run("wait 55");
        Assert.False(gold.enabled);
        Assert.Equal(2, time.GetStarsCount());
        Assert.InRange(Play.Find<Image>(UI + "level-time-panel/fill").fillAmount, 0.59f, 0.61f);
        // A 3-second PAUSE_TIME spell stops the level time, and the 2-second wait falls inside it.
        uFrameKernel.Instance.Publish(new SpellPauseEvent { spellType = eSpellType.PAUSE_TIME, pauseTime = 3 });
        var elapsed = time.GetLevelTime();
        Play.Run("wait 2");
        Assert.Equal(elapsed, time.GetLevelTime());
    }

    [Fact]
    public void RelaxModeHidesTheClockAndGivesThreeStars()
    {
        Profile(eGameMode.RELAX);
        Start();
        // 250 seconds is past the level's 240, yet relax mode shows no clock and no lose panel.
        Play.Run("wait 250");
        Assert.False(Active("level-time-panel"));
        Assert.False(Active("ui-lose-panel"));
        Assert.Equal(3, uFrameKernel.Container.Resolve<LevelTimeService>().GetStarsCount());
    }

    [Fact]
    public void ClockRunningOutShowsTheLosePanelAndAClickClosesIt()
    {
        Profile();
        Start();
        // 241 seconds is one second past the level's time.
        Assert.Contains("event LevelGameLose", Play.Run("trace on", "wait 241", "trace off"));
        Assert.True(Active("ui-lose-panel"));
        Play.Run("click World", "frames 10");
        Assert.False(Active("ui-lose-panel"));
    }

    [Fact]
    public void WinShowsThePanelStoresTheScoreOpensTheNextLevelAndExitsToTheMap()
    {
        var p = Profile();
        // Removing the level 2 flag first shows that the win is what sets it.
        p.storage.Remove(p.MODE_PREFIX("level_2_avalible"));
        Start();
        // Winning 10.5 seconds in is shown as "Time: 00:10".
        var o = Play.Run("wait 10.5", "trace on", "console win", "wait 15", "trace off");
        Assert.Contains("event FinalLevelGame", o);
        Assert.True(Active("ui-win-panel/window/star3"));
        Assert.Equal("Time: 00:10", Play.Find<Text>(UI + "ui-win-panel/window/current-time").text);
        Assert.Equal(3, p.GetStorageInt(p.MODE_PREFIX("level_1_best_stars")));
        Assert.True(p.GetStorageBool(p.MODE_PREFIX("level_2_avalible")));
        Assert.DoesNotContain("Error:", Play.Run("click " + UI + "ui-win-panel/window/exit-map", "wait 6"));
        Assert.Equal("map", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WinWaitsForADialogueAndALoseKeepsTheBestStarsAndScoresNoTime()
    {
        Profile();
        Start();
        var input = uFrameKernel.Container.Resolve<InputService>();
        // A "dialogue" frame on the input stack holds back the win panel; once it is popped, the
        // panel appears.
        input.Push("dialogue");
        Play.Run("console win", "wait 3");
        Assert.False(Active("ui-win-panel"));
        input.Pop();
        Play.Run("wait 15");
        Assert.True(Active("ui-win-panel"));
        Assert.DoesNotContain("Error:", Play.Run("click " + UI + "ui-win-panel/window/restart", "wait 6"));
        // Restart reloads the level, so the briefing has to be closed again.
        CloseBriefing();
        // Exactly one ScoreData is published on a lose; its points equal the resource points
        // alone, with nothing for time.
        var score = InputTests.Events(() => Play.Run("click World", "console lose", "wait 15")).OfType<ScoreData>().Single();
        Assert.Equal(uFrameKernel.Container.Resolve<LevelTimeService>().GetResourcesPoints(), score.pointsCount);
        Assert.False(Active("ui-win-panel/window/star1"));
        // No star is lit on the lose, but the 3 best stars from the earlier win are kept.
        Assert.Equal(3, uFrameKernel.Container.Resolve<ScoreService>().bestStarsResult);
    }

    [Fact]
    public void PauseStopsTimeAndItsMenuPromptsBeforeLeaving()
    {
        Profile();
        Start();
        var pause = uFrameKernel.Container.Resolve<PauseService>();
        // Escape toggles pause, and timeScale goes from 1 to 0 and back.
        Play.Run("key Escape");
        Assert.True(pause.IsGamePaused());
        Assert.Equal(0f, Time.timeScale);
        Play.Run("key Escape");
        Assert.False(pause.IsGamePaused());
        Assert.Equal(1f, Time.timeScale);
        Play.Run("click " + UI + "ui-menu-button", "click " + UI + "ui-pause-panel/options");
        Assert.True(Active("ui-options-window"));
        Play.Run("click " + UI + "ui-options-window/window/discard", "click " + UI + "ui-pause-panel/map", "click " + UI + "ui-prompt-window/window/cancel");
        Assert.Equal("Leave the level for the map?", Play.Find<Text>(UI + "ui-prompt-window/window/list/Text").text);
        // Cancelling the prompt stays in level_1 with the "pause" frame still on the input stack.
        Play.Run("click " + UI + "ui-prompt-window/window/cancel", "wait 1");
        Assert.Equal("level_1", SceneManager.GetActiveScene().name);
        Assert.Equal("pause", uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame());
        // From the menu button the first cancel keeps the level and ok leaves for mainmenu, where
        // timeScale is back to 1.
        Assert.DoesNotContain("Error:", Play.Run("click " + UI + "ui-pause-panel/menu", "click " + UI + "ui-prompt-window/window/cancel", "click " + UI + "ui-prompt-window/window/ok", "wait 6"));
        Assert.Equal("mainmenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
    }
}
