/*
 * Roaming enemy that workers can be sent against as a task target. Each update it keeps a patrol
 * task queued on its brain and scares nearby workers whose task is not running, while clicks
 * request and push a task against it through published commands. Task status changes drive its
 * markers, hints, effects and mover pause. FINISHED disables it and hands it to its EnemySpawner
 * home for destruction and respawn, or destroys it directly when it has no home.
 */
using UnityEngine;
using System;
using Game.Classes;
using Game.Classes.CharacterActions;
using Game.Services;
using uFrame.Kernel;

namespace Game
{
    public class DynamicEnemy : CharacterEntity, IHintable, IOutlineHintable, ITaskTarget
    {
        public enum Mode
        {
            ModePatrol,
            ModeCycle,
        }

        public Mode MovingMode = Mode.ModeCycle;
        public float AttackRange = 2.0f;
        public bool isEnabled = true;
        public PathData path;
        /// <summary>
        /// Spawner that created this enemy. Null means there is no spawner, and EnemySpawner clears
        /// it when finishing its own task.
        /// </summary>
        public EnemySpawner home;

        [HideInInspector]
        public int workerCount = 1;
        [HideInInspector]
        public WorkerEntity.eWorkerType workerType = WorkerEntity.eWorkerType.WORKER;
        [HideInInspector]
        public float interactAction = 0;
        [HideInInspector]
        public float interactCount = 1;
        [HideInInspector]
        public Resource[] require = new Resource[0];
        [HideInInspector]
        public Resource[] produce = new Resource[0];
        [HideInInspector]
        public Resource[] willProduce = new Resource[0];
        [HideInInspector]
        public float restoreTime;
        [HideInInspector]
        public Vector3 taskMarkerOffset = new Vector3(0, 0, 0);
        [HideInInspector]
        public Vector3 hintPointOffset = new Vector3(0, 0, 0);
        [HideInInspector]
        public Vector3 progressBarPointOffset = new Vector3(0, 0, 0);
        [HideInInspector]
        public Vector3 fxPointOffset = new Vector3(0, 0, 0);
		public string fxProgress;
		public string fxProgressSpell;
		public string fxFinished;

        /// <summary>
        /// Optional PlayMaker state machine; it receives TASK_RUNNING when work on this enemy
        /// starts.
        /// </summary>
        protected PlayMakerFSM fsm;
        /// <summary>
        /// Resolved in KernelLoaded. It is read only in the RUNNING status, and only when
        /// fxProgressSpell is set.
        /// </summary>
        private SpellService spellService;
        
        /// <summary>
        /// Tracks whether hint and outline are hidden, so hide commands are published once per
        /// show.
        /// </summary>
        private bool isHiddenHint = false;

		private string HeaderText = string.Empty;
		private string DescriptionText = string.Empty;


        private string requireHeader;
        private string produceHeader;
        private string willProduceHeader;
        private string stackHeader;
        public eHintType hintType = eHintType.None;
        public float hintScale = 1;
        private string mGuid;

        /// <summary>
        /// Lets hover and click events through while isEnabled is false.
        /// </summary>
        public bool eventOnDisabled = false;

        public override void Awake()
        {
            BaseAwake();
            // The mover is an EnemyMover, whose path methods EnemyPatrolTask calls.
            mover = gameObject.AddComponent<EnemyMover>();
            // The brain holds this enemy's tasks, which OnUpdate keeps filled.
            brain = new Brain(this);

            // May be null; it is checked before each use.
            fsm = GetComponent<PlayMakerFSM>();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            spellService = uFrameKernel.Container.Resolve<SpellService>();
        }

        public override void LoadConfig()
        {
            base.LoadConfig();

            // Parsed case-insensitively. A workertype value that names no eWorkerType makes
            // Enum.Parse throw.
            workerType = (WorkerEntity.eWorkerType)Enum.Parse(typeof(WorkerEntity.eWorkerType), config.GetString("workertype", "WORKER"), true);
            workerCount = config.GetInt("workercount", 1);
            interactAction = config.GetInt("actionidx", 0);
            // The default here is 0, unlike the field's initial 1. A value above 1 turns on the
            // progress bar in OnTaskStatus.
            interactCount = config.GetFloat("actiontime", 0);
            require = config.GetResources("require");
            produce = config.GetResources("produce");
            willProduce = config.GetResources("willproduce");
            restoreTime = config.GetFloat("restoretime", 1);
            // Header keys fall back to the entity id plus a suffix, so id goblin gives
            // goblin.require. They are translated later through TR._.
            requireHeader = config.GetString("requireheader", this.id + ".require");
            produceHeader = config.GetString("produceheader", this.id + ".produce");
            willProduceHeader = config.GetString("willproduceheader", this.id + ".willproduce");
            stackHeader = config.GetString("stackheader", this.id + ".stack");
            HeaderText = config.GetString("header", this.id + ".header");
            DescriptionText = config.GetString("description", this.id + ".description");
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // An empty brain gets a new patrol toward path.PointFinish on this same update.
            if (brain.GetTaskCount() == 0)
            {
                brain.PushTask(new EnemyPatrolTask(path.PointFinish, path));
            }

            // Every update checks all workers: any WORKER in range whose current task exists but
            // is not RUNNING is scared.
            TaskService service = uFrameKernel.Container.Resolve<TaskService>();

            foreach (var worker in service.workerManager.GetAllWorkers())
            {                
                if (worker.workerType == WorkerEntity.eWorkerType.WORKER)
                {
                    // The status check runs only after HaveTask, so GetCurrentTask is not read on
                    // an idle worker.
                    if (InAttackRange(worker) == true && worker.HaveTask() == true && worker.GetCurrentTask().status != Task.eTaskStatus.RUNNING) 
                    {
                        worker.ScareWorker();
                    }
                }
            }
        }

        private bool InAttackRange(WorkerEntity worker)
        {
            var m = gameObject.transform.position;
            var w = worker.transform.position;

            // Depth is ignored. Example: an enemy at (0,0,5) and a worker at (1.5,1,0) are about
            // 1.80 apart, within the default AttackRange of 2.
            m.z = 0;
            w.z = 0;

            // Inclusive bound: a worker exactly AttackRange away counts as in range.
            return Vector3.Distance(m, w) <= AttackRange;
        }

        public void OnTaskFinished()
        {
            // remove from spawner section and destroy.
            isEnabled = false;

            // Clearing isEnabled makes IsWorkAvailable false and blocks clicks. The !!home check
            // uses UnityEngine.Object's bool conversion, so a destroyed spawner counts as none.
            if (!!home)
            {
                // DestroyUnit destroys this object and schedules a replacement spawn.
                home.DestroyUnit(this);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        public string GetGuid()
        {
            // Generated on first request and then reused for the object's lifetime.
            if (string.IsNullOrEmpty(this.mGuid))
            {
                this.mGuid = System.Guid.NewGuid().ToString();
            }
            return this.mGuid;
        }

        public WorkerEntity.eWorkerType GetWorkerType()
        {
            return workerType;
        }

        public virtual bool IsWorkAvailable()
        {
            return isEnabled;
        }

        public int GetWorkerCount()
        {
            return workerCount;
        }

        public virtual Resource[] GetRequire()
        {
            return require;
        }

        public virtual Resource[] GetProduce()
        {
            return produce;
        }

        public virtual Resource[] GetWillProduce()
        {
            return willProduce;
        }

        public Vector3 GetTaskMarkerPosition()
        {
            // Offsets are in local space, so they follow the enemy's position, rotation and scale.
            return transform.TransformPoint(taskMarkerOffset);
        }

        public virtual Resource[] GetStack()
        {
            // Enemies carry no stack; this always returns a new empty array.
            return new Resource[0];
        }

        public virtual string GetRequireString()
        {
            return TR._(requireHeader);
        }

        public virtual string GetProduceString()
        {
            return TR._(produceHeader);
        }

        public virtual string GetWillProduceString()
        {
            return TR._(willProduceHeader);                            
        }

        public virtual string GetStackString()
        {
            return TR._(stackHeader);
        }

        public virtual Vector3 GetHintPosition()
        {
            return transform.TransformPoint(hintPointOffset);
        }

        public virtual Vector3 GetProgressBarPosition()
        {
            return transform.TransformPoint(progressBarPointOffset);
        }

        public virtual Vector3 GetFXPosition()
        {
            // Shifted 5 units toward negative z from the offset point.
            return transform.TransformPoint(fxPointOffset) + Vector3.back * 5;
        }

        public float GetInteractCount()
        {
            return interactCount;
        }
        
        public float GetInteractAction()
        {
            return interactAction;
        }

        public void OnTaskProgress(float progress)
        {                        
            if (GetInteractCount() > 1) 
			{
            }
        }

        public virtual void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            switch(taskStatus)
            {
                // PENDING means a task was queued on this enemy: the marker is shown, the hint is
                // hidden and movement is paused.
                case Task.eTaskStatus.PENDING:
                {
                    this.Publish(new ShowTaskMarkerCmd()
                    {
                        target = this
                    });

                    if (!isHiddenHint)
                    {
                        this.Publish(new HideHintCmd()
                        {
                            target = this
                        });

                        this.Publish(new HideOutlineHintCmd()
                        {
                            target = this
                        });
                        // Reset to false only in OnInputEnter.
                        isHiddenHint = true;
                    }

                    // Stays paused until the task is cancelled; FINISHED destroys the enemy
                    // instead of resuming it.
                    mover.TogglePause(true);

                    break;
                }
                case Task.eTaskStatus.PREPARING:
                {
                    break;
                }
                case Task.eTaskStatus.WAITING_OTHERS:
                {
                    break;
                }
                case Task.eTaskStatus.RUNNING:
                {
                    // RUNNING: the progress effect uses the interaction count as its timeout when
                    // fxProgress is set.
                    if (!string.IsNullOrEmpty(fxProgress))
                    {
                        this.Publish(new PlayFXCmd()
                        {
                            fxName = fxProgress,
                            position = GetFXPosition(),
                            timeout = GetInteractCount(),
                            owner = this
                        });
                    }

                    // The spell effect plays only while the WORK_FAST spell runs, with timeout 0.
                    if (!string.IsNullOrEmpty(fxProgressSpell) && spellService.IsSpellRunning(eSpellType.WORK_FAST))
                    {
                        this.Publish(new PlayFXCmd()
                        {
                            fxName = fxProgressSpell,
                            position = GetFXPosition(),
							timeout = 0,
                            owner = this
                        });
                    }

                    // The marker shown in PENDING is removed once work actually starts.
                    this.Publish(new HideTaskMarkerCmd()
                    {
                        target = this
                    });

                    // A bar appears only for interaction counts above 1, which matches the
                    // HideSimplebarCmd check in FINISHED.
                    if (GetInteractCount() > 1)
                    {
                        this.Publish(new ShowSimplebarCmd()
                        {
                            target = this
                        });
                    }
                    if (fsm != null)
                        fsm.SendEvent("TASK_RUNNING");
                    break;
                }
                // CANCELLED undoes PENDING: the marker is hidden and the mover resumed, while the
                // hint state is left as it is.
                case Task.eTaskStatus.CANCELLED:
                {            
                    this.Publish(new HideTaskMarkerCmd()
                    {
                        target = this
                    });

                    mover.TogglePause(false);
                    break;
                }
                case Task.eTaskStatus.FINISHED:
                {
                    // The effect started for RUNNING is stopped by owner.
                    if (!string.IsNullOrEmpty(fxProgress))
                    {
                        this.Publish(new StopFxCmd() 
                        {
                            owner = this
                        });
                    }

                    if (!string.IsNullOrEmpty(fxFinished))
                    {
                        this.Publish(new PlayFXCmd()
                        {
                            fxName = fxFinished,
                            position = GetFXPosition(),
                            owner = this
                        });
                    }

                    if (GetInteractCount() > 1)
                    {
                        this.Publish(new HideSimplebarCmd()
                        {
                            target = this
                        });
                    }

                    // Must come last, because it disables the enemy and destroys it or hands it to
                    // the spawner.
                    OnTaskFinished();
                    break;
                }
            }
        }

        public eSoundMode GetInteractSoundMode()
        {
            // Any positive soundmode interrupts; 0 or a missing key appends.
            return (this.config.GetInt("soundmode", 0) > 0) ? eSoundMode.INTERRUPT : eSoundMode.APPEND;
        }

        public string GetInteractSoundKey()
        {
            return this.config.GetString("soundkey", string.Empty);
        }

        public virtual string GetHeader()
        {
            return TR._(HeaderText);
        }

        public virtual string GetDescription()
        {
            return TR._(DescriptionText);
        }

        public virtual string GetAdditionalInfo()
        {
            return string.Empty;
        }

        // InputService Handlers

        public override void OnInputEnter()
        {
            // Hover requests the current task for this target and reads e.result after publishing.
            // The hint is shown again only when no task is returned or it already finished, so it
            // stays hidden while a task is pending or running.
            if (this.isEnabled == true || this.eventOnDisabled)
            {
                base.OnInputEnter();

                var e = new RequestTaskCmd() { taskTarget = this };
                this.Publish(e);

                if (e.result == null || e.result.status == Task.eTaskStatus.FINISHED)
                {
                    isHiddenHint = false;
                    this.Publish(new ShowHintCmd()
                    {
                        target = this
                    });

                    this.Publish(new ShowOutlineHintCmd()
                    {
                        target = this
                    });
                }
            }
        }

        public override void OnInputExit()
        {
            // Skipped when already hidden, so base exit handling and hide commands run once after
            // each show.
            if (!isHiddenHint)
            {
                base.OnInputExit();

                this.Publish(new HideHintCmd()
                {
                    target = this
                });

                this.Publish(new HideOutlineHintCmd()
                {
                    target = this
                });
                isHiddenHint = true;
            }
        }

        public override void OnInputDown()
        {
            if (this.isEnabled == true)
            {
                var e = new RequestTaskCmd() { taskTarget = this };
                this.Publish(e);

                this.Publish(new PushTaskCmd()
                    {
                        taskTarget = this
                    });
            }
            else
            {
                if (eventOnDisabled)
                {
                    // Sent to every component on this GameObject, including the empty handler
                    // below; a missing receiver is allowed.
                    gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        
        public void OnInputDownDisabled()
        {
            
        }

        public override void OnInputDownAlternate()
        {
            // Cancels this enemy's task without an achievement. EnemySpawner calls this before
            // forcing FINISHED.
            this.Publish(new CancelTaskCmd()
            {
                taskTarget = this,
                sendAchievement = false
            });
        }

        // IHintable implementation
        public virtual eHintType GetHintType()
        {
            return hintType;
        }

        public virtual float GetHintScale()
        {
            return hintScale;
        }

        //IOutlineHintable implementation
        public virtual Vector3 GetOutlineHintPosition()
        {
            // Uses the center of the first sprite's bounds with z 0; without sprites, falls back
            // to the FX position.
            if (spriteRenderers.Length > 0)
            {
                return new Vector3(spriteRenderers[0].bounds.center.x, spriteRenderers[0].bounds.center.y, 0);
            }
            else
            {
                return GetFXPosition();
            }
        }

        public virtual bool IsOutlineAvailable()
        {
            // The outline is available only when TaskService reports this target available.
            return uFrameKernel.Container.Resolve<TaskService>().IsAvailable(this);
        }

        public bool IgnoreBagLimit()
        {
            return false;
        }

    }
}
