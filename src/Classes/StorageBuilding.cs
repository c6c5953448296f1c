/*
 * A building that publishes AddMaxResourcesCmd with the config value "maxresources" (default 0) at
 * level initialization and after each level up. After its task finishes it sends STORAGE_BUILDED
 * to the fsm.
 */
using UnityEngine;

namespace Game.Classes
{
    public class StorageBuilding : BaseBuilding
    {
        public override void OnLevelInitialize()
        {

            base.OnLevelInitialize();
            Publish(new AddMaxResourcesCmd() { maxResources = config.GetInt("maxresources", 0) });
        }

        public override void LevelUp()
        {
            base.LevelUp();
            // Runs after base.LevelUp, so the value comes from the config as it stands after the
            // level change.
            Publish(new AddMaxResourcesCmd() { maxResources = config.GetInt("maxresources", 0) });
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();

            if (fsm != null)
                fsm.SendEvent("STORAGE_BUILDED");
        }

        public override void LoadConfig()
        {
            base.LoadConfig();
        }
    }
}
