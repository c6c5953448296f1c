/*
 * Checks the mahjong level: taking pairs of free chips, blocked or paused clicks, automatic and
 * manual shuffles, restart, win scoring and running out of time. Start loads mahjong_1, closes its
 * briefing, dismisses the start panel with a click on the camera and returns what was printed, so
 * the win test can search the whole run. Chips are addressed by layer path, and Selected and Gone
 * read a chip's Selection child and its active flag.
 */
using Assets.Game.Services;
using Game.Classes;
using UnityEngine;
using Xunit;

public class MahjongTests
{
    const string L0 = "Mahjong/layer_0/", L1 = "Mahjong/layer_1/";

    // Loads the mahjong level, closes its briefing and dismisses the start panel; returns what was printed.
    static string Start()
    {
        Play.Load("mahjong_1");
        return Play.Run("frames 2", "click Kernel/UICanvas/ui-briefing/close", "frames 10", "click Main Camera");
    }

    static bool Selected(string path)
    {
        return Player.Find(path + "/Selection").activeSelf;
    }

    static bool Gone(string path)
    {
        return !Player.Find(path).activeSelf;
    }

    [Fact]
    public void AFreePairOfOneTypeIsTakenByTwoClicks()
    {
        Start();
        // The first click selects a chip and plays chip_click; a second chip of the same type
        // takes both within a second.
        Assert.Contains("play chip_click", Play.Run("click " + L1 + "Q1"));
        Assert.True(Selected(L1 + "Q1"));
        Assert.Contains("play take_sheet", Play.Run("click " + L1 + "Q2", "wait 1"));
        Assert.True(Gone(L1 + "Q1") && Gone(L1 + "Q2"));
    }

    [Fact]
    public void BlockedPausedOrOtherTypeClicksTakeNothing()
    {
        Start();
        // P3 and P1 cannot be picked, and after Escape pauses the game a click on Q1 is ignored
        // too.
        var output = Play.Run("click " + L0 + "P3", "click " + L0 + "P1", "key Escape", "click " + L1 + "Q1");
        Assert.DoesNotContain("play chip_click", output);
        Assert.False(Selected(L0 + "P3") || Selected(L0 + "P1") || Selected(L1 + "Q1"));
        // After unpausing, Q1 and P6 differ in type, so neither is taken and Q1's selection is
        // dropped.
        Play.Run("key Escape", "click " + L1 + "Q1", "click " + L0 + "P6", "wait 1");
        Assert.False(Selected(L1 + "Q1") || Gone(L1 + "Q1") || Gone(L0 + "P6"));
    }

    [Fact]
    public void WithNoFreePairLeftTheBoardShufflesItselfAndTheButtonShufflesToo()
    {
        Start();
        // Once Q1/Q2 and P1/P6 are taken, no free pair is left, so the board shuffles itself and
        // plays chips_shuffle.
        var output = Play.Run("click " + L1 + "Q1", "click " + L1 + "Q2", "wait 1", "click " + L0 + "P1", "click " + L0 + "P6", "wait 1");
        Assert.Contains("play chips_shuffle", output);
        var p2 = Player.Find(L0 + "P2").GetComponent<MahjongChip>();
        var p5 = Player.Find(L0 + "P5").GetComponent<MahjongChip>();
        // At least one of P2 and P5 must have left the x value checked here.
        Assert.True(p2.x != -3 || p5.x != 3);
        var p3 = Player.Find(L0 + "P3").transform.position;
        // The shuffle button moves chips as well, here P3.
        Play.Run("click Kernel/UICanvas/mahjong-buttons/shuffle", "wait 1");
        Assert.NotEqual(p3, Player.Find(L0 + "P3").transform.position);
    }

    [Fact]
    public void RestartBringsEveryChipBackAndRestartsTheClock()
    {
        Start();
        Play.Run("click " + L1 + "Q1", "click " + L1 + "Q2", "wait 1", "click Kernel/UICanvas/mahjong-buttons/shuffle", "wait 5");
        var fill = Play.Find<UnityEngine.UI.Image>("Kernel/UICanvas/level-time-panel/fill");
        // After a pair, a shuffle and 5 seconds, the clock fill is under 0.96 and P1 has left x
        // -5.
        Assert.True(fill.fillAmount < 0.96f);
        Assert.NotEqual(-5, Player.Find(L0 + "P1").GetComponent<MahjongChip>().x);
        // Restart brings back the taken pair, returns P1 to local (-2.5, 2, 0), refills the clock
        // above 0.98 and lets chips be clicked again.
        Play.Run("click Kernel/UICanvas/mahjong-buttons/restart", "wait 2");
        Assert.False(Gone(L1 + "Q1") || Gone(L1 + "Q2"));
        Assert.Equal(new Vector3(-2.5f, 2f, 0f), Player.Find(L0 + "P1").transform.localPosition);
        Assert.True(fill.fillAmount > 0.98f);
        Assert.Contains("play chip_click", Play.Run("click " + L1 + "Q1"));
    }

    [Fact]
    public void ClearingTheBoardWinsAndStoresTheScoresUnderTheMahjongKeys()
    {
        // Three stars were won here before (level 1 has none): no second gold achievement.
        Play.Boot();
        var profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
        // The mahjong_ key keeps mahjong best stars apart from level_1_best_stars, which is set to
        // 0 here.
        profile.storage[profile.MODE_PREFIX(ScoreService.GetKeyBestStarsRecord(1, "mahjong_"))] = 3;
        profile.storage[profile.MODE_PREFIX("level_1_best_stars")] = 0;
        var output = Start();
        Assert.Equal("The Runestones", Play.Find<UnityEngine.UI.Text>("Kernel/UICanvas/ui-briefing/window/header_image/header_container/header_text").text);
        output += Play.Run("trace on", "click " + L1 + "Q1", "click " + L1 + "Q2", "wait 1", "click " + L0 + "P1", "click " + L0 + "P6", "wait 1");
        foreach (var pair in new[] { "P2 P4", "P3 P5", "P2 P4" })
        {
            output += Play.Run("click " + L0 + pair.Split(' ')[0], "click " + L0 + pair.Split(' ')[1], "wait 1");
        }
        output += Play.Run("wait 2", "trace off");
        Assert.Contains("play mahjong_win", output);
        Assert.Contains("event LevelGameWin", output);
        // Splitting on "chips_shuffle" gives one more part than it has occurrences, so the board
        // shuffled exactly once in the run.
        Assert.Equal(1, output.Split(new[] { "chips_shuffle" }, 0).Length - 1);
        Assert.True(Player.Find("Kernel/UICanvas/ui-win-panel").activeSelf && Player.Find("Kernel/UICanvas/ui-win-panel/star_3").activeSelf);
        // With 3 stars already stored for this record, winning again brings no gold achievement
        // and the record stays 3.
        Assert.DoesNotContain("LEVEL_GOLD_COMPLETE", output);
        Assert.Equal(3, profile.GetStorageInt(profile.MODE_PREFIX(ScoreService.GetKeyBestStarsRecord(1, "mahjong_"))));
    }

    [Fact]
    public void RunningOutOfTimeLosesEveryStar()
    {
        Start();
        // Speed 20 for 7 seconds runs the clock out quickly, and the lose panel opens.
        var output = Play.Run("trace on", "console setspeed 20", "wait 7", "console setspeed 1", "trace off");
        Assert.Contains("event LevelGameLose", output);
        Assert.True(Player.Find("Kernel/UICanvas/ui-lose-panel").activeSelf);
        // A win forced after the lose scores starsCount=0 and lights no star.
        output = Play.Run("trace on", "click Main Camera", "console win", "wait 2", "trace off");
        Assert.Contains("starsCount=0", output);
        Assert.False(Player.Find("Kernel/UICanvas/ui-win-panel/star_1").activeSelf);
    }
}
