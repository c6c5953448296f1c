/*
 * Drives the in-game debug console through Play.Run command strings and checks what each command
 * changes: the engine time scale, resource caps, path blocking, profile flags, the UI canvas and
 * the bot. Each test loads a scene first. StartLevel brings level_1 to a playable state by closing
 * the briefing and clicking through the tutorial. Time.timeScale, DebugService.ignorepath and
 * profile flags outlive a scene load, so the tests that change them set them back in finally
 * blocks or toggle them off again.
 */
using Game;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using Xunit;

public class ConsoleTests
{
    /// <summary>
    /// The clicks only work in this order: wait 1 lets the scene settle, then close the briefing
    /// window, click the world, and click the tutorial target.
    /// </summary>
    static void StartLevel()
    {
        Play.Load("level_1");
        Play.Run("wait 1", "click Kernel/UICanvas/ui-briefing-panel/window/close", "click World", "click World/tutorial/tutor_target");
    }

    /// <summary>
    /// This looks the manager up in the kernel container on every call instead of caching it, so
    /// calls made after a scene load get whatever the container holds at that moment.
    /// </summary>
    static ResourceManager Resources()
    {
        return uFrameKernel.Container.Resolve<ResourceManager>();
    }

    [Fact]
    public void SetSpeedAndMaxResourcesWorkAndWrongArgumentsPrintTheCommandsError()
    {
        StartLevel();
        try
        {
            // The test expects ai true to run the game at speed 5. Turning ai off is followed
            // straight away by setspeed 3, so the next check sees only the value that setspeed
            // set.
            Play.Run("console ai true");
            Assert.Equal(5f, Time.timeScale);
            Play.Run("console ai false", "console setspeed 3");
            Assert.Equal(3f, Time.timeScale);
            // All five bad commands run in one call and their combined output is searched for each
            // message. The speed must still be 3 afterwards, so a command that fails to parse
            // changes nothing.
            var output = Play.Run("console setspeed fast", "console setspeed", "console ai", "console ai maybe", "console nosuch");
            Assert.Equal(3f, Time.timeScale);
            foreach (var error in new[] { "Error to parse [multiplier]: fast", "Usage: setspeed", "Require argument [flag]", "Error to parse [flag]: maybe", "Unknown command: nosuch" })
            {
                Assert.Contains(error, output);
            }
            // Wood starts below its cap, so the later true check shows that maxresources filled
            // it. Mana is checked too.
            Assert.False(Resources().IsMaxResource(Resource.eType.WOOD));
            Play.Run("console maxresources");
            Assert.True(Resources().IsMaxResource(Resource.eType.WOOD) && Resources().IsMaxResource(Resource.eType.MANA));
        }
        finally
        {
            // timeScale is engine-wide and survives scene loads. Resetting it here keeps a failed
            // assertion from changing the speed of later tests.
            Time.timeScale = 1f;
        }
    }

    [Fact]
    public void CheatFillsTheResourcesAndLetsPathsThroughObstacles()
    {
        StartLevel();
        var chest = Play.Find<ResourceMapEntity>("World/chest_1");
        var tasks = uFrameKernel.Container.Resolve<TaskService>();
        try
        {
            // The path to chest_1 is blocked before the command. After cheat the same path query
            // must come back unblocked.
            Assert.True(tasks.GetPathToTarget(chest).IsBlocked());
            Play.Run("console cheat");
            Assert.True(DebugService.ignorepath && Resources().IsMaxResource(Resource.eType.FOOD));
            Assert.False(tasks.GetPathToTarget(chest).IsBlocked());
        }
        finally
        {
            // ignorepath is a static flag, so it is cleared even when an assertion fails.
            DebugService.ignorepath = false;
        }
    }

    [Fact]
    public void BonusLevelActiveAndOpenMapToggleTheProfileFlagsTheMenuAndMapRead()
    {
        Play.Load("mainmenu");
        var profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
        // A chapter not won (no level_21 key, which the map reads) and the bonus off, whatever earlier tests played.
        profile.storage.Remove(profile.MODE_PREFIX("level_21_avalible"));
        profile.storage.Remove(profile.MODE_PREFIX("bonuslevelactive"));
        try
        {
            // Both commands are toggles. This pair turns the flags on, and the same pair in the
            // finally block turns them off again, which the last assertion checks.
            Play.Run("console bonuslevelactive", "console openmap");
            Assert.True(profile.GetStorageObject<bool>(profile.MODE_PREFIX("bonuslevelactive")));
            Play.Load("map");
            // With the level_21 key removed, the level_3 button being available can only come from
            // openmap.
            Assert.True(Play.Find<Assets.Game.Components.UILevelMapButton>("Kernel/map/scroll/content/level_3").isAvailable);
        }
        finally
        {
            Play.Run("console bonuslevelactive", "console openmap");
        }
        Assert.False(profile.GetStorageObject<bool>(profile.MODE_PREFIX("bonuslevelactive")) || profile.GetStorageObject<bool>(profile.MODE_PREFIX("openmap")));
    }

    [Fact]
    public void GuiAndWinCommandsReachTheLoadedLevelAndLoseEndsItWithNoStar()
    {
        StartLevel();
        // The canvas is found once and reused: hide_gui sets its alpha to 0 and show_gui sets it
        // back to 1.
        var canvas = Play.Find<CanvasGroup>("Kernel/UICanvas");
        Play.Run("console hide_gui");
        Assert.Equal(0f, canvas.alpha);
        // lose still opens the win panel, but with its first star off. wait 3 gives the panel time
        // to appear.
        Play.Run("console show_gui", "console lose", "wait 3");
        Assert.Equal(1f, canvas.alpha);
        Assert.True(Player.Find("Kernel/UICanvas/ui-win-panel").activeSelf);
        Assert.False(Player.Find("Kernel/UICanvas/ui-win-panel/window/star1").activeSelf);
        Play.Load("mahjong_1");
        // trace records output while win runs in mahjong_1. The levelNameBegin=mahjong_ line and
        // the alpha of 0 show that the commands reached the newly loaded scene.
        var output = Play.Run("frames 2", "console hide_gui", "trace on", "console win", "wait 2", "trace off");
        Assert.Equal(0f, Play.Find<CanvasGroup>("Kernel/UICanvas").alpha);
        Assert.Contains("levelNameBegin=mahjong_", output);
    }

    [Fact]
    public void TheBotPlaysTheLevelToItsWinPanelAndThenStops()
    {
        Play.Load("level_1");
        try
        {
            // With ai on, the level is expected to open on the ui-start-panel input frame at speed
            // 5. frames 2 lets the input frame update before it is read.
            Play.Run("wait 1", "console ai true", "frames 2");
            Assert.Equal("ui-start-panel", uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame());
            Assert.Equal(5f, Time.timeScale);
            var win = Player.Find("Kernel/UICanvas/ui-win-panel");
            Play.Run("click World");
            // This polls one second of game time at a time, for at most 90 steps, and stops as
            // soon as the win panel is active.
            for (int i = 0; i < 90 && !win.activeSelf; i++)
            {
                Play.Run("wait 1");
            }
            Assert.True(win.activeSelf);
            Play.Run("frames 2");
            Assert.Equal("ui-win-panel", uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame());
            // Once the bot has won, it is expected to bring the speed back to 1 and leave input on
            // the win panel's frame.
            Assert.Equal(1f, Time.timeScale);
        }
        finally
        {
            Time.timeScale = 1f;
        }
    }
}
