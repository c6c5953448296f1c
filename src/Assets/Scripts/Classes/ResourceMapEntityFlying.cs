/*
 * A resource that is gathered over several trips and, once empty, shrinks and fades out instead of
 * disappearing at once. Awake turns off the base deactivation. OnTaskFinished checks for leftover
 * produce and starts the fade only when none remains, and OnUpdate runs the fade.
 */
using UnityEngine;
using Game.Services;

namespace Game.Classes
{
    public class ResourceMapEntityFlying : ResourceMapEntity
	{
        /// <summary>
        /// Set once the last trip finishes; OnUpdate fades the sprite while it is true.
        /// </summary>
        [HideInInspector]
        public bool isLerpState;
        [HideInInspector]
        public SpriteRenderer sprite;
        [HideInInspector]
        public Transform lerpTransform;
        /// <summary>
        /// Also used as the sprite alpha. OnUpdate lowers it by twice the frame time, so a full
        /// fade from 1 takes about half a second.
        /// </summary>
        [HideInInspector]
        public float lerpTimeout = 1;

        public override void Awake()
        {
            base.Awake();
            deactivateOnFinished = false;
            sprite = GetComponentInChildren<SpriteRenderer>();
        }

        public override void OnInputDown()
        {
            // Clicks are ignored once isTaskCompleted is true; OnTaskFinished clears it again
            // while produce remains.
            if(!isTaskCompleted)
            {
                base.OnInputDown();
            }
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();

            // Any non-zero count means the base method took only part of the resources, so the
            // object stays clickable for another trip.
            foreach(var item in produce)
            {
                if(item.Count > 0)
                {
                    isTaskCompleted = false;
                    return;
                }
            }

            /*
             *анимация 
             */

            var fxCmd = new PlayFXCmd();
            fxCmd.position = transform.position;
            fxCmd.fxName = "fx-resources-gold";
            Publish(fxCmd);

            WorkerManager workerManager = uFrame.Kernel.uFrameKernel.Container.Resolve<WorkerManager>();
            WorkerEntity[] workers = workerManager.GetWorkersForTaskTarget(this);

            // With a worker present the object shrinks to 0.3 of its size over one second and
            // starts the fade. Without one it is hidden at once.
            if (workers.Length > 0)
            {
                isLerpState = true;
                lerpTransform = workers[0].transform;
                iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * 0.3f, "time", 1f));
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if(isLerpState)
            {
                // Example: at 60 frames per second each frame removes about 0.033, so alpha falls
                // from 1 to 0 in about 30 frames and the object is then deactivated.
                lerpTimeout -= Time.deltaTime * 2;
                if(lerpTimeout < 0)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    sprite.color = new Color(1, 1, 1, lerpTimeout);
                }
            }
        }

        public override void OnResourcesChanged()
        {
            base.OnResourcesChanged();

        }
    }
}
