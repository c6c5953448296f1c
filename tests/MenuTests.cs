/*
 * Checks the main menu scene: its buttons and windows, creating, picking and deleting profiles,
 * and the save files on disk with how damaged ones are reported. It also covers the difficulty
 * toggles, the options window with its sound, resolution and fullscreen rules, and the chapter
 * window with its locked bonus chapter. Each test gets a new config folder through XDG_CONFIG_HOME
 * and an empty profile table. Restart drops the profile manager and loads the menu again, so the
 * game starts as it would from what was saved. Dispose puts back the folder, manager, table, quit
 * flag, screen size and options for the tests that follow.
 */
using System;
using System.Collections;
using System.IO;
using Game.Classes;
using Game.Components;
using Game.Services;
using Game.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Each test starts in the main menu with a fresh save folder and puts the shared profile state back afterwards.
public class MenuTests : IDisposable
{
    /// <summary>
    /// Prefix of the menu canvas; Shown, Text and the asserts add window paths to it.
    /// </summary>
    const string C = "Canvas/";
    /// <summary>
    /// Config folder in use before this test, put back in Dispose.
    /// </summary>
    readonly string home = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    /// <summary>
    /// The profile manager and table are static and shared with other test classes, so they are
    /// kept here because Restart replaces both.
    /// </summary>
    readonly UserProfileManager manager;
    readonly Hashtable storage;

    public MenuTests()
    {
        Play.Boot();
        manager = UserProfileManager.GetInstance();
        storage = UserProfileManager.storage;
        // A new folder for each test, so profiles and settings saved by one test never load in
        // another.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "menu-" + Guid.NewGuid()));
        Restart();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        UserProfileManager.instance = manager;
        UserProfileManager.storage = storage;
        Player.QuitRequested = false;
        Player.SetScreen(1024, 768);
        // Reloads the options from the restored folder, because several tests change and apply
        // them.
        OptionsManager.LoadOptions();
    }

    static void Restart()
    {
        // Clearing the instance and the table makes the menu build its profiles again from the
        // files in the folder, as on a fresh start.
        UserProfileManager.instance = null;
        UserProfileManager.storage = new Hashtable();
        Play.Load("mainmenu");
        Player.Frame();
    }

    static bool Shown(string path)
    {
        // Uses activeInHierarchy, so a window counts as shown only when all its parents are active
        // as well.
        return Player.Find(C + path).activeInHierarchy;
    }

    static string Text(string window)
    {
        // Reads the message line of a window such as Prompt, Message or SavePanel.
        return Play.Find<Text>(C + window + "/window/list/Text").text;
    }

    static UserProfile Current
    {
        // The profile selected now, read through the current manager, which is a new one after
        // each Restart.
        get { return UserProfileManager.instance.GetCurrentProfile(false); }
    }

    [Fact]
    public void MenuButtonsOpenTheirWindowsAndExitQuitsAfterThePrompt()
    {
        // All five buttons are clicked before any check, so their windows are open together; the
        // Exit prompt is then answered once with cancel and once with ok.
        Play.Run("click Canvas/buttons/Options", "click Canvas/buttons/Difficulty", "click Canvas/buttons/SelectCredits", "click Canvas/buttons/Achievements", "click Canvas/buttons/Exit");
        Assert.True(Shown("Options") && Shown("ModeSelect") && Shown("SelectChapter") && Shown("Achievements") && Shown("Prompt"));
        Assert.Equal("Do you really want to quit?", Text("Prompt"));
        Play.Run("click Canvas/Prompt/window/cancel", "wait 0.5");
        Assert.False(Player.QuitRequested || Shown("Prompt"));
        Play.Run("click Canvas/buttons/Exit", "click Canvas/Prompt/window/ok");
        Assert.True(Player.QuitRequested);
    }

    [Theory]
    [InlineData("LoadLevel", "map", false)]
    [InlineData("LoadBonusLevel", "bonusmap", true)]
    [InlineData("Credits", "titles", null)]
    public void SceneButtonsLoadTheirScenesThroughThePreloader(string button, string scene, bool? bonus)
    {
        // The profile is taken before the click, so the flag is read on the profile that was
        // current when the scene changed.
        var profile = Current;
        Play.Run("click Canvas/buttons/" + button, "wait 10");
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        // Credits never set the flag, so the key is missing and the cast gives null; the two map
        // buttons store false and true.
        Assert.Equal(bonus, (bool?)profile.storage[profile.MODE_PREFIX("islastbonuslevel")]);
    }

    [Fact]
    public void ProfilesAreCheckedCreatedPickedAndDeleted()
    {
        // A fresh folder starts with one profile named Player.
        Assert.Equal("Player", Play.Find<Text>(C + "profile/name").text);
        // A name made only of spaces is refused as empty.
        Play.Run("click Canvas/profile/change", "click Canvas/ProfileSelect/window/create", "type Canvas/ProfileCreate/window/InputField   ", "click Canvas/ProfileCreate/window/create");
        Assert.Equal("Please enter a name for the profile.", Text("Message"));
        // This name counts as already taken by the Player profile.
        Play.Run("type Canvas/ProfileCreate/window/InputField Рlауеr", "click Canvas/ProfileCreate/window/create");
        Assert.Equal("A profile with this name already exists.", Text("Message"));
        // Spaces around a name are trimmed, so " Anna " is stored as "Anna", and creating it opens
        // the difficulty window and closes the profile windows.
        Play.Run("type Canvas/ProfileCreate/window/InputField  Anna ", "click Canvas/ProfileCreate/window/create", "wait 0.5");
        Assert.Equal("Anna", Current.name);
        Assert.True(Shown("ModeSelect") && !Shown("ProfileCreate") && !Shown("ProfileSelect"));
        // slot0 holds Player; hovering it and pressing the mouse button picks it before Select.
        Play.Run("click Canvas/profile/change", "hover Canvas/ProfileSelect/window/list/content/slot0", "key Mouse0", "click Canvas/ProfileSelect/window/select", "wait 0.5");
        Assert.Equal("Player", Play.Find<Text>(C + "profile/name").text);
        // Remove deletes the current profile, which is Player here, after the prompt, and the
        // other profile, Anna, becomes selected.
        Play.Run("click Canvas/profile/change", "click Canvas/ProfileSelect/window/remove");
        Assert.Equal("Delete this profile?", Text("Prompt"));
        Play.Run("click Canvas/Prompt/window/ok");
        Assert.Equal(new[] { "Anna" }, Array.ConvertAll(UserProfileManager.instance.profiles, p => p.name));
        Assert.True(Current.selected);
        // Deleting the last profile leaves the create window open with no cancel button, so a new
        // name has to be given.
        Play.Run("wait 0.5", "click Canvas/ProfileSelect/window/remove", "click Canvas/Prompt/window/ok");
        Assert.Empty(UserProfileManager.instance.profiles);
        Assert.True(Shown("ProfileCreate") && !Player.Find(C + "ProfileCreate/window/cancel").activeSelf);
    }

    [Fact]
    public void AnEleventhProfileIsRefused()
    {
        // Nine profiles beside the default Player make ten, so the next one would be the eleventh.
        for (int i = 1; i < 10; i++)
        {
            UserProfileManager.instance.CreateProfile("P" + i);
        }
        Play.Run("click Canvas/profile/change", "click Canvas/ProfileSelect/window/create");
        Assert.False(Shown("ProfileCreate") || Play.Find<Button>(C + "ProfileSelect/window/create").interactable);
        // The create button is disabled, so OnCreate is called directly; it must still refuse with
        // a message and keep the create window closed.
        UIProfileSelectWindow.instance.OnCreate();
        Assert.Equal("No more profiles can be created.", Text("Message"));
        Assert.False(Shown("ProfileCreate"));
    }

    [Fact]
    public void ProfilesSurviveARestartAndDamagedFilesAreReportedOneAfterAnother()
    {
        Play.Run("click Canvas/profile/change", "click Canvas/ProfileSelect/window/create", "type Canvas/ProfileCreate/window/InputField Anna", "click Canvas/ProfileCreate/window/create");
        // A stored value and a Save before Restart show that the profile folder is read back on
        // start.
        Current.storage["x"] = 5;
        UserProfileManager.instance.Save();
        Restart();
        Assert.Equal("Anna", Play.Find<Text>(C + "profile/name").text);
        Assert.Equal(5, Current.GetStorageInt("x"));
        // No default profile was made on the restart, and no error panel came up.
        Assert.False(UserProfileManager.instance.CreatedDefaultProfile || Shown("SavePanel"));
        foreach (var p in UserProfileManager.instance.profiles)
        {
            // Every profile file is overwritten with text that is not a valid save.
            File.WriteAllText(p.GetDirectory() + "profile.dat", "damaged");
        }
        Restart();
        // Each damaged profile gets its own panel, Anna first, and the next panel comes only after
        // ok.
        Assert.Equal("The profile \"Anna\" is damaged and has been reset.", Text("SavePanel"));
        Play.Run("click Canvas/SavePanel/window/ok");
        Assert.Equal("The profile \"Player\" is damaged and has been reset.", Text("SavePanel"));
        Play.Run("click Canvas/SavePanel/window/ok");
        Assert.False(Shown("SavePanel"));
        // A damaged profile list is reported with its own message.
        File.WriteAllText(UserProfileManager.GetSaveDirectory() + "profiles.dat", "damaged");
        Restart();
        Assert.Equal("The list of profiles is damaged and has been reset.", Text("SavePanel"));
    }

    [Fact]
    public void SaveFilesReadBackTheirScoresAndAFileHoldingAnotherTypeIsReportedDamaged()
    {
        // A ScoreData array and a float are saved to check that typed values come back through the
        // typed getters.
        Current.storage[Current.MODE_PREFIX("level_1")] = new[] { new Assets.Game.Services.ScoreData { starsCount = 3 } };
        Current.storage["volume"] = 0.5f;
        UserProfileManager.instance.Save();
        Restart();
        Assert.Equal(3, Current.GetStorageObject<Assets.Game.Services.ScoreData[]>(Current.MODE_PREFIX("level_1"))[0].starsCount);
        Assert.Equal(0.5f, Current.GetStorageFloat("volume"));
        // A readable file that holds a list of strings instead of the expected data counts as
        // damaged, and the reset profile keeps its name.
        BinarySerializer.Serialize(Current.GetDirectory() + "profile.dat", new System.Collections.Generic.List<string> { "Player" });
        Restart();
        Assert.Equal("The profile \"Player\" is damaged and has been reset.", Text("SavePanel"));
        Assert.Equal("Player", Current.name);
    }

    [Fact]
    public void ModeTogglesSetTheProfilesGameModeAndSaveIt()
    {
        // Challenge is the mode a new profile starts in.
        Play.Run("click Canvas/buttons/Difficulty");
        Assert.True(Play.Find<Toggle>(C + "ModeSelect/window/challenge").isOn);
        Play.Run("click Canvas/ModeSelect/window/relaxed", "click Canvas/ModeSelect/window/ok");
        Assert.False(Play.Find<Toggle>(C + "ModeSelect/window/challenge").isOn);
        Assert.Equal("The new difficulty applies from the next level.", Text("Message"));
        Assert.False(UserProfileManager.instance.CreatedDefaultProfile);
        // CreatedDefaultProfile is false, so the profile was saved, and after the restart the mode
        // is read from disk.
        Restart();
        Assert.Equal(eGameMode.RELAX, Current.GetGameMode());
        // MODE_PREFIX puts the mode in front of the key: in relaxed mode, latest_level becomes
        // GAMEMODE_2latest_level.
        Assert.Equal("GAMEMODE_2latest_level", Current.MODE_PREFIX("latest_level"));
    }

    [Fact]
    public void OptionsStartFromSettingsIniAndApplyOrDiscardTheirChanges()
    {
        // Loads the settings fresh, so the sliders start from the settings of this test's folder.
        OptionsManager.LoadOptions();
        Play.Run("click Canvas/buttons/Options", "click Canvas/Options/window/music", "key RightArrow");
        float db;
        SoundManager.GetInstance().musicMixer.audioMixer.GetFloat("MusicVolume", out db);
        // One RightArrow press leaves music at 80, and the mixer then reports -8 dB for it.
        Assert.Equal(80f, OptionsManager.MusicVolume);
        Assert.Equal(-8f, db, 3);
        Play.Run("click Canvas/Options/window/apply", "wait 0.5");
        // Apply writes settings.dat to the save folder as a Hashtable with keys such as
        // music_volume.
        var saved = (Hashtable)BinarySerializer.Deserialize(UserProfileManager.GetSaveDirectory() + "settings.dat");
        Assert.Equal(80f, saved["music_volume"]);
        Play.Run("click Canvas/buttons/Options", "click Canvas/Options/window/sfx", "key LeftArrow", "click Canvas/Options/window/tutorial", "click Canvas/Options/window/cursor");
        Assert.False(OptionsManager.Tutorial);
        // LeftArrow lowers sfx from 70 to 60, and the tutorial and cursor toggles flip as well.
        Assert.Equal(60f, OptionsManager.SFXVolume);
        // Discard brings back the values from before this window opened: tutorial on, system
        // cursor off and sfx at 70, while music keeps the 80 applied earlier.
        Play.Run("click Canvas/Options/window/discard");
        Assert.True(OptionsManager.Tutorial && !OptionsManager.SystemCursor);
        Assert.Equal(70f, OptionsManager.SFXVolume);
        Assert.Equal(80f, OptionsManager.MusicVolume);
    }

    [Fact]
    public void SoundTurnedOffAndOnAgainComesBackAtItsVolumesAndAChosenResolutionIsApplied()
    {
        OptionsManager.LoadOptions();
        var options = OptionsManager.GetPossibleOptions();
        var sound = Array.Find(options, o => o.info.Name == "SoundEnabled");
        var mixer = SoundManager.GetInstance().musicMixer.audioMixer;
        float music, sfx;
        // Turning sound off puts the music channel at -80 dB; turning it on again brings both
        // channels back to -17 dB.
        sound.SetValue("_OPTION_OFF");
        mixer.GetFloat("MusicVolume", out music);
        Assert.Equal(-80f, music);
        sound.SetValue("_OPTION_ON");
        mixer.GetFloat("MusicVolume", out music);
        mixer.GetFloat("SFXVolume", out sfx);
        Assert.Equal(-17f, music, 3);
        Assert.Equal(-17f, sfx, 3);
        Player.SetScreen(1920, 1080);
        // The screen is set to 1920x1080 first, and choosing 1600x900 then changes the screen size
        // to exactly that.
        Array.Find(options, o => o.info.Name == "Resolution").SetValue("1600x900");
        Assert.Equal(new[] { 1600, 900 }, new[] { Screen.width, Screen.height });
    }

    [Fact]
    public void TheLanguageOptionOffersTheTranslationsLanguages()
    {
        // The translations offer only English.
        Assert.Equal(new[] { "en" }, new LanguageOption("_OPTIONS_C_GAME", "_OPTION_LANGUAGE").GetPossibleValues());
    }

    [Fact]
    public void WindowedModeIsRefusedOnAScreenSmallerThanTheConfiguredWindow()
    {
        // At 1024x768, the size each test ends on, switching to windowed is refused: the toggle
        // stays on and a panel names the 1280x720 minimum.
        Play.Run("click Canvas/buttons/Options", "click Canvas/Options/window/fullscreen");
        Assert.True(OptionsManager.Fullscreen && Play.Find<Toggle>(C + "Options/window/fullscreen").isOn);
        Assert.Equal("Windowed mode needs a screen of at least 1280x720.", Text("SavePanel"));
        Player.SetScreen(1920, 1080);
        // With a 1920x1080 screen the same click goes windowed, and twenty frames let the window
        // take its 1280 width.
        Play.Run("click Canvas/SavePanel/window/ok", "click Canvas/Options/window/fullscreen", "frames 20");
        Assert.False(OptionsManager.Fullscreen || Screen.fullScreen);
        Assert.Equal(1280, Screen.width);
    }

    [Fact]
    public void FullscreenCanBeTurnedBackOnAfterTheScreenShrankBelowTheConfiguredWindow()
    {
        Player.SetScreen(1920, 1080);
        Play.Run("click Canvas/buttons/Options", "click Canvas/Options/window/fullscreen", "click Canvas/Options/window/apply", "wait 0.5");
        Assert.False(OptionsManager.Fullscreen);
        // The screen shrinks below the window size after windowed mode was applied; turning
        // fullscreen back on must still work.
        Player.SetScreen(1024, 768);
        Play.Run("click Canvas/buttons/Options", "click Canvas/Options/window/fullscreen", "frames 20");
        Assert.True(Play.Find<Toggle>(C + "Options/window/fullscreen").isOn);
        Assert.True(OptionsManager.Fullscreen && Screen.fullScreen);
    }

    [Fact]
    public void TheLockedBonusChapterCanBeClickedInAMenuWithoutASavePanel()
    {
        // With the SavePanel gone, the locked bonus chapter has no panel for its hint; the click
        // must print no error and leave the chapter window open.
        UnityEngine.Object.Destroy(Player.Find(C + "SavePanel"));
        // The first SelectCredits opens the difficulty window, then a message, and only then the
        // chapter window.
        Play.Run("click Canvas/buttons/SelectCredits", "click Canvas/ModeSelect/window/ok", "click Canvas/Message/window/ok");
        Assert.DoesNotContain("Error:", Play.Run("click Canvas/SelectChapter/window/bonus", "frames 2"));
        Assert.True(Shown("SelectChapter"));
    }

    [Fact]
    public void TheBonusChapterLoadsOnceAfterTheChapterWindowWasOpenedSeveralTimes()
    {
        Current.storage[Current.MODE_PREFIX("bonuslevelactive")] = true;
        Play.Run("click Canvas/buttons/SelectCredits", "click Canvas/ModeSelect/window/ok", "click Canvas/Message/window/ok", "click Canvas/SelectChapter/window/close", "wait 0.5");
        // The chapter window is opened three times before the bonus chapter is picked.
        Play.Run("click Canvas/buttons/SelectCredits", "click Canvas/SelectChapter/window/close", "wait 0.5", "click Canvas/buttons/SelectCredits");
        var output = Play.Run("click Canvas/SelectChapter/window/bonus");
        // A single "audio play assign" line shows that the bonus load ran once, not once for each
        // opening.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "audio play assign"));
    }

    [Fact]
    public void ChapterSelectHintsAtTheLockedBonusChapterUntilItIsActive()
    {
        Play.Run("click Canvas/buttons/SelectCredits");
        Assert.True(Shown("ModeSelect"));
        Play.Run("click Canvas/ModeSelect/window/ok", "click Canvas/Message/window/ok", "click Canvas/SelectChapter/window/bonus");
        Assert.Equal("Finish the chapter to unlock the bonus chapter.", Text("SavePanel"));
        Current.storage[Current.MODE_PREFIX("bonuslevelactive")] = true;
        // Once the bonus chapter is active, the second opening goes straight to the chapter
        // window, and choosing bonus sets the map name and the bonus flag.
        Play.Run("click Canvas/SavePanel/window/ok", "click Canvas/SelectChapter/window/close", "wait 0.5", "click Canvas/buttons/SelectCredits", "click Canvas/SelectChapter/window/bonus");
        Assert.False(Shown("ModeSelect") || Shown("SavePanel"));
        Assert.Equal("bonusmap", UiSelectChapter.instance.mapName);
        Assert.Equal(true, Current.storage[Current.MODE_PREFIX("islastbonuslevel")]);
    }
}
