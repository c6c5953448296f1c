/*
 * Checks the tutorial step, dialogues and level FSM scripting in level_1 and level_20. Start boots
 * the game and sets the profile's mode-prefixed TUTORIAL_SKIPPED flag before the level loads. It
 * then closes the briefing, clicks the world twice and returns the traced log of that start.
 * Locked treats a disabled Collider2D as a locked object. The tests drive input with Play.Run,
 * then check time scale, panel visibility, service state and the order of logged events. Their
 * patterns use (.|\n)* so that matches can span lines.
 */
using Game;
using Game.Classes;
using Game.Components;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    const string UI = "Kernel/UICanvas/";

    static string Start(bool skipped, string level = "level_1")
    {
        Play.Boot();
        var p = UserProfileManager.GetInstance().GetCurrentProfile(true);
        // The flag is set before the load, so the level starts with it: false gives the real
        // tutorial step, true the faked one.
        p.storage[p.MODE_PREFIX("TUTORIAL_SKIPPED")] = skipped;
        Play.Load(level);
        // The returned log covers only the briefing close, the two World clicks and two frames,
        // which is where the first tutorial step begins.
        return Play.Run("wait 1", "trace on", "click " + UI + "ui-briefing-panel/window/close", "wait 0.5", "click World", "click World", "frames 2", "trace off");
    }

    static bool Locked(string path)
    {
        return !Play.Find<Collider2D>(path).enabled;
    }

    [Fact]
    public void TutorialStepStopsTimeAndLocksAllButItsTargetUntilTheExpectedClick()
    {
        var o = Start(false);
        Assert.Contains("event LockScreenType1Event { tutorLockEnabled=True", o);
        // The real step freezes time.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Click the glowing stone to send a worker to it.", Play.Find<Text>(UI + "dialogues-panel/window-0/back/Text").text);
        // The rock is locked, while the target stays clickable and carries a helper arrow.
        Assert.True(Locked("World/rock_1"));
        Assert.False(Locked("World/tutorial/tutor_target"));
        Assert.True(uFrameKernel.Container.Resolve<HelperService>().arrowDictionary.ContainsKey("tutor_target"));
        // Clicking a locked object changes nothing: the black screen stays opaque and the tutorial
        // stays active.
        Play.Run("wait 1", "click World/rock_1");
        Assert.Equal(1f, Play.Find<SpriteRenderer>("World/tutorial/blackscreen").color.a);
        Assert.True(uFrameKernel.Container.Resolve<TutorialService>().TutorialActive());
        // Only the target click ends the step. It restores time, hides the dialogue, unlocks the
        // rock and clears the black screen.
        o = Play.Run("trace on", "click World/tutorial/tutor_target", "trace off", "wait 1");
        Assert.Contains("FSM FSMEntity: SKIP_TUTORIAL", o);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Player.Find(UI + "dialogues-panel").activeSelf);
        Assert.False(Locked("World/rock_1"));
        Assert.Equal(0f, Play.Find<SpriteRenderer>("World/tutorial/blackscreen").color.a);
    }

    [Fact]
    public void SkippedTutorialOnlyFakesTheStepAndAnyClickGoesOn()
    {
        var o = Start(true);
        Assert.Contains("event LockScreenFake", o);
        // A faked step does not stop time, show a dialogue or lock objects, yet it still reaches
        // SKIP_TUTORIAL afterwards.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Player.Find(UI + "dialogues-panel").activeSelf);
        Assert.False(Locked("World/rock_1"));
        Assert.Matches("LockScreenFake(.|\n)*FSM FSMEntity: SKIP_TUTORIAL", o);
    }

    [Fact]
    public void DialogueShowsItsNodesInTurnWithIconAndTextAndSpaceSkipsThem()
    {
        Start(true);
        var dialogues = uFrameKernel.Container.Resolve<DialogueService>();
        // The key names a dialogue whose first node shows one frame later, with its icon.
        dialogues.ShowDialogue("level_20.odin_defeated");
        Play.Run("frames 1");
        Assert.Equal("You have beaten me at my own game.", Play.Find<Text>(UI + "dialogues-panel/window-0/back/Text").text);
        Assert.Equal("odin", Play.Find<Image>(UI + "dialogues-panel/window-0/icon/Image").sprite.name);
        Assert.True(dialogues.InPause);
        // Clicking a node's window hides it and shows the next node in the other window, so
        // window-0 and window-1 take turns.
        Play.Run("click " + UI + "dialogues-panel/window-0/back");
        Assert.False(Player.Find(UI + "dialogues-panel/window-0").activeSelf);
        Assert.Equal("The gold is ours, brothers!", Play.Find<Text>(UI + "dialogues-panel/window-1/back/Text").text);
        // Space ends the rest of the dialogue at once. Afterwards no input frame is current, time
        // runs and the pause flag clears.
        Play.Run("key Space");
        Assert.False(Player.Find(UI + "dialogues-panel").activeSelf);
        Assert.Null(uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(dialogues.InPause);
    }

    [Fact]
    public void ADialogueAskedForWhileOneShowsWaitsItsTurnAndTimeRunsAgainAfterBoth()
    {
        Start(true);
        uFrameKernel.Instance.Publish(new ShowDialogueCmd { name = "level_1.intro" });
        // The second command arrives while the first dialogue is showing, so it waits until both
        // intro nodes have been clicked through.
        uFrameKernel.Instance.Publish(new ShowDialogueCmd { name = "level_20.odin_defeated" });
        Play.Run("frames 1");
        Assert.Equal("Brothers, the road to the village is blocked.", Play.Find<Text>(UI + "dialogues-panel/window-0/back/Text").text);
        Play.Run("click " + UI + "dialogues-panel/window-0/back");
        Assert.Equal("Then we clear it, Odin. Let's go!", Play.Find<Text>(UI + "dialogues-panel/window-1/back/Text").text);
        Play.Run("click " + UI + "dialogues-panel/window-1/back");
        Assert.Equal("You have beaten me at my own game.", Play.Find<Text>(UI + "dialogues-panel/window-0/back/Text").text);
        // Time stays stopped between the two dialogues and resumes only after the last node.
        Assert.Equal(0f, Time.timeScale);
        Play.Run("click " + UI + "dialogues-panel/window-0/back", "click " + UI + "dialogues-panel/window-1/back");
        Assert.False(Player.Find(UI + "dialogues-panel").activeSelf);
        Assert.Null(uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AfterTheStepTheFsmEnablesDisablesWalksActsLevelsUpAndPlaysTheCutscene()
    {
        Start(true);
        // The bridge starts disabled; 12 s after the step, the FSM has changed several objects.
        Assert.False(Play.Find<ResourceRepairable>("World/tutorial/bridge").isEnabled);
        var o = Play.Run("trace on", "wait 12", "trace off");
        Assert.True(Play.Find<ResourceMapEntity>("World/crate_1").isEnabled);
        Assert.False(Play.Find<ResourceMapEntity>("World/tutorial/tutor_target").isEnabled);
        // The npc must have walked to within 0.1 units of (2, -3).
        Assert.True(Vector2.Distance(new Vector2(2f, -3f), Player.Find("World/tutorial/npc").transform.position) < 0.1f);
        Assert.Equal(2f, Play.Find<Animator>("World/tutorial/npc").GetFloat("idle_idx"));
        Assert.Equal(1, Play.Find<ResourceRepairable>("World/tutorial/bridge").level);
        Assert.True(Player.Find("World/tutorial/bridge/states/state_1").activeSelf);
        // The cutscene shows, the flash plays, the cutscene hides and the portal task is reported,
        // in that order.
        Assert.Matches("ShowCutsceneCmd(.|\n)*fx-flash-big(.|\n)*HideCutsceneCmd(.|\n)*GoalEventCmd { ev=TASK_FINISHED, data=\\[portal\\] }", o);
        // The top cutscene bar ends at y 100 and the FSM rests in its done state.
        Assert.Equal(100f, Play.Find<RectTransform>(UI + "cutscene-top").anchoredPosition.y);
        Assert.Equal("done", Play.Find<PlayMakerFSM>("World/FSMEntity").ActiveStateName);
    }

    [Fact]
    public void LastLevelsPortalSceneHidesTheHeroesAndTellsItsOwnFsm()
    {
        Start(true, "level_20");
        var o = Play.Run("trace on", "wait 12", "trace off");
        // In level_20 the vanish effect belongs to the portal, whose own FSM receives the task
        // event before the cutscene hides.
        Assert.Matches("ShowCutsceneCmd(.|\n)*fx-vanish, owner=portal(.|\n)*FSM portal: ON_RESOURCE_TASK_FINISHED(.|\n)*HideCutsceneCmd(.|\n)*GoalEventCmd { ev=TASK_FINISHED, data=\\[portal\\] }", o);
        Assert.False(Play.Find<SpriteRenderer>("World/smallbrother").enabled);
        // Input stays enabled once the scene is over.
        Assert.True(uFrameKernel.Container.Resolve<InputService>().enabled);
    }

    [Fact]
    public void StartLetsHeroesWorkAfterTheTeleportAndTheFinalHoldsInputThenExitLoadsTheCutsceneScene()
    {
        var o = Start(true, "level_20");
        Assert.Contains("FSM FSMEntity: ON_GAME_STARTED", o);
        // The game start is logged first, and the teleport event follows within the next second.
        Assert.DoesNotContain("OnHeroesTeleported", o);
        Assert.Contains("event OnHeroesTeleported", Play.Run("trace on", "wait 1", "trace off"));
        Play.Run("console win");
        var input = uFrameKernel.Container.Resolve<InputService>();
        // Steps at most 600 frames waiting for the finalanima input frame, so the test cannot loop
        // forever if that frame never appears.
        for (int i = 0; i < 600 && input.GetCurrentFrame() != "finalanima"; i++)
        {
            Player.Frame();
        }
        Assert.True(Player.Find("World/FinalEntity/FxAnimate").activeSelf);
        // Within 2 s a path from the main building to the exit marker is requested, and the final
        // input frame is released.
        Assert.Contains("PathRequestEvent { from=mainbuilding, to=exitmarker", Play.Run("trace on", "wait 2", "trace off"));
        Assert.NotEqual("finalanima", input.GetCurrentFrame());
        Play.Run("wait 10");
        Assert.True(Player.Find(UI + "ui-win-panel").activeSelf);
        // Leaving through the win panel loads the comics_final scene within 6 s.
        Play.Run("click " + UI + "ui-win-panel/window/exit-map", "wait 6");
        Assert.Equal("comics_final", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PauseRestartFirstAsksToSkipTheTutorialWhoseYesMarksTheProfileAndLetsTimeRunAfterTheCancelledRestart()
    {
        Start(false);
        var input = uFrameKernel.Container.Resolve<InputService>();
        var p = UserProfileManager.GetInstance().GetCurrentProfile(true);
        // With the tutorial not skipped, restart first asks whether to skip it.
        Play.Run("key Escape", "click " + UI + "ui-pause-panel/restart");
        Assert.Equal("Skip the tutorial? It will not be shown again.", Play.Find<Text>(UI + "ui-prompt-window/window/list/Text").text);
        Play.Run("click " + UI + "ui-prompt-window/window/ok");
        // Yes stores the skipped flag under the mode prefix, and the restart question follows.
        Assert.True(p.GetStorageBool(p.MODE_PREFIX("TUTORIAL_SKIPPED")));
        Assert.Equal("Restart the level?", Play.Find<Text>(UI + "ui-prompt-window/window/list/Text").text);
        // Cancelling the restart returns to the pause frame, with time still stopped until Escape.
        Play.Run("click " + UI + "ui-prompt-window/window/cancel", "wait 1");
        Assert.Equal("pause", input.GetCurrentFrame());
        Assert.Equal(0f, Time.timeScale);
        Play.Run("key Escape");
        Assert.Equal(1f, Time.timeScale);
        // Marking the tutorial skipped also ends the running step.
        Assert.False(uFrameKernel.Container.Resolve<TutorialService>().TutorialActive());
        // The restart goes through this time and the level reloads. Because the profile now holds
        // the flag, the new start fakes its step.
        Play.Run("key Escape", "click " + UI + "ui-pause-panel/restart", "click " + UI + "ui-prompt-window/window/cancel", "click " + UI + "ui-prompt-window/window/ok", "wait 6");
        var o = Play.Run("trace on", "click " + UI + "ui-briefing-panel/window/close", "wait 0.5", "click World", "click World", "frames 2", "trace off");
        Assert.Contains("event LockScreenFake", o);
    }
}
