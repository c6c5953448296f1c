/*
 * Ground animal that, once the scene loads, reads its idle range (defaults 1 to 3 seconds) and
 * walk speed (default 0.5) from config keyed by its id. It then starts a random walk inside a box
 * around where it stands, and forwards taps to that walk.
 */
using UnityEngine;
using Game.Classes.AnimalActions;
using uFrame.Kernel;

namespace Game.Classes.Animals
{
    public class BaseAnimal : CharacterEntity
    {
        public float width;
        public float height;

        public override void OnSceneLoaded()
        {
            base.OnSceneLoaded();
            float idlemin = config.GetFloat(id + ".idlemin", 1f);
            float idlemax = config.GetFloat(id + ".idlemax", 3f);
            mover.speed = GetCurrentSpeed();
            brain.PushTask(new AnimalRandomWalkTask(GetRect(), idlemin, idlemax));
            
        }

        /// <summary>
        /// Box of width by height centred on the current position, e.g. width 4 and height 2 at
        /// (10, 5) gives x 8 to 12 and y 4 to 6.
        /// </summary>
        public Rect GetRect() {
            var pos = transform.position;
            var rect = new Rect(((Vector2)pos) - new Vector2(width, height) * 0.5f, new Vector2(width, height));

            return rect;
        }

        

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override float GetCurrentSpeed()
        {
            return config.GetFloat(id + ".walkspeed", 0.5f);
        }

        public override bool IsNeedUpdate()
        {
            return uFrameKernel.IsKernelLoaded;
        }

        public override void OnInputDown()
        {
            base.OnInputDown();
            brain.SendEvent("OnInputDown");
        }


    }
}
