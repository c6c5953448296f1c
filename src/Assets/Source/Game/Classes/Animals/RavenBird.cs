/*
 * Raven that alternates between fly-bys and raids on stealable resources. After the scene loads it
 * collects the stealable ResourceRestoreable objects and resolves the worker and task services. On
 * each Update in which its brain has no task, it counts down two timers. When the raid timer has
 * run out and a free, reachable target exists, it pushes an approach flight, a stealing task and a
 * departing flight; otherwise an expired idle timer pushes a plain fly-by. Animation events and
 * taps reach the current task through SendEvent.
 */
using System;
using UnityEngine;
using System.Linq;
using Game.Classes.AnimalActions;
using Game.Services;
using uFrame.Kernel;

namespace Game.Classes.Animals {
    public class RavenBird : CharacterEntity
    {
        public const string kHittingKey = "hit_begin";

        TaskService taskService;
        WorkerManager workerManager;
        /// <summary>
        /// Countdown to the next raid attempt; idleTimeout counts down to the next plain fly-by.
        /// </summary>
        float timeout;
        float idleTimeout;
        ResourceRestoreable[] availableTargetObjects;

        public ResourceRestoreable currentTarget;
        public Animator flyToMainAnimator;
        public Animator mainToAnimator;
        public Animator hitAnimator;
        public Animator stealAnimator;
        public Animator flyAnimator;
        public float min_idle_time;
        public float max_idle_time;
        public float min_wait_time;
        public float max_wait_time;
        public float steal_timeout;
        public int hit_count;

        public override void Awake()
        {
            base.Awake();
            timeout = UnityEngine.Random.Range(min_wait_time, max_wait_time);
            idleTimeout = UnityEngine.Random.Range(min_idle_time, max_idle_time);
            currentTarget = null;
        }

        public override void OnSceneLoaded()
        {
            base.OnSceneLoaded();

            mover.speed = GetCurrentSpeed();
            // Targets are collected only here, so objects created later are never considered;
            // destroyed ones fail the null check in IsHaveStealTarget.
            availableTargetObjects = UnityEngine.Object.FindObjectsOfType<ResourceRestoreable>().Where(x => x.IsStealable()).ToArray();
            workerManager = uFrameKernel.Container.Resolve<WorkerManager>();
            taskService = uFrameKernel.Container.Resolve<TaskService>();
        }

        public override float GetCurrentSpeed()
        {
            return config.GetFloat(id + ".walkspeed", 3.5f);
        }

        public override bool IsNeedUpdate()
        {
            return uFrameKernel.IsKernelLoaded;
        }

        public override void Update()
        {
            base.Update();
            if (!uFrameKernel.IsKernelLoaded) return;
            // Both timers run only while the brain is idle, so a flight or raid in progress pauses
            // them.
            if (brain.GetCurrentTask() != null) return;

            timeout -= Time.deltaTime;
            idleTimeout -= Time.deltaTime;
            // The raid timer is reset only when a raid starts, so once it has expired the raven
            // raids on the first idle frame in which a target is free.
            if (timeout < 0 && IsHaveStealTarget())
            {
                StartStealing();
            }
            else if (idleTimeout < 0)
            {
                brain.PushTask(new RavenBirdFlyTask());
                idleTimeout = UnityEngine.Random.Range(min_idle_time, max_idle_time);
            }
        }

        /// <summary>
        /// Picks the first entry in array order that still exists, has work available, has a path
        /// from the task service, and is not the target of any worker's current task (compared by
        /// guid). It stores the pick in currentTarget, and returns false before OnSceneLoaded has
        /// filled the array.
        /// </summary>
        bool IsHaveStealTarget()
        {
            if (availableTargetObjects == null) return false;
            for (int i = 0; i < availableTargetObjects.Length; i++)
            {
                if (availableTargetObjects[i] != null)
                {
                    if (!availableTargetObjects[i].IsWorkAvailable()) continue;
                    if (!taskService.CheckPathForTarget(availableTargetObjects[i])) continue;
                    var workers = workerManager.GetAllWorkers();
                    var isBusy = false;
                    foreach (var worker in workers)
                    {
                        if (worker.GetCurrentTask() != null && worker.GetCurrentTask().target.GetGuid() == availableTargetObjects[i].GetGuid())
                        {
                            isBusy = true;
                            break;
                        }
                    }
                    if (isBusy) continue;
                    currentTarget = availableTargetObjects[i];
                    return true;
                }
            }
            return false;
        }

        void StartStealing()
        {
            // The target stays flagged as being stolen from until RavenStealing.Stop clears the
            // flag and currentTarget.
            currentTarget.SetStealing(true);
            timeout = UnityEngine.Random.Range(min_wait_time, max_wait_time);
            // A zero start or end makes RavenBirdFlyTask pick a random off-screen point, so the
            // approach begins off-screen and the departure ends off-screen.
            brain.PushTask(new RavenBirdFlyTask(Vector3.zero, currentTarget.GetRavenPosition()));
            brain.PushTask(new RavenStealing(steal_timeout, hit_count));
            brain.PushTask(new RavenBirdFlyTask(currentTarget.GetRavenPosition(), Vector3.zero));
        }

        public void SendAnimationEvent(string strEvent) {
            brain.SendEvent(strEvent);
        }

        public override void OnInputDown()
        {
            base.OnInputDown();
            // Taps matter only while stealing: each one sends the hit event and plays a feather
            // effect at the raven.
            if (brain.GetCurrentTask() != null && brain.GetCurrentTask() is RavenStealing)
            {
                brain.SendEvent(kHittingKey);
                Publish(new PlayFXCmd()
                {
                    owner = this,
                    timeout = 0.0f,
                    position = this.transform.position,
                    fxName = "fx-feathers"
                });
            }
        }
    }
}
