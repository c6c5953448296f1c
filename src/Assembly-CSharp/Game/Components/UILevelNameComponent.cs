/*
 * After each scene load whose root is a GameScene, sets the level name label from a localisation
 * key. The level number and underscores are removed from the scene name, and the number is then
 * appended; for example, scene level_3 with levelNumber 3 gives level_3.level_name.
 */
namespace Game.Components
{
    using System;
    using uFrame.Kernel;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class UILevelNameComponent : uFrameComponent
    {
        public Text levelName;

        public void Awake()
        {
            base.OnEvent<SceneLoaderEvent>().Where(x => (x.State == SceneState.Loaded) && (x.SceneRoot is GameScene)).Subscribe<SceneLoaderEvent>(delegate (SceneLoaderEvent x) {
                GameScene scene = x.SceneRoot as GameScene;
                GameSceneSettings settings = (scene != null) ? scene.Settings : new GameSceneSettings();
                string name = (scene != null) ? scene.Name : string.Empty;
                string key = string.Format("{0}_{1}.level_name", name.Replace(settings.levelNumber.ToString(), string.Empty).Replace("_", string.Empty), settings.levelNumber);
                this.levelName.text = TR._(key);
            });
        }
    }
}
