/*
 * Covers the screens around the levels: the extras window (music tracks, wallpapers, art, saving
 * files), achievements and their counting rules, the guide, the credits and the comic scenes.
 * Tests click paths under the W prefix, read labels through Text, and use wait steps to check
 * timed transitions. Scene reports the active scene's name, so a test can see where navigation
 * led.
 */
using System;
using System.IO;
using System.Linq;
using Game;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ExtrasTests
{
    /// <summary>
    /// Path prefix of the extras window, shared by most clicks and lookups below.
    /// </summary>
    const string W = "Canvas/Extras/window/";

    public ExtrasTests()
    {
        // xUnit builds a new instance for every test, so this reset runs before each one and
        // undoes pauses left by earlier tests.
        Time.timeScale = 1f;
    }

    static string Text(string path)
    {
        return Play.Find<Text>(path).text;
    }

    static string Scene()
    {
        return SceneManager.GetActiveScene().name;
    }

    [Fact]
    public void ExtrasListTracksPageImagesAndPauseGameMusicWhileATrackPlays()
    {
        Play.Load("mainmenu");
        // Menu music is started first so the test can see it muted while a track plays.
        SoundManager.GetInstance().PlayMusic(new[] { "menu" }, new[] { 1f });
        var music = SoundManager.GetInstance().musicTrack.GetSource();
        Play.Run("click Canvas/buttons/Extras", "click " + W + "music/list/track (1)", "wait 1");
        Assert.Equal("Main Theme", Text(W + "music/list/track/title"));
        Assert.Equal("Winter Village", Text(W + "music/list/track (1)/title"));
        var track = Play.Find<AudioSource>(W + "music/list/track (1)");
        Assert.True(track.isPlaying && music.mute);

        // switching to the wallpapers stops the playing track (not the one at the wallpaper's position) and resumes the music
        Play.Run("click " + W + "nav/ShowWallpapers", "wait 1");
        Assert.False(track.isPlaying || music.mute);
        Assert.Equal("1 / 3", Text(W + "wallpapers/counter"));
        Play.Run("click " + W + "wallpapers/next", "click " + W + "wallpapers/next");
        Assert.Equal("3 / 3", Text(W + "wallpapers/counter"));
        // The next button is hidden on the last page.
        Assert.False(Player.Find(W + "wallpapers/next").activeSelf);
        Play.Run("click " + W + "wallpapers/back", "click " + W + "nav/ShowArt");
        Assert.Equal("1 / 2", Text(W + "art/counter"));
    }

    [Fact]
    public void MutedMusicShowsTheVolumeOffBoxAndPlaysNoTrack()
    {
        Play.Load("mainmenu");
        // The option outlives the test, so it is saved here and restored in the finally block.
        var volume = OptionsManager.MusicVolume;
        OptionsManager.MusicVolume = 0;
        try
        {
            Play.Run("click Canvas/buttons/Extras", "click " + W + "music/list/track", "wait 1");
            Assert.Equal("The music is switched off in the options.", Text("Canvas/SavePanel/window/list/Text"));
            Assert.False(Play.Find<Toggle>(W + "music/list/track").isOn);
            Assert.False(Play.Find<AudioSource>(W + "music/list/track").isPlaying);
        }
        finally
        {
            OptionsManager.MusicVolume = volume;
        }
    }

    /// <summary>
    /// Reads the width and height from the PNG header as 16-bit big-endian values taken from the
    /// low halves of the 4-byte fields at offsets 16 and 20. For example, bytes 0x05 0x00 give
    /// 1280, and any size of 65536 or more would read wrong.
    /// </summary>
    static int[] PngSize(string file)
    {
        var b = File.ReadAllBytes(file);
        return new[] { b[18] << 8 | b[19], b[22] << 8 | b[23] };
    }

    [Fact]
    public void SavingWritesTheImageAtItsSizeOrResizedAndTheTrackAsWav()
    {
        // Each run gets a fresh folder, and XDG_PICTURES_DIR points the save there.
        var dir = Path.Combine(Path.GetTempPath(), "pictures-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", dir);
        Play.Load("mainmenu");
        Play.Run("click Canvas/buttons/Extras", "click " + W + "nav/ShowWallpapers", "click " + W + "wallpapers/save-max");
        // save-max writes the image at its own 16 × 10 size. save-min writes it resized to 1280 ×
        // 1024 under the same name.
        Assert.Equal(new[] { 16, 10 }, PngSize(Path.Combine(dir, "Fjord.jpg")));
        Assert.Equal("The file is saved in your Pictures folder.", Text("Canvas/SavePanel/window/list/Text"));
        Play.Run("click Canvas/SavePanel/window/ok", "click " + W + "wallpapers/save-min");
        Assert.Equal(new[] { 1280, 1024 }, PngSize(Path.Combine(dir, "Fjord.jpg")));

        Play.Run("click Canvas/SavePanel/window/ok", "click " + W + "nav/ShowMusic", "click " + W + "music/list/track (1)", "click " + W + "music/save");
        var wav = File.ReadAllBytes(Path.Combine(dir, "Winter Village.wav"));
        // A 44-byte WAV header plus 800 16-bit mono samples at 2 bytes each makes 1644 bytes. The
        // sample rate sits at offset 24 and the data length (1600) at offset 40, and at least one
        // sample must be nonzero.
        Assert.Equal(44 + 800 * 2, wav.Length);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal(8000, BitConverter.ToInt32(wav, 24));
        Assert.Equal(800 * 2, BitConverter.ToInt32(wav, 40));
        Assert.Contains(wav.Skip(44), b => b != 0);
        // Called directly with a new clip, it must return true and write a RIFF file into the same
        // folder.
        Assert.True(Game.Components.UiSaveFilePanel.SaveMusic(AudioClip.Create("clip", 800, 1, 8000, false), fileName: "clip"));
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(dir, "clip.wav")), 0, 4));
    }

    [Fact]
    public void AnAchievementCountedInALevelLightsItsTileInTheWindow()
    {
        var profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
        // The profile counter persists across tests, so it is read first. Idling in the guide for
        // 31 seconds must raise it by exactly one.
        var before = profile.GetCounter("SLEEP");
        Play.Load("guide");
        Play.Run("wait 31");
        Assert.Equal(before + 1, profile.GetCounter("SLEEP"));

        Play.Load("mainmenu");
        Play.Run("click Canvas/buttons/Achievements");
        Assert.Equal("Sleepyhead", Text("Canvas/Achievements/window/list/achievement/name"));
        Assert.Equal("sleepy", Play.Find<Image>("Canvas/Achievements/window/list/achievement/icon").sprite.name);
        // A lit tile is white and an unearned one gray.
        Assert.Equal(Color.white, Play.Find<Image>("Canvas/Achievements/window/list/achievement").color);
        Assert.Equal(Color.gray, Play.Find<Image>("Canvas/Achievements/window/list/achievement (2)").color);
    }

    [Fact]
    public void AchievementRulesCountMatchingEventsWithTimersAndResets()
    {
        Play.Load("guide");
        Play.Run("frames 2");
        var rules = uFrameKernel.Container.Resolve<AchievementService>();
        // NOT_WOOD starts at 5. Wood 10 counts for WOOD_BIG but 9 does not, and a further 12
        // brings WOOD_BIG_TWICE to 1 with a 60-second timer. A STONE event then raises NOT_WOOD to
        // 6 and resets WOOD_BIG to 0.
        Assert.Equal(5, rules.GetCount("NOT_WOOD"));
        rules.ProcessEvent("RESOURCE_COLLECTED", new object[] { "WOOD", 10 });
        rules.ProcessEvent("RESOURCE_COLLECTED", new object[] { "WOOD", 9 });
        Assert.Equal(1, rules.GetCount("WOOD_BIG"));
        rules.ProcessEvent("RESOURCE_COLLECTED", new object[] { "WOOD", 12 });
        Assert.Equal(1, rules.GetCount("WOOD_BIG_TWICE"));
        Assert.Equal(60, rules.GetTimerSeconds("WOOD_BIG_TWICE"));
        rules.ProcessEvent("RESOURCE_COLLECTED", new object[] { "STONE", 1 });
        Assert.Equal(6, rules.GetCount("NOT_WOOD"));
        Assert.Equal(0, rules.GetCount("WOOD_BIG"));
    }

    [Fact]
    public void GuideAfterTheMapOpensOnTheLevelsEntryPausesSelectsEachMapLevelAndClosesOnEsc()
    {
        Play.Load("map");
        // Opening the guide from the map must log no line containing Error:.
        var log = Play.Run("frames 2", "scene guide", "frames 2", "click Kernel/UICanvas/guide-button", "frames 2");
        const string G = "Kernel/UICanvas/Guide/window/";
        Assert.DoesNotContain("Error:", log);
        Assert.Equal("Build the sawmill first: wood comes faster.", Text(G + "info/text"));
        Assert.Equal("Level 3", Text(G + "levels/level (4)/label"));
        // The guide pauses by setting timeScale to 0 and opening the guide-pause frame. Escape
        // must undo both and hide the window.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("guide-pause", uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame());
        Play.Run("click " + G + "levels/level");
        Assert.Equal("Send workers to clear the path and gather wood.", Text(G + "info/text"));
        Assert.Equal("sg.map.level_1", Play.Find<Image>(G + "info/image").sprite.name);
        Play.Run("click " + G + "levels/level (5)");
        Assert.Equal("Level 4", Text(G + "levels/level (5)/label"));
        Assert.Equal("Keep gold for the last bet: Odin plays for all of it.", Text(G + "info/text"));
        Assert.Equal("sg.map.level_4", Play.Find<Image>(G + "info/image").sprite.name);
        Play.Run("key Escape", "wait 1");
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame());
        Assert.False(Player.Find("Kernel/UICanvas/Guide").activeSelf);
    }

    [Fact]
    public void CreditsRollTheTitlesAndGoBackOnAKey()
    {
        Play.Load("mainmenu");
        Play.Run("click Canvas/buttons/Credits", "wait 8");
        Assert.Equal("titles", Scene());
        var blocks = Player.Find("Canvas/scroll/content").transform;
        Assert.Equal(6, blocks.childCount);
        Assert.Equal("Erik Halvorsen\nIngrid Dahl", blocks.GetChild(1).Find("right").GetComponent<Text>().text);
        Play.Run("key Space", "wait 8");
        Assert.Equal("mainmenu", Scene());
    }

    [Fact]
    public void CreditsIgnoreKeysInTheFirstThreeSecondsAndEndAtTheBottom()
    {
        Play.Load("titles");
        // Space at 2 seconds is ignored. The scene is still titles at 65 seconds and has returned
        // to mainmenu by 77.
        Play.Run("wait 2", "key Space", "wait 8");
        Assert.Equal("titles", Scene());
        Play.Run("wait 55");
        Assert.Equal("titles", Scene());
        Play.Run("wait 12");
        Assert.Equal("mainmenu", Scene());
    }

    [Fact]
    public void ComicStepsPagesOnItsTimerOrAClickThenLoadsItsNextScene()
    {
        Play.Load("comics_intro");
        var comic = Play.Find<Game.Components.ComicsPlayer>("Comics");
        // A click two frames in leaves the comic on page 0, and a click one second later moves it
        // to page 1.
        Play.Run("frames 2", "click Comics");
        Assert.Equal(0, comic.currentIndex);
        Assert.Equal("Long ago, the brothers sailed north.", Text("Canvas/text"));
        Play.Run("wait 1", "click Comics");
        Assert.Equal(1, comic.currentIndex);
        Assert.Equal("The village was in ruins.", Text("Canvas/text"));
        // The timer alone turns to the third page within 4.1 seconds, and the scene ends on the
        // map 12 seconds later.
        Play.Run("wait 4.1");
        Assert.Equal("intro-3", Play.Find<Image>("Canvas/page").sprite.name);
        Play.Run("wait 12");
        Assert.Equal("map", Scene());
    }

    [Fact]
    public void FadeSwitcherFadesThreeSecondsBeforeTheComicEndsOrAtOnceOnSkip()
    {
        Play.Load("comics_final");
        var fade = Play.Find<Animator>("Canvas/fade");
        // Fading is still off at 5.9 seconds and on by 6.1.
        Play.Run("wait 5.9");
        Assert.False(fade.GetBool("Fading"));
        Play.Run("wait 0.2");
        Assert.True(fade.GetBool("Fading"));
        Play.Run("wait 10");
        Assert.Equal("titles", Scene());

        Play.Load("comics_final");
        // Skip starts the fade at once and still leads to titles.
        Play.Run("frames 2", "click Canvas/skip");
        Assert.True(Play.Find<Animator>("Canvas/fade").GetBool("Fading"));
        Play.Run("wait 10");
        Assert.Equal("titles", Scene());
    }
}
