/*
 * Drives the level map scene with a challenge-mode profile and the player's commands. It checks
 * the stars shown, which levels and mini game are open, the road that plays before the next open
 * level is selected, and the hints on locked levels. It also covers the bonus chapter flag after a
 * chapter's last level, a latest level with no button, and the way back to the main menu. Map
 * writes the profile keys, then boots the game if needed and loads the map, so it runs first in
 * each test.
 */
using System.Linq;
using Assets.Game.Components;
using Game;
using Game.Classes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
    /// <summary>
    /// Path of the scroll content that holds the level buttons; Button and the click commands
    /// append a child name such as level_2.
    /// </summary>
    const string Content = "Kernel/map/scroll/content/";

    // A profile where level 1 (or the given level; 0: none yet) was played last, with the given stars, and level 2 open or not.
    static void Map(int stars, bool level2, int latest = 1)
    {
        Play.Boot();
        var p = UserProfileManager.GetInstance().GetCurrentProfile(true);
        p.SetGameMode(eGameMode.CHALLENGE);
        // Every key goes through MODE_PREFIX, so it lands in the storage of the challenge mode set
        // on the line above.
        p.storage[p.MODE_PREFIX("level_1_best_stars")] = stars;
        p.storage[p.MODE_PREFIX("level_2_avalible")] = level2;
        p.storage[p.MODE_PREFIX("mahjong__1_avalible")] = false;
        p.storage[p.MODE_PREFIX("openmap")] = false;
        p.storage[p.MODE_PREFIX("latest_level")] = latest;
        p.storage[p.MODE_PREFIX("islastbonuslevel")] = false;
        // The storage is filled before the scene loads, and two frames run after it so the buttons
        // have their states before the test reads them.
        Play.Load("map");
        Play.Run("frames 2");
    }

    static UILevelMapButton Button(string name)
    {
        return Play.Find<UILevelMapButton>(Content + name);
    }

    [Fact]
    public void MapShowsStarsOpensTheNextLevelAndTheMiniGameAndPlaysTheSelectedLevel()
    {
        Map(2, true);
        Assert.Equal(2, Button("level_1").starImages.Count(i => i.enabled));
        Assert.True(Button("level_2").isAvailable);
        Assert.Equal("level-on", Play.Find<Image>(Content + "level_2").sprite.name);
        Assert.True(Button("mahjong_1").isAvailable);
        Assert.True(Player.Find(Content + "road").activeSelf);
        // The road shows when the map opens and is gone after four seconds; only then is level 2,
        // the next open level, selected.
        Play.Run("wait 4");
        Assert.False(Player.Find(Content + "road").activeSelf);
        Assert.True(Button("level_2").isSelected);
        // Clicking level 1 and then Play starts level 1, not the selected level 2.
        Play.Run("click " + Content + "level_1", "click Kernel/map/Play", "wait 6");
        Assert.Equal("level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LockedLevelsShowAHintAndIgnoreClicksAndADoubleClickPlays()
    {
        Map(0, false);
        var level2 = Button("level_2");
        Assert.False(level2.isAvailable);
        Assert.False(Button("mahjong_1").isAvailable);
        Assert.True(Button("level_1").isSelected);
        Play.Run("hover " + Content + "level_2");
        Assert.Equal("Finish level 1 to open this level.", Play.Find<Text>("Kernel/map/level-hint/text").text);
        Play.Run("hover Kernel/map/Play");
        Assert.False(Player.Find("Kernel/map/level-hint").activeSelf);
        // Two clicks on a locked level leave it unselected, while the same double click on level 1
        // below loads it without the Play button.
        Play.Run("click " + Content + "level_2", "click " + Content + "level_2");
        Assert.False(level2.isSelected);
        Play.Run("click " + Content + "level_1", "click " + Content + "level_1", "wait 6");
        Assert.Equal("level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WinningTheChaptersLastLevelUnlocksTheBonusChapterOnTheMap()
    {
        var p = LevelFlowTests.Profile();
        // Removing both keys makes the map start with the bonus chapter inactive, which the first
        // assertion checks before level 20 is won.
        p.storage.Remove(p.MODE_PREFIX("level_21_avalible"));
        p.storage.Remove(p.MODE_PREFIX("bonuslevelactive"));
        Play.Load("map");
        Play.Run("frames 2");
        Assert.False(p.GetStorageBool(p.MODE_PREFIX("bonuslevelactive")));
        Play.Load("level_20");
        // The briefing panel is closed before the console win command, and the wait for the win
        // panel lets the win be handled before the map is loaded again.
        Play.Run("wait 1", "click Kernel/UICanvas/ui-briefing-panel/window/close", "console win");
        Play.Until(() => Player.Find("Kernel/UICanvas/ui-win-panel").activeSelf);
        Play.Load("map");
        Play.Run("frames 2");
        Assert.True(p.GetStorageBool(p.MODE_PREFIX("bonuslevelactive")));
    }

    [Fact]
    public void WithNoButtonForTheLatestLevelTheMapStillScrolls()
    {
        // Latest level 0 has no button on the map; the road still goes away and scrolling stays
        // on.
        Map(0, false, 0);
        Play.Run("wait 4");
        Assert.False(Player.Find(Content + "road").activeSelf);
        Assert.True(Play.Find<ScrollRect>("Kernel/map/scroll").enabled);
    }

    [Fact]
    public void MainMenuGoesBack()
    {
        Map(0, false);
        Play.Run("click Kernel/map/MainMenu", "wait 6");
        Assert.Equal("mainmenu", SceneManager.GetActiveScene().name);
    }
}
