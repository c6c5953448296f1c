/*
 * Plays the game automatically in the editor. While enabled, it runs game time at timeScale and on
 * each frame advances tasks, sends simulated taps to ranked map objects for every worker type with
 * free workers, and tries a spell. GetAvailableTargets ranks clickable, available map entities by
 * kind and resource levels. When nothing ranks high, it moves blockers on paths to producing
 * buildings to the front, and it drops objects whose resource is already plentiful. A win panel
 * turns the bot off through isAutoDisable, and OnGUI shows a label while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uFrame.Kernel;
using Game.Classes;
using Game.Components;
using uFrame.IOC;
using Game.Classes.Path;

namespace Game.Services
{
    [WBClassAlias("bs")]
    public class BotService : SystemServiceMonoBehavior
    {
        [uFrame.IOC.Inject] public InputService inputService;
        [uFrame.IOC.Inject] public WorkerManager workerManager;
        [uFrame.IOC.Inject] public TaskService taskService;
        [uFrame.IOC.Inject] public ResourceManager resourceManager;
        [uFrame.IOC.Inject] public SpellService spellService;
        
        private bool isEnabled;
        private bool isAutoDisable;
        
        private ProducingBuilding[] _producingBuildingCache;
        private Path[] _producingBuildingPaths;

        /// <summary>
        /// The Time.timeScale applied while the bot runs; Toggle and the auto-disable path restore
        /// 1.
        /// </summary>
        public float timeScale = 5;

        public override void Setup()
        {
            base.Setup();
        }


        public void Toggle(bool flag)
        {
            isEnabled = flag;
            Time.timeScale = isEnabled ? timeScale : 1;
        }

        public void Update()
        {
            // Acts only in the editor and after the kernel has loaded, so in a build the bot does
            // nothing even when enabled.
            if (Application.isEditor && uFrameKernel.IsKernelLoaded)
            {
                // isAutoDisable is not cleared anywhere in this class, so after a win panel has
                // been seen, each later Toggle(true) is undone on the next frame.
                if (isAutoDisable && isEnabled)
                {
                    isEnabled = !isEnabled;
                    Time.timeScale = isEnabled ? timeScale : 1;
                }

                
                if (isEnabled)
                {
                    // Reapplied on every frame while enabled, overriding any other value set in
                    // the meantime.
                    Time.timeScale = timeScale;
                    ProcessAILogic();
                }



            }
        }

        public void ProcessAILogic()
        {
            
            // Frame names are compared as exact strings returned by the input service.
            if (inputService.GetCurrentFrame() != null && inputService.GetCurrentFrame() == "ui-win-panel")
            {
                isAutoDisable = true;
            }

            if (inputService.GetCurrentFrame() != null && inputService.GetCurrentFrame() == "ui-briefing")
            {
                GameObject.FindObjectOfType<UIBriefingPanel>().Close();
            }

            // taskService.Update is called ten times in a row, here and again after every
            // simulated tap.
            for (int i = 0; i < 10; i++)
            {
                taskService.Update();
            }

            // Worker types are visited in enum order, and targets are fetched again for each type
            // that has a free worker.
            foreach (WorkerEntity.eWorkerType eWorkerType in Enum.GetValues(typeof(WorkerEntity.eWorkerType)))
            {
                if (workerManager.GetFreeWorkerCount(eWorkerType) > 0)
                {
                    var targets = new List<ITaskTarget>(GetAvailableTargets());

                    while (targets.Count > 0 && workerManager.GetFreeWorkerCount(eWorkerType) > 0)
                    {
                        // Simulates a tap by sending OnInputDown to the target's GameObject;
                        // objects without a handler ignore it. The target is dropped from the list
                        // whether or not a worker took it.
                        targets[0].GetGameObject().SendMessage("OnInputDown", SendMessageOptions.DontRequireReceiver);
                        for (int i = 0; i < 10; i++)
                        {
                            taskService.Update();
                        }

                        targets.RemoveAt(0);
                    }
                }
            }

            spellService.TryUseAnySpell();
        }

        ITaskTarget[] GetAvailableTargets()
        {
            // Set inside the sort key below; that sort runs during ToArray, so the flag is final
            // when it is tested after the cache block.
            bool haveHighPriorityObjects = false;

            var map = GameObject.FindObjectsOfType<ResourceMapEntity>();

            map = map.Where(x => taskService.IsAvailable(x) && taskService.IsClickable(x))
                .OrderByDescending(x =>
                {
                    // Scores add up: a non-empty guid adds 9, a MainBuilding 9, a
                    // ProducingBuilding 10 and any other BaseBuilding 2. A restorable resource
                    // adds 10 if the amount of its first produced resource is below 0.2 and
                    // subtracts 5 otherwise. For example, a ProducingBuilding with a guid scores
                    // 19 and sorts ahead of a MainBuilding without one.
                    float priority = 0;

                    if (string.IsNullOrEmpty( x.guid) == false)
                    {
                        priority += 9;
                        haveHighPriorityObjects = true;
                    }

                    if (x is MainBuilding)
                    {
                        priority += 9;
                        haveHighPriorityObjects = true;
                    }

                    if (x is BaseBuilding)
                    {
                        if (x is ProducingBuilding)
                        {
                            priority += 10;
                            haveHighPriorityObjects = true;
                        }
                        else
                        {
                            priority += 2;
                        }
                    }

                    // Restorable resources never set haveHighPriorityObjects, whatever their
                    // score.
                    if (x is ResourceRestoreable)
                    {
                        Resource[] resources = x.GetProduce();
                        if (resources != null && resources.Length > 0)
                        {
                            var val = resourceManager.GetResourceAmount(resources[0].Type);

                            if (val < 0.2f)
                            {
                                priority += 10;
                            }
                            else
                            {
                                priority -= 5;
                            }
                        }
                    }

                    return priority;
                })
                .ToArray();

            // Producing buildings and the paths to them are gathered on the first call only and
            // reused by later calls.
            if (_producingBuildingCache == null)
            {
                _producingBuildingCache = GameObject.FindObjectsOfType<ProducingBuilding>();

                _producingBuildingPaths = _producingBuildingCache
                    .Select(x => taskService.GetPathToTarget(x)).ToArray();

                _producingBuildingCache.OrderBy(x => taskService.GetPathToTarget(x).GetBarriersCount());
            }

            if (haveHighPriorityObjects == false)
            {
                // With no high-priority object, entities that lie on a path to any producing
                // building move to the front. OrderBy is stable, so the earlier score order holds
                // within each group.
                map = map.OrderBy(x =>
                {
                    for (int i = 0; i < _producingBuildingPaths.Length; i++)
                    {
                        if (_producingBuildingPaths[i].HasBarrier(x.GetGameObject()))
                        {
                            return 0;
                        }
                    }

                    return 1;
                }).ToArray();
            }

            // Final filter: drops restorables whose first resource is already at its maximum and
            // traders whose first resource amount is above 0.5.
            map = map.Where(x =>
                {
                    if (x is ResourceRestoreable)
                    {
                        Resource[] resources = x.GetProduce();
                        if (resources != null && resources.Length > 0 && resourceManager.IsMaxResource(resources[0].Type))
                        {
                            return false;
                        }
                    }

                    if (x is TraderEntity)
                    {
                        Resource[] resources = x.GetProduce();
                        if (resources != null && resources.Length > 0)
                        {
                            if (resourceManager.GetResourceAmount(resources[0].Type) > 0.5f)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }).ToArray();

            return map;
        }

        public void OnGUI()
        {
            if (isEnabled)
            {
                // A fixed 300 by 100 area at the top-left corner of the screen.
                GUILayout.BeginArea(new Rect(0, 0, 300, 100)); 
                GUILayout.Label("AI enabled");
                GUILayout.EndArea();
            }
        }
    }
}
