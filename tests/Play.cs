// Starts the game for the tests through the example player's scene setups, and captures what it prints.
using System;
using System.IO;
using Game.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// All tests share this one game and its output, which is why the assembly runs them one at a time.
/// </summary>
public static class Play
{
    static readonly StringWriter output = new StringWriter();

    static Play()
    {
        // A fresh config folder for every run, so profiles and settings saved by earlier runs
        // never carry over.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
        // Climbs to the folder holding Game.slnx, so relative asset paths resolve the same from
        // any start folder.
        while (!File.Exists("Game.slnx"))
        {
            Directory.SetCurrentDirectory("..");
        }
        // Everything the game prints goes into `output`, which Run slices per call.
        Console.SetOut(output);
        // A fixed seed makes random tints, scales and timings repeat from run to run.
        UnityEngine.Random.InitState(1);
        Scenes.Register();
    }

    public static Sprite SplashSprite;

    // Boots through splash and init to the main menu, once per test run.
    public static void Boot()
    {
        // PreloaderService.instance is set once init has run, so later calls skip the boot.
        if (PreloaderService.instance == null)
        {
            SceneManager.LoadScene("splash");
            Player.Frame();
            Player.Frame();
            // The splash image is read after two frames, before Run(10) moves on to the menu.
            SplashSprite = GameObject.Find("splash").GetComponent<UnityEngine.UI.Image>().sprite;
            Player.Run(10);
        }
    }

    // Loads a scene as the player's `scene` command does, with no scene change of an earlier test still under way.
    public static void Load(string scene)
    {
        Boot();
        // Stops any scene change an earlier test left running, so it cannot replace the scene
        // loaded here.
        PreloaderService.instance.StopAllCoroutines();
        Time.timeScale = 1;
        SceneManager.LoadScene(scene);
        Player.Frame();
    }

    // Runs the player's commands and returns what the game printed meanwhile.
    public static string Run(params string[] commands)
    {
        Boot();
        // `output` is never cleared. Only the text after this offset is returned.
        var start = output.GetStringBuilder().Length;
        foreach (var c in commands)
        {
            Program.Run(c);
        }
        return output.ToString().Substring(start);
    }

    // Runs frames until done() holds, for at most the given seconds of game time.
    public static void Until(Func<bool> done, float seconds = 30)
    {
        // Counts 30 frames per second, so the default 30 seconds allows 900 frames.
        for (int i = 0; i < seconds * 30 && !done(); i++)
        {
            Player.Frame();
        }
        Assert.True(done(), "timed out");
    }

    public static T Find<T>(string path) where T : Component
    {
        var go = Player.Find(path);
        Assert.True(go != null, "no object at " + path);
        return go.GetComponent<T>();
    }
}
