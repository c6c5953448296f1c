/*
 * A map object that workers can be sent to work on. Clicking it publishes commands that look up
 * and queue a task. The task system then reports each status back through OnTaskStatus or
 * OnTaskStatusBuilding, and these show or hide task markers, effects, progress bars and hints.
 * LoadConfig fills worker type, resource lists, timing and localisation keys, and the hint and
 * task-target getters hand those values out. When a task finishes, OnTaskFinished either empties
 * the produce list or takes off one worker's carry capacity and returns early, leaving the object
 * in place for another trip. The spell service is only assigned in KernelLoaded.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UniRx;
using Game.Components;
using Game.Services;

namespace Game.Classes
{
    /// <summary>
    /// Implements the hint, outline-hint and task-target contracts, and passes itself as the target
    /// or owner of every command it publishes.
    /// </summary>
    public class ResourceMapEntity : MapEntity, IHintable, IOutlineHintable, ITaskTarget
    {
        #region Highlight setup

        /// <summary>
        /// These bounds, in seconds, are for the random wait between highlight attempts; with float
        /// arguments Random.Range can return either end, so each wait lies between 7 and 15
        /// seconds.
        /// </summary>
        private const float min_ah_timeout_c = 7.0f;
        private const float max_ah_timeout_c = 15.0f;

        /// <summary>
        /// Countdown to the next highlight attempt. Update lowers it by the frame time and draws a
        /// new random value once it falls below zero.
        /// </summary>
        [HideInInspector]
        public float ah_timeout;

        #endregion

        /// <summary>
        /// Set in TaskRunning and read in OnTaskFinished, so the repair text only appears for a
        /// task that actually reached RUNNING.
        /// </summary>
        private bool isNeedShowRepairText;
        private bool isNeedShowInteractionText;

        #region Serialized data

        [HideInInspector] public WorkerEntity.eWorkerType workerType;
        [HideInInspector] public string repairText = System.String.Empty;
        public string interactionText = System.String.Empty;
        /// <summary>
        /// Inspector default that LoadConfig overwrites with workercount, which itself defaults to
        /// 1.
        /// </summary>
        [HideInInspector] public int workerCount = 1;
        /// <summary>
        /// Filled from the integer key actionidx and handed out as a float by GetInteractAction.
        /// </summary>
        [HideInInspector] public float interactAction;
        /// <summary>
        /// Task duration used as the effect timeout. A value above 1 also turns on the progress
        /// bar. LoadConfig's default for actiontime is 0, not this field's 1.
        /// </summary>
        [HideInInspector] public float interactCount = 1;
        /// <summary>
        /// These start as empty arrays so loops over them work before any config is loaded.
        /// OnTaskFinished changes the Count values in produce in place.
        /// </summary>
        [HideInInspector] public Resource[] require = new Resource[0];
        [HideInInspector] public Resource[] produce = new Resource[0];
        [HideInInspector] public Resource[] willProduce = new Resource[0];
        [HideInInspector] public float restoreTime;
        /// <summary>
        /// Offsets in local space; the position getters turn them into world points with
        /// TransformPoint.
        /// </summary>
        [HideInInspector] public Vector3 taskMarkerOffset;
        [HideInInspector] public Vector3 hintPointOffset;
        [HideInInspector] public Vector3 progressBarPointOffset;
        [HideInInspector] public Vector3 fxPointOffset;
        /// <summary>
        /// Localisation keys, not display text; GetHeader and GetDescription look them up through
        /// TR._.
        /// </summary>
        private string HeaderText = System.String.Empty;
        private string DescriptionText = System.String.Empty;

        #endregion

        private SpellService spellService;

        protected bool usedByWorker;
        /// <summary>
        /// Optional PlayMaker state machine on the same object; every use checks it for null first.
        /// </summary>
        protected PlayMakerFSM fsm;
        /// <summary>
        /// Effect names; an empty string means no effect is played for that stage.
        /// </summary>
        public string fxProgress;
        public string fxProgressSpell;
        public string fxFinished;
        /// <summary>
        /// When true, OnTaskFinished deactivates the whole GameObject after the last trip.
        /// </summary>
        public bool deactivateOnFinished = true;
        /// <summary>
        /// When true, OnTaskFinished publishes PathRemoveObjectLinkCmd for this object once its
        /// resources are fully taken.
        /// </summary>
        protected bool removeFromPathOnFinished = true;
        /// <summary>
        /// Localisation keys for the resource section titles, defaulting to the entity id plus a
        /// suffix.
        /// </summary>
        private string requireHeader;
        private string produceHeader;
        private string willProduceHeader;
        private string stackHeader;
        /// <summary>
        /// Backing field for GetGuid, separate from the inherited guid field used to match events.
        /// </summary>
        private string mGuid;
        /// <summary>
        /// OnTaskStatus sets this to true while a task is PENDING or RUNNING and clears it on
        /// FINISHED, CANCELLED or INTERRUPTED. While it is true, OnInputEnter shows no hints, and a
        /// click on a disabled entity is forwarded as OnInputDownDisabled.
        /// </summary>
        public bool eventOnDisabled = false;
        /// <summary>
        /// Set to true in OnTaskFinished before the goal event is published.
        /// </summary>
        protected bool isTaskCompleted = false;
        private bool isHiddenHint = false;
        public bool punchScaleOnClick = true;

        /// <summary>
        /// Building told through ResourcesTaken whenever OnTaskFinished reduces or empties the
        /// produce counts.
        /// </summary>
        public ProducingBuilding ProducedBy;
        /// <summary>
        /// Assigned through SetCounter. While it is null, OnResourcesModifiedExternally asks for a
        /// counter by publishing CreateNewResourceCounter instead of animating one.
        /// </summary>
        private ResourceCounterEntity Counter;
        private TutorialService _tutorialService;
        private HelperService _helperService;

        /// <summary>
        /// Resolved from the kernel container on first access and cached, so the container must be
        /// ready before the first read.
        /// </summary>
        public TutorialService TutorialService
        {
            get
            {
                if (_tutorialService == null)
                    _tutorialService = uFrame.Kernel.uFrameKernel.Container.Resolve<TutorialService>();
                return _tutorialService;
            }
        }

        public HelperService HelperService
        {
            get
            {
                if (_helperService == null)
                    _helperService = uFrame.Kernel.uFrameKernel.Container.Resolve<HelperService>();
                return _helperService;
            }
        }

        /// <summary>
        /// Gives each entity its own random highlight countdown, adds the Highlighter component the
        /// shader highlight relies on, and subscribes to the game events that drive the handlers
        /// below.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            this.ah_timeout = Random.Range(min_ah_timeout_c, max_ah_timeout_c);
            fsm = GetComponent<PlayMakerFSM>();
            gameObject.AddComponent<Highlighter>();

            this.OnEvent<EventResourcesChanged>().Subscribe(x => { OnResourcesChanged(); });
            this.OnEvent<EventPathLoaded>().Subscribe(x => { OnPathLoaded(); });
            this.OnEvent<SetEnableEvent>().Subscribe(x =>
            {
                // The event applies to every entity except the one whose guid it carries. For
                // example, an event for guid a with enabled false switches off the colliders of
                // all other entities and leaves a clickable.
                if (x == null || guid == x.guid) return;
                // Unity's overloaded equality treats a destroyed object as null, so a handler that
                // outlives its object does nothing.
                if (this && this != null)
                {
                    // The true argument includes colliders on inactive children, so they pick up
                    // the new state once they are activated.
                    var cols = GetComponentsInChildren<Collider2D>(true);

                    if (cols != null && cols.Length > 0)
                    {
                        foreach (var item in cols)
                        {
                            item.enabled = x.enabled;
                        }
                    }
                }
            }
            );

            // Only the entity whose guid matches reacts. When enabled is false, its sprites
            // outside the SpriteUI layer move to Top and the helper arrow is shown. When enabled
            // is true, they go back to Default and the arrow is hidden.
            this.OnEvent<SetArrowEvent>().Subscribe(x =>
            {
                if (guid == x.guid)
                {
                    var sprs = GetComponentsInChildren<SpriteRenderer>(true);
                    if (!x.enabled)
                    {
                        foreach (var item in sprs)
                        {
                            if (item.sortingLayerName != "SpriteUI")
                                item.sortingLayerName = "Top";
                        }
                        HelperService.ShowArrow(this.guid, this);
                    }
                    else
                    {
                        foreach (var item in sprs)
                        {
                            if (item.sortingLayerName != "SpriteUI")
                                item.sortingLayerName = "Default";
                        }
                        HelperService.HideArrow(this.guid);
                    }
                }
            }
            );

            // On a level win every entity stops interacting, except the one with guid exitmarker,
            // which stays enabled.
            this.OnEvent<LevelGameWin>().Subscribe(x =>
            {
                LevelWin();
            }
            );
        }

        private void LevelWin()
        {
            if (guid != "exitmarker")
            {
                isEnabled = false;
            }

            if (!string.IsNullOrEmpty(this.fxProgress))
            {
                StopFxCmd stopFxCmd = new StopFxCmd();
                stopFxCmd.owner = this;
                Publish(stopFxCmd);
            }

            // The spell effect is only stopped while the WORK_FAST spell is running. This reads
            // the spellService field assigned in KernelLoaded.
            if (!string.IsNullOrEmpty(this.fxProgressSpell) && this.spellService.IsSpellRunning(eSpellType.WORK_FAST))
            {
                StopFxCmd stopFxCmd2 = new StopFxCmd();
                stopFxCmd2.owner = this;
                Publish(stopFxCmd2);
            }

            HideTaskMarkerCmd hideTaskMarkerCmd = new HideTaskMarkerCmd();
            hideTaskMarkerCmd.target = this;
            Publish(hideTaskMarkerCmd);
        }

        /// <summary>
        /// Gates clicks, hover hints and IsWorkAvailable. ToggleEnabled and LevelWin change it, and
        /// an INTERRUPTED task turns it back on.
        /// </summary>
        public bool isEnabled = true;
        public float hintScale = 1f;

        /// <summary>
        /// Example: with a timer of 7.3 seconds at 50 frames per second, it drops below zero after
        /// about 366 frames. A highlight plays only if IsNeedHighlight allows it, but a new random
        /// wait is drawn either way.
        /// </summary>
        public override void Update()
        {
            base.Update();
            this.ah_timeout -= Time.deltaTime;
            if (this.ah_timeout < 0f)
            {
                if (this.IsNeedHighlight())
                {
                    this.AnimateShaderHighlight();
                }
                this.ah_timeout = UnityEngine.Random.Range(min_ah_timeout_c, max_ah_timeout_c);
            }
        }

        public bool isHighlightingAvailable = true;

        /// <summary>
        /// All conditions must hold: the guid is not empty, work is available, the highlight flag
        /// is on, and the object is none of the four excluded building or enemy types.
        /// </summary>
        public virtual bool IsNeedHighlight()
        {
            return !string.IsNullOrEmpty(this.guid) && this.IsWorkAvailable() && !(this is ProducingBuilding)
                && !(this is MineBuilding) && !(this is LivingBuilding) && !(this is BaseEnemy)
                && isHighlightingAvailable;
        }

        /// <summary>
        /// Empty hook, called from the EventResourcesChanged subscription made in Awake.
        /// </summary>
        public virtual void OnResourcesChanged() { }

        /// <summary>
        /// First call with no counter only publishes the creation request. Later calls reset the
        /// counter to normal size and grow it to double over timeAnimation seconds. iTween then
        /// calls ChangeCounterInAnimation on this GameObject by name, which sets the new number and
        /// shrinks the counter back.
        /// </summary>
        public virtual void OnResourcesModifiedExternally(float timeAnimation = 1f)
        {
            if (Counter == null)
            {
                CreateNewResourceCounter counterCmd = new CreateNewResourceCounter();
                counterCmd.target = this;
                Publish(counterCmd);
            }
            else
            {
                Counter.gameObject.transform.localScale = Vector3.one;
                iTween.ScaleTo(Counter.gameObject,
                    new Hashtable
                    {
                        {"scale", new Vector3(2, 2, 1)},
                        {"time", timeAnimation},
                        {"oncomplete", "ChangeCounterInAnimation"},
                        {"oncompletetarget", gameObject}
                    });
            }
        }

        /// <summary>
        /// Called by name from the iTween oncomplete hook, so renaming it breaks the counter
        /// animation; OnTaskFinished also calls it directly. The counter shows the largest produce
        /// Count: counts 3 and 5 show 5, and an empty list shows 0.
        /// </summary>
        void ChangeCounterInAnimation()
        {
            var max = 0;
            foreach (var resource in produce)
            {
                max = System.Math.Max(resource.Count, max);
            }

            Counter.Setup(max);

            iTween.ScaleTo(Counter.gameObject,
                    new Hashtable
                    {
                        {"scale", new Vector3(1, 1, 1)},
                        {"time", 1f}
                    });
        }

        /// <summary>
        /// Stores the counter, shows the largest produce Count on it, and resets its scale and
        /// stops its iTween animations so it starts at normal size.
        /// </summary>
        public virtual void SetCounter(ResourceCounterEntity newCounter)
        {
            this.Counter = newCounter;

            var max = 0;

            foreach (var resource in produce)
            {
                max = System.Math.Max(resource.Count, max);
            }

            Counter.Setup(max);
            Counter.transform.localScale = Vector3.one;
            iTween.Stop(Counter.gameObject);
        }

        /// <summary>
        /// Empty hook, called from the EventPathLoaded subscription made in Awake.
        /// </summary>
        public virtual void OnPathLoaded() { }

        /// <summary>
        /// Creates a random GUID on the first call and returns the same string for the life of this
        /// instance.
        /// </summary>
        public string GetGuid()
        {
            if (string.IsNullOrEmpty(mGuid))
                mGuid = System.Guid.NewGuid().ToString();

            return mGuid;
        }

        public virtual bool IsWorkAvailable()
        {
            return isEnabled;
        }

        /// <summary>
        /// When config is null, every field keeps its inspector value. Enum.Parse ignores case and
        /// defaults to WORKER, and an unknown name throws.
        /// </summary>
        public override void LoadConfig()
        {
            base.LoadConfig();
            if (this.config != null)
            {
                this.workerType =
                    (WorkerEntity.eWorkerType)
                            System.Enum.Parse(typeof(WorkerEntity.eWorkerType), this.config.GetString("workertype", "WORKER"), true);


                // Only a non-empty config value replaces the inspector text.
                var repairText = this.config.GetString("repairtext", System.String.Empty);
                if (!string.IsNullOrEmpty(repairText))
                    this.repairText = repairText;

                var interactionText = this.config.GetString("interactiontext", System.String.Empty);
                if (!string.IsNullOrEmpty(interactionText))
                    this.interactionText = interactionText;

                this.workerCount = this.config.GetInt("workercount", 1);
                this.interactAction = this.config.GetInt("actionidx", 0);
                this.interactCount = this.config.GetFloat("actiontime", 0);

                this.require = this.config.GetResources("require");
                this.produce = this.config.GetResources("produce");
                this.willProduce = this.config.GetResources("willproduce");

                this.restoreTime = this.config.GetFloat("restoretime", 1f);

                // Each header key falls back to the entity id plus a fixed suffix, such as the id
                // followed by .require.
                this.requireHeader = this.config.GetString("requireheader", this.id + ".require");
                this.produceHeader = this.config.GetString("produceheader", this.id + ".produce");
                this.willProduceHeader = this.config.GetString("willproduceheader", this.id + ".willproduce");
                this.stackHeader = this.config.GetString("stackheader", this.id + ".stack");


                this.HeaderText = this.config.GetString("header", this.id + ".header");
                this.DescriptionText = this.config.GetString("description", this.id + ".description");

                // Entries of type SPECIAL take their ids from req_special in order, and other
                // entries use up no element. For example, a require list whose second and third
                // entries are SPECIAL, with req_special x and y, gives the second entry id x and
                // the third entry id y.
                var i = 0;
                var req_special = this.config.GetStringArray("req_special");
                if (req_special.Any())
                {
                    foreach (var item in this.require)
                    {
                        if (item.Type == Resource.eType.SPECIAL)
                            item.id = req_special[i++];
                    }
                }

                // The index is reset so the produce list starts again at the first element of
                // prod_special.
                i = 0;
                var prod_special = this.config.GetStringArray("prod_special");
                if (prod_special.Any())
                {
                    foreach (var item in this.produce)
                    {
                        if (item.Type == Resource.eType.SPECIAL)
                            item.id = prod_special[i++];
                    }
                }
            }
        }

        /// <summary>
        /// The spell service is only assigned here, and the effect code in LevelWin and the task
        /// status handlers reads it.
        /// </summary>
        public override void KernelLoaded()
        {
            base.KernelLoaded();
            spellService = uFrame.Kernel.uFrameKernel.Container.Resolve<SpellService>();
        }

        #region Resources

        /// <summary>
        /// Returns true as soon as any type in resources matches any type in produce. It returns
        /// false when produce is null or resources is empty; counts are not compared.
        /// </summary>
        public bool CanProduce(Resource[] resources)
        {
            if (produce != null)
            {
                for (int i = 0; i < resources.Length; i++)
                {
                    for (int j = 0; j < produce.Length; j++)
                    {
                        if (resources[i].Type == produce[j].Type)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Publishes EventResourcesChanged after the change, which reaches the OnResourcesChanged
        /// hook subscribed in Awake.
        /// </summary>
        public void ToggleEnabled(bool flag)
        {
            isEnabled = flag;
            Publish(new EventResourcesChanged());
        }


        #endregion

        #region Input

        /// <summary>
        /// Hover. Nothing happens while the entity is disabled or a task is in flight. Hints are
        /// shown unless the task found for this target already has FINISHED status.
        /// </summary>
        public override void OnInputEnter()
        {
            if (isEnabled && !eventOnDisabled)
            {
                base.OnInputEnter();

                RequestTaskCmd cmd = new RequestTaskCmd();
                cmd.taskTarget = this;
                Publish(cmd);

                // cmd.result is read right after Publish, so its value is whatever a handler set
                // during that call.
                if (cmd.result == null || cmd.result.status != Task.eTaskStatus.FINISHED)
                {
                    isHiddenHint = false;

                    ShowHintCmd showHintCmd = new ShowHintCmd();
                    showHintCmd.target = this;
                    Publish(showHintCmd);

                    ShowOutlineHintCmd showOutlineHintCmd = new ShowOutlineHintCmd();
                    showOutlineHintCmd.target = this;
                    Publish(showOutlineHintCmd);
                }

                // A hover counts as not a click and as the left button for the tutorial check.
                DisableTutorial(false, true);
            }
        }

        /// <summary>
        /// Hints are always hidden on exit, even when entering showed none.
        /// </summary>
        public override void OnInputExit()
        {
            base.OnInputExit();

            HideHintCmd cmdH = new HideHintCmd();
            cmdH.target = this;
            Publish(cmdH);

            HideOutlineHintCmd cmd = new HideOutlineHintCmd();
            cmd.target = this;
            Publish(cmd);
        }

        /// <summary>
        /// Left click. When enabled, the object gives a small punch-scale bounce only if no task
        /// exists yet, then pushes a task. When disabled but a task is in flight,
        /// OnInputDownDisabled is sent to every component on the object; DontRequireReceiver stops
        /// Unity raising an error if none handles it. The tutorial check runs in every case.
        /// </summary>
        public override void OnInputDown()
        {
            if (isEnabled)
            {
                RequestTaskCmd cmd = new RequestTaskCmd();
                cmd.taskTarget = this;
                Publish(cmd);

                if (cmd.result == null && punchScaleOnClick)
                {
                    iTween.PunchScale(gameObject,
                    iTween.Hash("amount", Vector3.one * 0.1f));
                }


                PushTaskCmd taskCmd = new PushTaskCmd();
                taskCmd.taskTarget = this;
                Publish(taskCmd);
            }
            else if (eventOnDisabled)
            {
                gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.DontRequireReceiver);
            }

            DisableTutorial(true, true);
        }

        /// <summary>
        /// Empty receiver for the OnInputDownDisabled message sent from OnInputDown.
        /// </summary>
        public void OnInputDownDisabled()
        {

        }

        /// <summary>
        /// Right click. It runs even while the entity is disabled and cancels an existing task
        /// unless that task is already RUNNING.
        /// </summary>
        public override void OnInputDownAlternate()
        {
            DisableTutorial(true, false);
            RequestTaskCmd cmd = new RequestTaskCmd();
            cmd.taskTarget = this;
            Publish(cmd);

            if (cmd.result != null && cmd.result.status != Task.eTaskStatus.RUNNING)
            {
                CancelTaskCmd taskCmd = new CancelTaskCmd();
                taskCmd.taskTarget = this;
                Publish(taskCmd);
            }
        }

        #endregion

        #region IHintable realization

        /// <summary>
        /// The getters below resolve the stored keys through TR._ each time, so a language change
        /// shows up on the next hint.
        /// </summary>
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

        /// <summary>
        /// These return the entity's own arrays, not copies, so a caller that changes Count changes
        /// this entity's resources.
        /// </summary>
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

        /// <summary>
        /// Returns a new empty array on each call; derived classes may override it.
        /// </summary>
        public virtual Resource[] GetStack()
        {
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

        #endregion

        #region ITaskTarget realization

        /// <summary>
        /// TransformPoint applies the object's position, rotation and scale to the local offset.
        /// </summary>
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
            // Moves the point 5 units along negative z, so an offset that maps to (2, 3, 0)
            // becomes (2, 3, -5).
            return transform.TransformPoint(fxPointOffset) + Vector3.back * 5;
        }

        public WorkerEntity.eWorkerType GetWorkerType()
        {
            return workerType;
        }

        public int GetWorkerCount()
        {
            return workerCount;
        }

        #endregion

        #region Task listener

        public bool isTaskStarted = false;

        /// <summary>
        /// Tells the state machine that work began, then fetches the current task and passes it to
        /// each worker assigned to this target.
        /// </summary>
        private void TaskRunning()
        {
            isTaskStarted = true;

            isNeedShowRepairText = true;

            if (fsm != null)
            {
                fsm.SendEvent("ON_RESOURCE_TASK_STARTED");
                fsm.SendEvent("TASK_RUNNING");
            }

            RequestTaskCmd cmd = new RequestTaskCmd();
            cmd.taskTarget = this;
            Publish(cmd);

            WorkerManager workerManager = uFrame.Kernel.uFrameKernel.Container.Resolve<WorkerManager>();
            WorkerEntity[] workers = workerManager.GetWorkersForTaskTarget(this);

            for (int i = 0; i < workers.Length; i++)
            {
                workers[i].TaskStarted(cmd.result);
            }
        }

        /// <summary>
        /// Trace by status. PENDING shows the marker and hides hints. RUNNING plays text and
        /// effects, shows the bar when the delay is over 1, calls TaskRunning, hides the marker and
        /// hides hints. CANCELLED hides the marker and clears eventOnDisabled. INTERRUPTED also
        /// re-enables the entity and stops the bar and progress effects. FINISHED clears the flag,
        /// stops the bar and effects, hides hints, then runs OnTaskFinished.
        /// </summary>
        public virtual void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            eventOnDisabled = true;
            float delay = GetInteractCount();
            if (taskStatus == Task.eTaskStatus.PENDING)
            {
                ShowTaskMarkerCmd showCmd = new ShowTaskMarkerCmd();
                showCmd.target = this;
                Publish(showCmd);
            }

            if (taskStatus == Task.eTaskStatus.RUNNING)
            {
                if (!string.IsNullOrEmpty(this.interactionText))
                {
                    ShowFloatText textCmd = new ShowFloatText();
                    textCmd.position = GetFXPosition();
                    textCmd.text = TR._(interactionText);
                    Publish(textCmd);
                }

                if (!string.IsNullOrEmpty(fxProgress))
                {
                    PlayFXCmd cmd = new PlayFXCmd();
                    cmd.fxName = fxProgress;
                    cmd.position = GetFXPosition();
                    cmd.timeout = delay;
                    cmd.owner = this;
                    Publish(cmd);
                }

                if (!string.IsNullOrEmpty(this.fxProgressSpell) && this.spellService.IsSpellRunning(eSpellType.WORK_FAST))
                {
                    PlayFXCmd cmd = new PlayFXCmd();
                    cmd.fxName = fxProgressSpell;
                    cmd.position = GetFXPosition();
                    cmd.timeout = delay;
                    cmd.owner = this;
                    Publish(cmd);
                }

                // The bar appears only for tasks longer than 1. An actiontime of 0.5 shows none,
                // while 3 shows one. The same test gates hiding the bar and sending progress
                // updates.
                if (delay > 1f)
                {
                    ShowSimplebarCmd cmd = new ShowSimplebarCmd();
                    cmd.target = this;
                    Publish(cmd);
                }

                TaskRunning();
            }

            // The marker shown at PENDING is hidden as soon as work starts or the task ends
            // without finishing.
            if (taskStatus == Task.eTaskStatus.RUNNING
                || taskStatus == Task.eTaskStatus.CANCELLED
                || taskStatus == Task.eTaskStatus.INTERRUPTED)
            {
                HideTaskMarkerCmd cmd = new HideTaskMarkerCmd();
                cmd.target = this;
                Publish(cmd);
            }

            if (taskStatus == Task.eTaskStatus.FINISHED
                || taskStatus == Task.eTaskStatus.CANCELLED
                || taskStatus == Task.eTaskStatus.INTERRUPTED
                )
            {
                eventOnDisabled = false;
            }

            // An interrupted task leaves the entity clickable again.
            if (taskStatus == Task.eTaskStatus.INTERRUPTED)
            {
                isEnabled = true;
            }

            if (taskStatus == Task.eTaskStatus.INTERRUPTED || taskStatus == Task.eTaskStatus.FINISHED)
            {
                if (delay > 1f)
                {
                    HideSimplebarCmd cmd = new HideSimplebarCmd();
                    cmd.target = this;
                    Publish(cmd);
                }

                if (!string.IsNullOrEmpty(fxProgress))
                {
                    StopFxByNameCmd cmd = new StopFxByNameCmd();
                    cmd.owner = this;
                    cmd.fxName = fxProgress;
                    Publish(cmd);
                    cmd = new StopFxByNameCmd();
                    cmd.owner = this;
                    cmd.fxName = fxProgressSpell;
                    Publish(cmd);
                }
            }

            // eventOnDisabled is still true here only for PENDING and RUNNING, so hints are hidden
            // for those and for FINISHED, but not for CANCELLED or INTERRUPTED.
            if (taskStatus == Task.eTaskStatus.FINISHED || eventOnDisabled)
            {
                HideHintCmd hintCmd = new HideHintCmd();
                hintCmd.target = this;
                Publish(hintCmd);

                HideOutlineHintCmd cmd = new HideOutlineHintCmd();
                cmd.target = this;
                Publish(cmd);
            }

            if (taskStatus == Task.eTaskStatus.FINISHED)
                OnTaskFinished();
        }

        /// <summary>
        /// Same steps as OnTaskStatus, except eventOnDisabled is cleared at the start and never
        /// set, so hover and click input stay active during the task and hints are hidden only on
        /// FINISHED.
        /// </summary>
        public void OnTaskStatusBuilding(Task.eTaskStatus taskStatus)
        {
            eventOnDisabled = false;
            float delay = GetInteractCount();
            if (taskStatus == Task.eTaskStatus.PENDING)
            {
                ShowTaskMarkerCmd showCmd = new ShowTaskMarkerCmd();
                showCmd.target = this;
                Publish(showCmd);
            }

            if (taskStatus == Task.eTaskStatus.RUNNING)
            {
                if (!string.IsNullOrEmpty(this.interactionText))
                {
                    ShowFloatText textCmd = new ShowFloatText();
                    textCmd.position = GetFXPosition();
                    textCmd.text = TR._(interactionText);
                    Publish(textCmd);
                }

                if (!string.IsNullOrEmpty(fxProgress))
                {
                    PlayFXCmd cmd = new PlayFXCmd();
                    cmd.fxName = fxProgress;
                    cmd.position = GetFXPosition();
                    cmd.timeout = delay;
                    cmd.owner = this;
                    Publish(cmd);
                }

                if (!string.IsNullOrEmpty(this.fxProgressSpell) && this.spellService.IsSpellRunning(eSpellType.WORK_FAST))
                {
                    PlayFXCmd cmd = new PlayFXCmd();
                    cmd.fxName = fxProgressSpell;
                    cmd.position = GetFXPosition();
                    cmd.timeout = delay;
                    cmd.owner = this;
                    Publish(cmd);
                }


                if (delay > 1f)
                {
                    ShowSimplebarCmd cmd = new ShowSimplebarCmd();
                    cmd.target = this;
                    Publish(cmd);
                }

                TaskRunning();
            }

            if (taskStatus == Task.eTaskStatus.RUNNING
                || taskStatus == Task.eTaskStatus.CANCELLED
                || taskStatus == Task.eTaskStatus.INTERRUPTED)
            {
                HideTaskMarkerCmd cmd = new HideTaskMarkerCmd();
                cmd.target = this;
                Publish(cmd);
            }

            if (taskStatus == Task.eTaskStatus.INTERRUPTED)
            {
                isEnabled = true;
            }

            if (taskStatus == Task.eTaskStatus.INTERRUPTED || taskStatus == Task.eTaskStatus.FINISHED)
            {
                if (delay > 1f)
                {
                    HideSimplebarCmd cmd = new HideSimplebarCmd();
                    cmd.target = this;
                    Publish(cmd);
                }

                if (!string.IsNullOrEmpty(fxProgress))
                {
                    StopFxByNameCmd cmd = new StopFxByNameCmd();
                    cmd.owner = this;
                    cmd.fxName = fxProgress;
                    Publish(cmd);

                    cmd = new StopFxByNameCmd();
                    cmd.owner = this;
                    cmd.fxName = fxProgressSpell;
                    Publish(cmd);
                }
            }

            if (taskStatus == Task.eTaskStatus.FINISHED)
            {
                HideHintCmd hintCmd = new HideHintCmd();
                hintCmd.target = this;
                Publish(hintCmd);

                HideOutlineHintCmd cmd = new HideOutlineHintCmd();
                cmd.target = this;
                Publish(cmd);
            }

            if (taskStatus == Task.eTaskStatus.FINISHED)
                OnTaskFinished();
        }


        /// <summary>
        /// Used at the end of OnTaskFinished so that, if the mouse is still over this object, the
        /// hover logic runs again and the hints are refreshed without the mouse moving.
        /// </summary>
        public virtual void CheckInputEnter()
        {
            InputService isrv = uFrame.Kernel.uFrameKernel.Container.Resolve<InputService>();


            GameObject obj = isrv.GetObjectUnderMouse();
            if (obj == gameObject)
            {
                OnInputEnter();
                Debug.Log("Simulate input entering!");
            }
        }

        public virtual void RemoveFromPath()
        {
            PathRemoveObjectLinkCmd pathCmd = new PathRemoveObjectLinkCmd();
            pathCmd.target = this.gameObject;
            Publish(pathCmd);
        }

        /// <summary>
        /// Largest Count in produce, or 0 when the list is empty.
        /// </summary>
        protected virtual int GetMaxProduceCount()
        {
            int max = 0;
            foreach (Resource item in produce)
            {
                max = System.Math.Max(item.Count, max);
            }
            return max;
        }

        /// <summary>
        /// Returns false here. An override returning true makes OnTaskFinished empty all produce in
        /// one trip whatever the worker can carry.
        /// </summary>
        public virtual bool IgnoreBagLimit()
        {
            return false;
        }

        /// <summary>
        /// Only the first assigned worker's type and carry limit are checked. Example: produce
        /// counts 10 and 4, a WORKER that carries 6. Since 10 is over 6, the counts become 4 and 0,
        /// the counter and building are updated, and the method returns with the object still
        /// active. On the next finish the largest count, 4, fits, so every count is set to 0 and
        /// the rest runs. With no workers the counts stay unchanged.
        /// </summary>
        public virtual void OnTaskFinished()
        {
            if (!string.IsNullOrEmpty(fxFinished))
            {
                PlayFXCmd cmd = new PlayFXCmd();
                cmd.fxName = fxFinished;
                cmd.position = GetFXPosition();
                cmd.owner = this;
                Publish(cmd);
            }

            isTaskCompleted = true;

            var goalCmd = new GoalEventCmd();
            goalCmd.ev = "TASK_FINISHED";
            goalCmd.data = new object[] { guid };
            Publish(goalCmd);

            int max = GetMaxProduceCount();

            WorkerManager workerManager = uFrame.Kernel.uFrameKernel.Container.Resolve<WorkerManager>();
            WorkerEntity[] workers = workerManager.GetWorkersForTaskTarget(this);

            if (workers.Length > 0)
            {
                if (workers[0].workerType == WorkerEntity.eWorkerType.WORKER && workers[0].ResourceMaxCarryCount < max && !IgnoreBagLimit())
                {
                    max = 0;

                    // если ресурсов больше чем можно, то начинается итераионный процесс
                    for (int i = 0; i < produce.Length; i++)
                    {
                        // Only counts above the capacity keep a remainder, and max collects the
                        // largest remainder. Counts at or below the capacity are taken whole.
                        if (produce[i].Count > workers[0].ResourceMaxCarryCount)
                        {
                            produce[i].Count -= workers[0].ResourceMaxCarryCount;
                            max = System.Math.Max(produce[i].Count, max);
                        }
                        else
                        {
                            produce[i].Count = 0;
                        }
                    }

                    if (this.Counter != null)
                    {
                        ChangeCounterInAnimation();
                    }

                    if (this.ProducedBy != null)
                    {
                        this.ProducedBy.ResourcesTaken();
                    }

                    // Resetting the flag on this early return is needed because the removal,
                    // deactivation and worker notifications further down are skipped.
                    isTaskStarted = false;

                    return;
                }
                else
                {
                    for (int i = 0; i < produce.Length; i++)
                    {
                        produce[i].Count = 0;
                    }

                    if (this.ProducedBy != null)
                    {
                        this.ProducedBy.ResourcesTaken();
                    }
                }
            }

            if (removeFromPathOnFinished)
            {
                RemoveFromPath();
            }

            if (fsm != null)
            {
                fsm.SendEvent("ON_RESOURCE_TASK_FINISHED");
            }

            if (deactivateOnFinished)
            {
                // Deactivating does not stop this method; the commands below are still published.
                gameObject.SetActive(false);
            }

            // The generic fx-repairs effect is played only when no fxFinished effect was played at
            // the start of this method.
            if (!string.IsNullOrEmpty(repairText) && isNeedShowRepairText)
            {
                if (string.IsNullOrEmpty(fxFinished))
                {
                    var fxCmd = new PlayFXCmd();
                    fxCmd.position = GetFXPosition();
                    fxCmd.fxName = "fx-repairs";
                    Publish(fxCmd);
                }

                var textCmd = new ShowFloatText();
                textCmd.position = GetFXPosition();
                textCmd.text = TR._(repairText);
                Publish(textCmd);
            }

            if (this.Counter != null)
            {
                var cmd = new HideResourceCounter();
                cmd.target = this.Counter;
                Publish(cmd);
            }

            // A fresh task lookup after finishing; each worker receives its result through
            // TaskFinished.
            RequestTaskCmd cmdR = new RequestTaskCmd();
            cmdR.taskTarget = this;
            Publish(cmdR);

            for (int i = 0; i < workers.Length; i++)
            {
                workers[i].TaskFinished(cmdR.result);
            }

            CheckInputEnter();
        }

        /// <summary>
        /// Closes the tutorial only while lock type 1 is active and both inputs differ from what it
        /// waits for. A left click (true, true) closes it when isMouseEnter and isWaitForRightMouse
        /// are both false. A hover (false, true) needs isMouseEnter true. A right click (true,
        /// false) needs isWaitForRightMouse true.
        /// </summary>
        public virtual void DisableTutorial(bool onClick = true, bool leftMouse = true)
        {
            if (this.TutorialService.isTutorLockType1 && onClick != this.TutorialService.isMouseEnter && leftMouse != this.TutorialService.isWaitForRightMouse)
            {
                this.TutorialService.CloseTutorial();
            }
        }

        public float GetInteractCount()
        {
            return interactCount;
        }

        public float GetInteractAction()
        {
            return interactAction;
        }

        public Vector3 GetTaskMarkerPosition()
        {
            return transform.TransformPoint(taskMarkerOffset);
        }

        /// <summary>
        /// A soundmode value above 0 selects MODE1; 0, negative or missing selects MODE2.
        /// </summary>
        public eSoundMode GetInteractSoundMode()
        {
            if (this.config.GetInt("soundmode", 0) > 0)
            {
                return eSoundMode.MODE1;
            }

            return eSoundMode.MODE2;
        }

        public string GetInteractSoundKey()
        {
            return this.config.GetString("soundkey", string.Empty);
        }

        /// <summary>
        /// Forwards progress only when a bar was shown, using the same threshold of 1 as
        /// OnTaskStatus.
        /// </summary>
        public void OnTaskProgress(float progress)
        {
            if (GetInteractCount() > 1)
            {
                var cmd = new ProgressSimplebarCmd();
                cmd.target = this;
                cmd.progress = progress;
                Publish(cmd);
            }
        }

        #endregion

        #region IHintable & IOutlineHintable realization

        public eHintType hintType;

        public virtual eHintType GetHintType()
        {
            return hintType;
        }
        public virtual float GetHintScale()
        {
            return hintScale;
        }
        /// <summary>
        /// Uses the centre of the first sprite renderer's bounds, flattened to z 0. Without sprites
        /// it falls back to the FX point, whose z is 5 units lower.
        /// </summary>
        public virtual Vector3 GetOutlineHintPosition()
        {
            if (this.spriteRenderers.Length > 0)
                return new Vector3(spriteRenderers[0].bounds.center.x, spriteRenderers[0].bounds.center.y, 0f);
            else
                return GetFXPosition();
        }
        /// <summary>
        /// Asks the task service on every call rather than caching the answer.
        /// </summary>
        public virtual bool IsOutlineAvailable()
        {
            return uFrame.Kernel.uFrameKernel.Container.Resolve<TaskService>().IsAvailable(this);
        }
        #endregion
    }
}
