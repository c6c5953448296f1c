/*
 * Checks spell points, the spell bar slots and the timed events of a started level_1. Start
 * applies a profile mode, closes the briefing and returns the SpellService. Slot reads the UI slot
 * at a zero-based index under the bar path; number keys are one higher, so Alpha2 targets slot-1.
 * The tests switch trace on around the steps of interest, then check the logs alongside slot
 * states, points and resources.
 */
using System.Text.RegularExpressions;
using Game;
using Game.Classes;
using Game.Components;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using Xunit;

public class SpellTests
{
    const string Bar = "Kernel/UICanvas/ui-spell-panel/spell-bar/";

    // Loads level_1 in the given mode, closes the briefing and starts the level.
    static SpellService Start(eGameMode mode = eGameMode.CHALLENGE)
    {
        LevelFlowTests.Profile(mode);
        Play.Load("level_1");
        Play.Run("wait 1", "click Kernel/UICanvas/ui-briefing-panel/window/close", "wait 0.5", "click World");
        return uFrameKernel.Container.Resolve<SpellService>();
    }

    static UISpellSlot Slot(int i)
    {
        return Play.Find<UISpellSlot>(Bar + "slot-" + i);
    }

    [Fact]
    public void PointsMakeASpellReadyAndItsSlotOrKeyRunsItForItsTime()
    {
        var spells = Start();
        var resources = uFrameKernel.Container.Resolve<ResourceManager>();
        // Ten seconds of play earn enough points for the first spell but not the second.
        Assert.Contains("FSM SpellService: AVAILABLE_GET_RESOURCES_SMALL", Play.Run("wait 10"));
        Assert.Equal(UISpellSlot.eState.AVAILABLE, Slot(0).state);
        Assert.Equal(UISpellSlot.eState.UNAVAILABLE, Slot(1).state);
        var wood = resources.GetCount(Resource.eType.WOOD);
        var output = Play.Run("trace on", "click " + Bar + "slot-0", "wait 1.5", "trace off");
        Assert.Contains("event StartSpellCmd { spellType=GET_RESOURCES_SMALL, index=0 }", output);
        Assert.Contains("audio play bonus_activate", output);
        Assert.Contains("event OnSpellStoppedEvent { spellType=GET_RESOURCES_SMALL }", output);
        // The small resource spell adds 3 wood and spends its points, so slot 0 turns unavailable
        // again.
        Assert.Equal(wood + 3, resources.GetCount(Resource.eType.WOOD));
        Assert.Equal(UISpellSlot.eState.UNAVAILABLE, Slot(0).state);

        // Full is called so that the second slot becomes ready.
        spells.Full();
        Play.Run("key Alpha2", "wait 5");
        Assert.Equal(UISpellSlot.eState.RUNNING, Slot(1).state);
        // A fill between 0.4 and 0.6 after 5 s, plus a stop within 10.5 s, puts the run time near
        // ten seconds. Afterwards the slot returns to AVAILABLE.
        Assert.InRange(Slot(1).active.fillAmount, 0.4f, 0.6f);
        Assert.Contains("OnSpellStoppedEvent { spellType=RUN_FAST }", Play.Run("trace on", "wait 5.5", "trace off"));
        Assert.Equal(UISpellSlot.eState.AVAILABLE, Slot(1).state);
    }

    [Fact]
    public void ASecondGameSceneLoadedSetsUpItsSpellsInPlaceOfTheFirstOnes()
    {
        Start();
        // A second Loaded event for the same GameScene must replace the spell setup rather than
        // add to it, so only one availability log appears.
        uFrameKernel.Instance.Publish(new SceneLoaderEvent { State = SceneState.Loaded, SceneRoot = Object.FindObjectOfType<GameScene>() });
        var output = Play.Run("wait 1", "click Kernel/UICanvas/ui-briefing-panel/window/close", "wait 0.5", "click World", "wait 10");
        Assert.Single(Regex.Matches(output, "AVAILABLE_GET_RESOURCES_SMALL"));
        Play.Run("click " + Bar + "slot-0", "wait 1.5");
        Assert.Equal(UISpellSlot.eState.UNAVAILABLE, Slot(0).state);
        // After one use, the spell must not turn ready again within 8 s.
        Assert.DoesNotContain("AVAILABLE_GET_RESOURCES_SMALL", Play.Run("wait 8"));
    }

    [Fact]
    public void SlotsThatAreNotReadyIgnoreClicksAndRelaxModeLeavesFreezeTimeOut()
    {
        var spells = Start(eGameMode.RELAX);
        try
        {
            // Relax mode hides the third slot.
            Assert.False(Player.Find(Bar + "slot-2").activeSelf);
            // Neither the click nor the key starts a spell whose slot is not ready.
            Play.Run("click " + Bar + "slot-1", "key Alpha2", "frames 2");
            Assert.False(spells.IsSpellRunning(eSpellType.RUN_FAST));
            spells.Full();
            Play.Run("key Alpha3", "frames 2");
            Assert.Equal(UISpellSlot.eState.AVAILABLE, Slot(1).state);
            // With only 5 points, the first slot reads UNAVAILABLE after one frame and a click
            // starts nothing.
            spells.Points = 5;
            Play.Run("frames 1", "click " + Bar + "slot-0", "frames 2");
            Assert.Equal(UISpellSlot.eState.UNAVAILABLE, Slot(0).state);
            Assert.Empty(spells.runningSpells);
        }
        finally
        {
            // Puts the current profile back into challenge mode, so later tests that use the
            // default mode start from it.
            UserProfileManager.GetInstance().GetCurrentProfile(true).SetGameMode(eGameMode.CHALLENGE);
        }
    }

    [Fact]
    public void ClickOnTheGoldenFishWhileItShowsSendsItsPointsToTheSpellBar()
    {
        var spells = Start();
        // Clicks on the fish before it shows raise no click event.
        Assert.DoesNotContain("CLICK_ON_GOLDFISH", Play.Run("trace on", "click World/goldfish", "trace off"));
        Assert.Contains("FSM goldfish: GOLDFISH_SHOW", Play.Run("wait 8.5"));
        Assert.True(Player.Find("World/goldfish/open").activeSelf);
        var points = spells.Points;
        var output = Play.Run("trace on", "click World/goldfish", "wait 1.5", "trace off");
        Assert.Contains("event PushPointsEvent { points=20 }", output);
        Assert.Contains("fxName=fx-gold-fish-ui", output);
        // Points keep accruing during the 1.5 s wait, so the total may exceed the added 20 by up
        // to 2.
        Assert.InRange(spells.Points, points + 20, points + 22);
        Assert.False(Player.Find("World/goldfish/open").activeSelf);
    }

    [Fact]
    public void SnowStormStartsAfterItsFirstTimeStopsAfterItsDurationAndComesBackWithinItsBounds()
    {
        Start();
        // No storm appears in the first 58 s. Between 58 and 62.5 s, the effect, the started state
        // and the start event with 3 taps must appear in that order.
        Assert.DoesNotContain("fx-blizzard-storm", Play.Run("trace on", "wait 58", "trace off"));
        var output = Play.Run("trace on", "wait 4.5", "trace off");
        Assert.Matches("fxName=fx-blizzard-storm(.|\n)*FSM StormService: STORM_STARTED(.|\n)*event StartSnowStormEvent { tapCount=3, type=snow }", output);
        Assert.Contains("FSM StormService: STORM_STOPPED", Play.Run("wait 20"));
        // The storm stops within 20 s, stays off for the next 57 s, then restarts within the
        // following 35 s.
        Assert.DoesNotContain("STORM_STARTED", Play.Run("wait 57"));
        Assert.Contains("FSM StormService: STORM_STARTED", Play.Run("wait 35"));
    }
}
