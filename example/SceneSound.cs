// Sound: the clips the code names on the SoundManager prefab, and the level's music playlist, ambient sounds and pool holders.
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.Services;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Track names in playlist order. RegisterPrefabs creates a 10-second clip for each name, so
    /// adding a name here also gives it a clip.
    /// </summary>
    public static readonly string[] Music = { "level_theme_1", "level_theme_2" };

    static AudioClip Clip(string name, float seconds)
    {
        // Clips are mono at 44100 Hz, so 0.5 s gives 22050 samples and 10 s gives 441000.
        return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
    }

    static partial void RegisterPrefabs()
    {
        // Loads the prefab that Register added under this path before it called RegisterPrefabs.
        var sound = ((GameObject)Resources.Load("Services/SoundManager")).GetComponent<SoundManager>();
        var more = new[] { "ice_crash", "put_resource", "mahjong_shuffle", "fish_splash", "birds" }.Select(n => Clip(n, 0.5f))
            .Concat(Music.Select(n => Clip(n, 10))).Concat(new[] { Clip("menu_theme", 10), Clip("river", 2) });
        sound._clips = sound._clips.Concat(more).ToArray();
    }

    static partial void LevelSound(Level l)
    {
        // Starts the level's PoolService with an empty createdGameObjects list.
        Service<PoolService>(l).createdGameObjects = new List<GameObject>();
        Add<MusicPlaylist>(Obj("music", l.root.transform), m =>
        {
            m.tracks = Music;
            m.volume = new[] { 0.8f, 0.6f };
        });
        var ambience = Obj("ambience", l.world.transform).transform;
        Add<BackgroundAudio>(Obj("birds", ambience), a =>
        {
            // Names a clip that RegisterPrefabs appends to the SoundManager: 0.5 s for birds, and
            // 2 s for river below, which loops.
            a.audioName = "birds";
            a.delayMin = 1000;
            a.delayMax = 2000;
            a.interval = 6000;
            a.volume = 0.5f;
        });
        Add<BackgroundAudio>(Obj("river", ambience), a =>
        {
            a.audioName = "river";
            a.loop = true;
            a.volume = 0.3f;
        });
    }
}
