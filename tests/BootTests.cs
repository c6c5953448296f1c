/*
 * Boot checks: after Play.Boot a splash sprite is set, the preloader moves to the main menu, and
 * that scene's kernel resolves its services and shows a translated hint. Configuration lookups
 * fall back to the caller's default for an absent key and to null for an absent table, and
 * translations fall back to the key itself.
 */
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    [Fact]
    public void StartShowsSplashThenPreloaderThenMainMenuWithItsKernel()
    {
        Play.Boot();
        Assert.NotNull(Play.SplashSprite);
        PreloaderService.instance.LoadScene("mainmenu");
        Play.Run("wait 10");
        Assert.Equal("mainmenu", SceneManager.GetActiveScene().name);
        Assert.True(PreloaderService.instance.sceneLoaded);
        Assert.True(uFrameKernel.IsKernelLoaded);
        Assert.NotNull(uFrameKernel.Container.Resolve<Game.Services.AchievementCounterService>());
        // The hint must no longer contain its raw translation key, so the lookup was applied to
        // the text.
        Assert.DoesNotContain("ui.preloader.hint", Play.Find<Text>("Preloader/preloader-panel/preloader-hint").text);
        // An alpha of 0 means the fade image ends fully transparent over the menu.
        Assert.Equal(0f, Play.Find<Image>("Preloader/preloader-fade").color.a);
    }

    [Fact]
    public void ConfigurationReadsTablesWithDefaultsAndNullForUnknownTables()
    {
        Play.Boot();
        var global = ConfigDatabase.instance.GetSection("globalsettings", "global");
        // The table holds 5 for this key, so the default 20 goes unused; the absent key on the
        // next line gives back its default 7.
        Assert.Equal(5, global.GetInt("misc.hints_number", 20));
        Assert.Equal(7, global.GetInt("no.such.key", 7));
        Assert.Null(ConfigDatabase.instance.GetSection("no_such_table", "global"));
    }

    [Fact]
    public void TranslationsGiveTheTextOrTheKeyItself()
    {
        Play.Boot();
        Assert.Equal("Do you really want to quit?", TR._("ui.mainmenu.prompt.sureexit"));
        Assert.Equal("no.such.key", TR._("no.such.key"));
    }
}
