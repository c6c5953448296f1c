/*
 * Bird that, once the scene loads, reads its idle range (defaults 10 to 30 seconds) and flight
 * speed (default 3.5) from config keyed by its id, then starts an endless off-screen fly-across
 * task.
 */
using UnityEngine;
using Game.Classes.AnimalActions;
using uFrame.Kernel;

namespace Game.Classes.Animals
{
    public class BaseBird : CharacterEntity {
        public override void OnSceneLoaded()
        {
            base.OnSceneLoaded();
            float idlemin = config.GetFloat(id + ".idlemin", 10f);
            float idlemax = config.GetFloat(id + ".idlemax", 30f);

            mover.speed = GetCurrentSpeed();
            brain.PushTask(new AnimalBirdFlyTask(idlemin, idlemax));
        }

        public override float GetCurrentSpeed()
        {
            return config.GetFloat(id + ".walkspeed", 3.5f);
        }

        public override bool IsNeedUpdate()
        {
            return uFrameKernel.IsKernelLoaded;
        }
    }
}
