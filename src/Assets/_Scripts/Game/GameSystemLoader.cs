/*
 * After the base load, this registers the path and achievement counter services, then initializes
 * the config database and the translations.
 */
using UnityEngine;

using Game;
using uFrame.Kernel;

namespace Game
{
	public class GameSystemLoader : SystemLoader
    {
        public override void Load()
        {
            base.Load();

            this.Container.RegisterService(new PathService());
            this.Container.RegisterService(new Game.Services.AchievementCounterService());

            ConfigDatabase.GetProjectInstance();
            TranslationsDataBase.InitTranslations();
        }
    }
}
