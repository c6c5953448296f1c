/*
 * Sets the current level number and scene name for each instantiated game scene and resolves the
 * level's sections in the "maxlevels" and "levelbalance" configs. LevelTimeService.Run reads
 * levelConfig, so it depends on this handler having run first.
 */
using System;
using System.Linq;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Game.Classes;

namespace Game.Services
{
    public class LevelSettingsService : SystemServiceMonoBehavior
    {
        public IniSectionAccessor maxLevelConfig;
        public IniSectionAccessor levelConfig;
        public int currentLevel;
        public string currentLevelName;

        public LevelSettingsService()
        {

        }

        public override void Setup()
        {
            base.Setup();

            OnEvent<SceneLoaderEvent>().Where(evt => evt.State == SceneState.Instantiated && evt.SceneRoot is GameScene)
                .Subscribe(evt =>
                {
                    var gameScene = evt.SceneRoot as GameScene;
                    // Falls back to default settings when the scene root is not a GameScene.
                    var settings = gameScene != null ? gameScene.Settings : new GameSceneSettings();

                    currentLevel = settings.levelNumber;
                    currentLevelName = gameScene != null ? gameScene.Name : string.Empty;

                    // Removes every occurrence of the level number and every underscore from the
                    // scene name, then appends "_" and the number. Example: "forest_12" with level
                    // 12 becomes "forest" and then "forest_12".
                    var levelUniqueName =
                        string.Format("{0}_{1}", currentLevelName.Replace(settings.levelNumber.ToString(), string.Empty).Replace("_", string.Empty), settings.levelNumber);
                    maxLevelConfig = ConfigDatabase.instance.GetSection("maxlevels", levelUniqueName);
                    levelConfig = ConfigDatabase.instance.GetSection("levelbalance", levelUniqueName);
                });
        }
    }
}
