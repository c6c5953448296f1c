/*
 * Enemy entity that plays a random idle animation at random intervals read from config. While its
 * task status is RUNNING, it plays a random action sound about every 0.6 seconds. Awake removes
 * its Highlighter. GetPosition reports the path point attached to this object instead of the
 * enemy's own transform.
 */
using System;
using Game.Components;
using UnityEngine;

namespace Game.Classes
{
    public class BaseEnemy : ResourceMapEntity
    {

        /// <summary>
        /// Seconds until the next idle. It stays 0 until LoadConfig sets it, so Update skips idles
        /// until config is loaded.
        /// </summary>
        private float idleTimeout;
        private float idleTimeoutMin;
        private float idleTimeoutMax;
        /// <summary>
        /// Countdown for action sounds. It starts at 0, so the first RUNNING frame plays a sound
        /// right away.
        /// </summary>
        private float time;

        protected Animator animator;

        public string[] onActionSounds = null;
        /// <summary>
        /// The integer Random.Range excludes its upper bound, so with 2 the idle index is 0 or 1.
        /// </summary>
        public int idleCount = 2;

        public bool isNeedSword = false;

        
        public BaseEnemy()
        {
           
        }

        public override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();
            Destroy(GetComponent<Highlighter>());
        }

        public override void LoadConfig()
        {
            base.LoadConfig();
            idleTimeoutMin = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("enemy.idletimeoutmin", 5f);
            idleTimeoutMax = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("enemy.idletimeoutmax", 15f);
            ResetIdleTimeout();
        }

        public void ResetIdleTimeout()
        {
            // The float Random.Range includes both bounds, so with the defaults each wait is
            // between 5 and 15 seconds.
            idleTimeout = UnityEngine.Random.Range(idleTimeoutMin, idleTimeoutMax);
        }

        public override void Update()
        {
            base.Update();
            // If both bounds are configured as 0, the reset gives 0 and idles stop for good.
            if (idleTimeout > 0)
            {
                idleTimeout -= Time.deltaTime;
                if (idleTimeout <= 0)
                {
                    ResetIdleTimeout();
                    RunIdle();
                }
            }

            if (currentStatus == Task.eTaskStatus.RUNNING)
            {
                time -= Time.deltaTime;

                if (time < 0)
                {
                    time = 0.6f;
                    if (onActionSounds != null && onActionSounds.Length > 0)
                    {
                        // The array is checked before indexing. An unset or empty list plays
                        // nothing, but the timer keeps cycling.
                        Game.Services.SoundManager.GetInstance().PlaySound(transform.position, onActionSounds[UnityEngine.Random.Range(0, onActionSounds.Length)], false, -1f, -1f);
                    }
                }
            }
        }

        
        /// <summary>
        /// Last status received through OnTaskStatus; it drives the action-sound timer in Update.
        /// </summary>
        private Task.eTaskStatus currentStatus;
        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);
            currentStatus = taskStatus;
        }
        
        


        public void RunIdle()
        {
            animator.SetFloat("idle_idx", UnityEngine.Random.Range(0, idleCount));
            animator.SetTrigger("idle");
        }

        public override Vector3 GetPosition()
        {
            
            // Looks up "PathData" by name on every call. Returns the zero vector when the object,
            // its component or the attached point is missing.
            GameObject pathData = GameObject.Find("PathData");
            PathPoint pathPoint = null;
            if (pathData != null)
            {
                PathData data = pathData.GetComponent<PathData>();
                if (data != null)
                {
                    pathPoint = data.GetPointAttached(gameObject);
                }
            }
            
            return pathPoint != null && pathPoint.transform != null ? pathPoint.transform.position : new Vector3();
        }
    }
}
