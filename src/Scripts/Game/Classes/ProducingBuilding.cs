/*
 * Runs a building that, once built, drops resource piles on the map and stops when its pile is
 * full. A DayLeftEvent triggers Produce, which either spawns a new pile and flies it to
 * producePoint (FinishRes runs when it lands) or tops up the existing pile to a configured cap.
 * When the cap is reached it switches to WAITING and publishes a sleep event, and ResourcesTaken
 * returns it to PRODUCING. A snowstorm sets a tap counter that blocks production until the player
 * taps it down to zero; taps are used up before base input handling. The state, the produced pile
 * and tapCount are shared by all these handlers.
 */
using Assets.Game.Services;
using Game.Services;
using uFrame.Kernel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
    public class ProducingBuilding : BaseBuilding
    {
        /// <summary>
        /// Shown while tapCount is above zero and hidden when it reaches zero; if it is left unset,
        /// the counter still works with no visual.
        /// </summary>
        public GameObject iceGameObject;

        /// <summary>
        /// Duration passed to OnResourcesModifiedExternally whenever a pile's counts change.
        /// </summary>
        private const float resourceTimeAnimation = 0.2f;

        public string specialSound;

        /// <summary>
        /// Offset from the building for the fast-output spell effect; a near-zero value (squared
        /// length under 0.01) falls back to half a unit up.
        /// </summary>
        public Vector3 fxSpellPosition = new Vector3();

        /// <summary>
        /// Landing offset for a new pile, relative to the building; the flight ends at producePoint
        /// plus transform.position.
        /// </summary>
        [HideInInspector]
        public Vector3 producePoint = new Vector3();

        private GameObject producedResource = null;
        
        private TaskService taskService;
        
        public bool visibleProducingIcon;
        public bool fxResourceDevelopment = true;
        private GameObject sleepPanel = null;
        /// <summary>
        /// Starts as BROKEN, the enum's first value, until StartProducing runs; day ticks produce
        /// only while PRODUCING, and a full pile moves it to WAITING.
        /// </summary>
        private eState state;
        private float currentTime;
        /// <summary>
        /// Adds up frame time so OnUpdate sends its FSM event at most about once per second.
        /// </summary>
        private float sendEventTimeout;

        private int _tapCount;

        /// <summary>
        /// The most recently spawned pile, reused for top-ups while it is active; it is replaced
        /// when it is inactive or when its pickup task started on an empty pile.
        /// </summary>
        private GameObject produced;

        /// <summary>
        /// Negative values are clamped to zero: setting -1 stores 0 and hides the ice, while
        /// setting 3 shows it.
        /// </summary>
        public int tapCount
        {
            get { return _tapCount; }
            set
            {
                _tapCount = Mathf.Clamp(value, 0, int.MaxValue);
                if (iceGameObject != null)
                {
                    if (_tapCount == 0)
                    {
                        iceGameObject.SetActive(false);
                    }
                    else
                    {
                        iceGameObject.SetActive(true);
                    }
                }
            }
        }

        public override void OnSceneLoaded()
        {
            base.OnSceneLoaded();
            // A level-zero building stays BROKEN here, and OnLevelIncrease starts it later.
            if (level > 0)
            {
                StartProducing();
            }
            // The DayLeftEvent handler reads taskService, so it has to be resolved before a day
            // event reaches this building.
            this.taskService = uFrameKernel.Container.Resolve<TaskService>();
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            // Resetting through the property also hides the ice object at startup.
            tapCount = 0;

            // A day tick produces only when the building is PRODUCING, no task targets it and no
            // storm has frozen it.
            OnEvent<DayLeftEvent>()
                .Subscribe(x =>
                {
                    if (state == eState.PRODUCING && taskService.GetTaskForTarget(this) == null && tapCount == 0)
                        Produce();
                });

            OnEvent<OnSpellStartedEvent>()
                .Subscribe(mEvent =>
                {
                    // The fast-output effect is shown only on buildings with a level above zero.
                    if (mEvent.spellType != eSpellType.FAST_RESOURCES_OUTPUT || level <= 0)
                        return;
                    var e = new PlayFXCmd();
                    e.fxName = "fx-resources-fast";
                    // Example: with fxSpellPosition left at zero, the effect plays at
                    // transform.position + (0, 0.5, 0).
                    e.position = transform.position + (fxSpellPosition.sqrMagnitude < 0.01f ? Vector3.up / 2f : fxSpellPosition);
                    e.owner = this;
                    e.timeout = 0f;                    
                    this.Publish(e);
                });

            OnEvent<OnSpellStoppedEvent>()
                .Subscribe(mEvent =>
                {
                    // The stop has no level check; it targets the effect by name and owner.
                    if (mEvent.spellType != eSpellType.FAST_RESOURCES_OUTPUT)
                        return;
                    StopFxByNameCmd stopFxByName = new StopFxByNameCmd();
                    stopFxByName.owner = this;
                    stopFxByName.fxName = "fx-resources-fast";

                    this.Publish(stopFxByName);
                });

            OnEvent<StartSnowStormEvent>()
                .Subscribe(mEvent =>
                {
                    // A storm freezes only a producing building that is not frozen already, and
                    // the event supplies the number of taps needed.
                    if (tapCount != 0 || state != eState.PRODUCING) return;
                    tapCount = mEvent.tapCount;
                });
        }

        public override void OnLevelIncrease()
        {
            base.OnLevelIncrease();
            // Only a BROKEN building restarts here, so upgrading a WAITING building leaves it
            // waiting.
            if (state == eState.BROKEN)
                StartProducing();
        }

        public virtual void StartProducing()
        {
            state = eState.PRODUCING;
        }

        public override void OnInputDown()
        {
            // While frozen, taps chip at the ice and never reach base input handling; for example,
            // tapCount 3 needs three taps, and the third brings it to 0 and hides the ice.
            if (tapCount > 0)
            {
                // A depth of 2 units from the camera puts the hit effect just in front of the
                // view, under the cursor.
                var mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 2.0f);
                var clickPoint = Camera.main.ScreenToWorldPoint(mousePos);
                
                var e = new PlayFXCmd();
                e.fxName = "fx-ice-hit";
                e.owner = this;
                e.timeout = 0f;
                e.position = clickPoint;
                this.Publish(e);

                tapCount -= 1;
                
                SoundManager.GetInstance().PlaySound(clickPoint, "ice_crash");

                // отключить обучение !!!
                if (tapCount == 0)
                {
                    DisableTutorial(true);                    
                }
                return;
            }
            base.OnInputDown();
        }
        
        public override void OnInputEnter()
        {
            // Hover is handled when the building is enabled, or when it is disabled but
            // eventOnDisabled is set.
            if (isEnabled || eventOnDisabled)
            {
                base.OnInputEnter();

                var cmd = new RequestTaskCmd
                {
                    taskTarget = this
                };
                Publish(cmd);

                // The result is read right after Publish, so the handler must fill it during that
                // call; the hint shows only when no task exists or the task has finished, and the
                // producing bar only for a built, producing building.
                if (cmd.result == null || cmd.result.status == Task.eTaskStatus.FINISHED)
                    Publish(new ShowHintCmd()
                        {
                            target = this,
                            showProducingbar = level > 0 && state == eState.PRODUCING
                        });


                Publish(new ShowOutlineHintCmd() {target = this});
            }
        }

        /// <summary>
        /// Spawns a pile prefab picked by the first produced type (WOOD loads
        /// SimpleResources/wood), copies this building's counts into it and flies it along a
        /// three-point arc to producePoint, with FinishRes as the completion callback.
        /// </summary>
        GameObject BeginningProducingResources(Vector3 producePointPos, Vector3 transformPosition, Transform producedParent)
        {
            // An inactive leftover pile is destroyed before it is replaced; an active one is only
            // dropped from this field and stays in the scene.
            if (produced != null && !produced.activeSelf)
                Destroy(produced);
            
            var typeName = string.Empty;

            var prepareResources = GetProduce();
            if (prepareResources != null && prepareResources.Length > 0)
            {
                typeName = prepareResources[0].Type.ToString().ToLower();
            }

            produced = Instantiate(Resources.Load("SimpleResources/" + typeName)) as GameObject;
            if (produced != null)
            {
                produced.SendMessage("OnSceneLoaded");
                produced.transform.parent = producedParent;
                produced.transform.position = transformPosition;
                
                var pile = produced.GetComponent<ResourceMapEntity>();
                if (pile != null)
                {
                    pile.ProducedBy = this;
                    // Counts are copied index by index, so the prefab's produce array must be at
                    // least as long as this building's.
                    for (int i = 0; i < produce.Length; i++)
                    {
                        pile.produce[i].Count = produce[i].Count;
                    }
                    
                    // The pile draws one layer above default while flying, and FinishRes puts it
                    // back on DEFAULT.
                    pile.SetMapLayer((int)eVirtualSortingLayer.DEFAULT_PLUS_1);
                }
                
                // The midpoint sits halfway to the landing point, raised by one unit: producePoint
                // (2,0,0) gives a path through (1,1,0) that ends at (2,0,0), all relative to the
                // building.
                var middleProducePoint = transformPosition + new Vector3(producePointPos.x * 0.5f, (producePointPos.y * 0.5f) + 1, producePointPos.z * 0.5f);
                
                iTween.MoveTo(produced, iTween.Hash("path", new Vector3[]
                {
                    transformPosition,
                    middleProducePoint,
                    producePointPos + transformPosition,
                }, "time", 1.0f, "oncomplete", "FinishRes", "oncompletetarget", gameObject));
                iTween.PunchScale(produced, iTween.Hash("amount", Vector3.one * 0.3f));
                produced.SendMessage("PunchHighlight",SendMessageOptions.DontRequireReceiver);
            }
            return produced;
        }

        /// <summary>
        /// Adds this building's counts to the existing pile, capping each slot at maxResInPile, and
        /// puts the building to sleep once any slot reaches the cap.
        /// </summary>
        GameObject ContinuationProducingResources(int maxResInPile, ResourceMapEntity resource)
        {
            if (produced != null && resource != null)
            {
                int maxOldResources = 0;
                for (int i = 0; i < produce.Length; i++)
                {
                    // The largest count any slot would have after the add; it decides only whether
                    // to sleep.
                    maxOldResources = Mathf.Max(maxOldResources, resource.produce[i].Count + produce[i].Count);                                          
                }

                // Sleep starts when a slot would land exactly on the cap, not only when it would
                // go past it.
                if (maxOldResources >= maxResInPile)
                {
                    ShowSleepingStatus();
                    state = eState.WAITING;
                }

                int countAdd = 0;
                for (int i = 0; i < produce.Length; i++)
                {
                    var newResources = resource.produce[i].Count + produce[i].Count;
                    // Example: with cap 10, a pile of 8 and produce of 3, the sum 11 is over 10,
                    // so only 2 are added and the slot ends at 10; a slot already at 10 gets 0.
                    var addonResources = newResources <= maxResInPile ? produce[i].Count : (maxResInPile - resource.produce[i].Count);

                    countAdd += addonResources;
                    resource.produce[i].Count += addonResources;
                }

                // The punch and refresh run only when something was actually added.
                if (countAdd > 0)
                {
                    iTween.PunchScale(produced, iTween.Hash("amount", Vector3.one * 0.5f, "time", 0.5f));
                    produced.SendMessage("PunchHighlight",SendMessageOptions.DontRequireReceiver);
                    resource.OnResourcesModifiedExternally(resourceTimeAnimation);
                }
            }
            return produced;
        }
        
        public virtual void Produce()
        {
            // With no produce entries, only the floating-resources hint is published.
            if (produce != null && produce.Length > 0)
            {
                if (!string.IsNullOrEmpty(specialSound))
                {
                    SoundManager.GetInstance().PlaySound(transform.position, specialSound);
                }

                if (fsm != null)
                {
                    fsm.Fsm.Event("RES_PRODUCED");
                }
                ResourceMapEntity pile = produced == null ? null : produced.GetComponent<ResourceMapEntity>();
                // The first slot's count, or zero when there is no pile or its produce array is
                // empty.
                int oldCount = pile == null ? 0 : (pile.produce == null || pile.produce.Length <= 0 ? 0 : pile.produce[0].Count);

                var root = GameObject.Find("root");

                var section = ConfigDatabase.instance.GetSection("globalsettings", "global");
                // The cap defaults to 10 when the config section or key is missing.
                var maxResInPile = (section == null) ? 10 : section.GetInt("balance.maxresinpile", 10);

                
                // A new pile is spawned when there is none, when it is inactive, or when its
                // pickup task has started while its first slot is empty; otherwise the existing
                // pile is topped up.
                producedResource = (produced == null || !produced.activeSelf
                                    || (pile != null
                                        && pile.isTaskStarted
                                        && oldCount <= 0)
                                        ? BeginningProducingResources(producePoint, transform.position, root == null ? null : root.transform)
                                        : ContinuationProducingResources(maxResInPile, pile));
            }
            // Published on every call, even when produce is empty.
            Publish(new ShowFloatResources
            {
                resources = produce,
                position = GetHintPosition(),
                visibleIcon = visibleProducingIcon,
                activeFxResourceDevelopment = fxResourceDevelopment
            });
        }
    
        public void ShowSleepingStatus()
        {
            var c = new SleepBuildingEvent();
            c.target = this;
            Publish(c);
        }

        /// <summary>
        /// Called once a pile is collected: it resumes PRODUCING, wakes the panel stored by
        /// SetGameObject, and then clears it.
        /// </summary>
        public void ResourcesTaken()
        {
            StartProducing();
            var e = new WakeUpBuildingEvent();
            e.target = sleepPanel;
            Publish(e);            
            sleepPanel = null;
        }

        //чтоб когда подбирались ресы, панель анимировалась
        public void SetGameObject(GameObject obj)
        {
            sleepPanel = obj;
        }

        /// <summary>
        /// Target of the spawn tween's oncomplete; it restores the default layer and refreshes the
        /// pile's display.
        /// </summary>
        public void FinishRes()
        {
            ResourceMapEntity pile = produced == null ? null : produced.GetComponent<ResourceMapEntity>();

            if (pile != null)
            {
                pile.SetMapLayer((int)eVirtualSortingLayer.DEFAULT);
                pile.OnResourcesModifiedExternally(resourceTimeAnimation);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            sendEventTimeout += Time.deltaTime;
            if (sendEventTimeout > 1.0f)
            {
                sendEventTimeout = 0.0f;
                // Once a second, a building that is producing but still frozen sends CAN_PRODUCE
                // to its FSM.
                if (fsm != null && state == eState.PRODUCING && tapCount != 0)
                {
                    fsm.SendEvent("CAN_PRODUCE");
                }
            }
        }
        
        private enum eState
        {
            BROKEN,
            PRODUCING,
            WAITING
        }
    }
}
