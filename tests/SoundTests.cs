/*
 * Checks the sound manager through the running game. Each test loads a scene with Play.Load and
 * advances it with Play.Run command strings. It then asserts on the live audio objects and on the
 * text log that Play.Run returns. The tests cover pooled one-shot and looping sounds, level music
 * playlists, timed ambience, the entity pool, pausing and the options volume sliders. Every test
 * loads its own scene first and only then reads the SoundManager singleton.
 */
using System.Text.RegularExpressions;
using Game;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using Xunit;

public class SoundTests
{
    /// <summary>
    /// Counts literal occurrences of line in output. Escaping stops dots or equals signs from
    /// acting as regex syntax, so Count("play birds\nplay birds", "play birds") gives 2.
    /// </summary>
    static int Count(string output, string line)
    {
        return Regex.Matches(output, Regex.Escape(line)).Count;
    }

    static void Level()
    {
        Time.timeScale = 1f;
        Play.Load("level_1");
    }

    [Fact]
    public void SoundPlaysOnAPooledSourceThatIsRecycledWhenDone()
    {
        Play.Load("mainmenu");
        var sm = SoundManager.GetInstance();
        var sound = sm.PlaySound("assign", false, -1, 0.4f);
        var source = sound.GetSource();
        Assert.True(source.isPlaying);
        Assert.Equal("assign", source.clip.name);
        Assert.Equal(0.4f, source.volume);
        Assert.Same(sm.sfxMixer, source.outputAudioMixerGroup);
        Assert.Same(sm.transform, sound.transform.parent);
        Assert.Contains(sound, sm.playingSounds);
        // The clip has to finish within 0.6 s. When it is done, it leaves playingSounds and
        // Unity's equality operator reports its destroyed object as null.
        Play.Run("wait 0.6");
        Assert.DoesNotContain(sound, sm.playingSounds);
        Assert.True(sound == null);
    }

    [Fact]
    public void LevelPlaylistStartsItsMusicOnAwake()
    {
        Play.Load("level_1");
        var sm = SoundManager.GetInstance();
        Assert.Equal(Scenes.Music, sm.tracks);
        Play.Run("frames 1");
        var music = sm.musicTrack.GetSource();
        Assert.True(music.isPlaying);
        // The expected volume depends on which playlist track started: a clip named
        // Scenes.Music[0] must play at 0.8, and one named Scenes.Music[1] at 0.6.
        Assert.Equal(new[] { 0.8f, 0.6f }[System.Array.IndexOf(Scenes.Music, music.clip.name)], music.volume);
        Assert.Same(sm.musicMixer, music.outputAudioMixerGroup);
    }

    [Fact]
    public void AmbienceWaitsItsDelayRepeatsAtItsIntervalAndStopsWhenTheLevelIsLost()
    {
        Play.Load("level_1");
        // Timeline after load: river starts within 0.9 s. Birds first play between 0.9 and 2.4 s,
        // stay silent up to 7.4 s, then play once more by 9.4 s, which bounds both the start delay
        // and the repeat interval.
        var start = Play.Run("wait 0.9");
        Assert.Contains("audio play river volume=0.3 SFX", start);
        Assert.Equal(0, Count(start, "play birds"));
        Assert.Equal(1, Count(Play.Run("wait 1.5"), "audio play birds volume=0.5"));
        Assert.Equal(0, Count(Play.Run("wait 5"), "play birds"));
        Assert.Equal(1, Count(Play.Run("wait 2"), "play birds"));
        // Losing the level must stop the repeating birds and remove the river loop from the
        // playing list.
        uFrameKernel.Instance.Publish(new LevelGameLose());
        var after = Play.Run("wait 8");
        Assert.DoesNotContain("play birds", after);
        Assert.DoesNotContain(SoundManager.GetInstance().playingSounds, s => s.GetSource().clip.name == "river");
    }

    [Fact]
    public void PoolServiceReusesReleasedEntitiesAndEmptiesWhenTheSceneUnloads()
    {
        Play.Load("level_1");
        Play.Run("frames 2");
        var pool = Play.Find<PoolService>("Kernel/PoolService");
        var prefab = Player.Prefab(new GameObject("test-mark"));
        pool.Register(prefab.AddComponent<Entity>());
        Assert.True(pool.Contains("test-mark"));
        var a = pool.Fetch("test-mark");
        // While nothing has been released, a second Fetch must build a new instance. Fetched
        // entities sit under a child of the pool named after the key.
        Assert.NotSame(a, pool.Fetch("test-mark"));
        Assert.Same(pool.transform.Find("test-mark"), a.transform.parent);
        // Release only deactivates the entity, and the next Fetch hands back that same object
        // reactivated.
        pool.Release(a);
        Assert.False(a.gameObject.activeSelf);
        Assert.Same(a, pool.Fetch("test-mark"));
        Assert.True(a.gameObject.activeSelf);
        // Switching to the main menu scene must clear the registration made during the level.
        Play.Run("scene mainmenu");
        Assert.False(pool.Contains("test-mark"));
    }

    [Fact]
    public void SoundsWaitWhileTheGameIsPausedAndTimedLoopsStopOnTime()
    {
        Play.Load("level_1");
        var sm = SoundManager.GetInstance();
        sm.StopMusic();
        Play.Run("frames 2");
        // A looping sound limited to 1 s of play; paused time must not count toward that limit.
        var loop = sm.PlaySound("assign", true, 1f);
        // Three paused seconds exceed the limit, yet the loop stays listed and the music source
        // keeps playing.
        Assert.Contains("audio pause assign", Play.Run("key Escape", "wait 3"));
        Assert.Contains(loop, sm.playingSounds);
        Assert.True(sm.musicTrack.GetSource().isPlaying);
        Assert.Contains("audio unpause assign", Play.Run("key Escape", "wait 0.5"));
        Assert.True(loop.GetSource().isPlaying);
        // The 0.5 s plus 0.6 s of unpaused play pass the 1 s limit, so the loop is destroyed.
        Play.Run("wait 0.6");
        Assert.True(loop == null);
    }

    [Fact]
    public void ANewPlaylistReplacesTheMusicTheSameOneKeepsItAndPausingMutesIt()
    {
        Play.Load("level_1");
        Play.Run("frames 2");
        var sm = SoundManager.GetInstance();
        var music = sm.musicTrack.GetSource();
        var clip = music.clip;
        // The same two tracks in another order with matching volumes must leave the current clip
        // unchanged.
        sm.PlayMusic(new[] { Scenes.Music[1], Scenes.Music[0] }, new[] { 0.6f, 0.8f });
        Play.Run("frames 2");
        Assert.Same(clip, music.clip);
        sm.PauseMusic();
        Play.Run("frames 2");
        Assert.True(music.mute);
        sm.UnPauseMusic();
        Assert.False(music.mute);
        Assert.True(music.isPlaying);
        sm.PlayMusic(new[] { "river" }, new[] { 0.2f });
        Assert.Contains("audio play river volume=0.2 Music", Play.Run("frames 1"));
        // The single-track playlist plays river exactly once more within the next 2.1 s.
        Assert.Equal(1, Count(Play.Run("wait 2.1"), "audio play river volume=0.2 Music"));
    }

    [Fact]
    public void LettingGoOfAVolumeSliderPlaysTheTestSoundAtThatVolume()
    {
        Play.Load("mainmenu");
        // Clicking the music slider counts as letting go of it. The test clip then plays at volume
        // 1 on the Music group, and the test mixer's volume parameter must equal the music one.
        var output = Play.Run("frames 2", "click Canvas/buttons/Options", "click Canvas/Options/window/music");
        Assert.Contains("audio play test volume=1 Music", output);
        var mixer = SoundManager.GetInstance().testMixer.audioMixer;
        float music, test;
        Assert.True(mixer.GetFloat("MusicVolume", out music));
        Assert.True(mixer.GetFloat("TestMusicVolume", out test));
        Assert.Equal(music, test);
    }
}
