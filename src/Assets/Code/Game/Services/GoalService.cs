/*
 * Tracks level goals. When a GameScene loads, it builds a BaseGoal for each non-hidden id in the
 * level config's "goal" list, creating each by reflection from its "type" key, and gives each goal
 * a pooled UI entry. GoalEventCmd events go to every current goal, and both these events and
 * resource changes lead to a completion check in UpdateGoals. Completed goals are removed,
 * recorded, can activate follow-up goals and lose their UI entry after a delay. When none remain,
 * the service broadcasts GOALS_COMPLETED to a parent PlayMaker FSM and publishes LevelGameWin. NPC
 * targets of the goals get markers through CreateNewNPCMarker commands.
 */
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using Game.Classes.Goals;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using Game.Components;
using System.Linq;
using Game.Classes;
using Game.Services;
using System;

namespace Game.Services
{
    public class GoalEventCmd
    {
        public string ev;
        public object[] data;
    }

    /// <summary>
    /// Этот сервис организует отслеживание выполнения задач и визуальное отображение выполненных задач
    /// </summary>
    [uFrameService]
    public class GoalService : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;

        public Transform panelTransform;
        /// <summary>
        /// Name of the panel's first child, which serves both as the pool key and as the template
        /// for UI goal entries.
        /// </summary>
        public string poolName;

        private List<BaseGoal> currentGoals = new List<BaseGoal>();
        /// <summary>
        /// Ids of goals completed since the last GameScene load.
        /// </summary>
        private List<string> completedGoals = new List<string>();

        public List<UIGoalEntity> currentUIGoals = new List<UIGoalEntity>();

        public override void Setup()
        {
            base.Setup();

            // Only loads whose root is a GameScene rebuild the goals; other scenes leave them
            // unchanged.
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                completedGoals = new List<string>();
                CreateGoals();
            });

            this.OnEvent<GoalEventCmd>().Subscribe(x =>
            {
                OnGoalEvent(x.ev, x.data);
            });

            this.OnEvent<EventResourcesChanged>().Subscribe(x =>
            {
                UpdateGoals();
            }); 

            InitUI();
        }

        /// <summary>
        /// Every goal sees every event, and completion is checked right after.
        /// </summary>
        private void OnGoalEvent(string ev, params object[] data)
        {
            for (int i=0; i<currentGoals.Count; i++)
            {
                currentGoals[i].OnEvent(ev, data);
            }
            UpdateGoals();
        }

        public string[] GetStringGoals()
        {
           // Goals whose section has hidden=true are left out, including any that entered the list
           // through activation.
           return currentGoals.Where(x=>!x.accessor.GetBool("hidden", false)).Select(x => x.GetDescription()).ToArray();
        }       

        /// <summary>
        /// Completed goals are first collected and then removed in a second loop, because removing
        /// from currentGoals while indexing through it would skip entries. The completion sound
        /// plays once per completed goal.
        /// </summary>
        private void UpdateGoals()
        {
            List<BaseGoal> removeGoals = null;

            for (int i = 0; i < currentGoals.Count; i++)
            {
                if (currentGoals[i].IsComplete())
                {
                    if (removeGoals == null)
                    {
                        removeGoals = new List<BaseGoal>();
                    }

                    removeGoals.Add(currentGoals[i]);

                    //Выполняем звук выполнения задачи
                    SoundManager.GetInstance().PlaySound("job _done");
                    continue;
                }
            }

            if (removeGoals != null)
            {
                for (int i = 0; i < removeGoals.Count; i++)
                {
                    var goal = removeGoals[i];
                    completedGoals.Add(goal.id);

                    currentGoals.Remove(goal);

                    //if goal has activate option, creating addition goal
                    IniSectionAccessor accessor = goal.accessor;
                    // Each id in the completed goal's "activate" list is looked up among this
                    // level's goal sections and added to currentGoals. This is the only way goals
                    // skipped by CreateGoals as hidden can become active.
                    foreach (var id in accessor.GetStringArray("activate"))
                    {
                        BaseGoal activateGoal = CreateGoalById(id);
                    }

                    StartCoroutine(RemoveUIGoal(goal));

                    // Checked after each removal and after follow-ups have been added, so the win
                    // fires once, and only when no goals and no activated follow-ups remain.
                    if (currentGoals.Count == 0)
                    {
                        //проигрываем звук выполнения всех задач
                        SoundManager.GetInstance().PlaySound("game_complete");

                        // GetComponentInParent searches this object and then its parents; without
                        // an FSM only the broadcast is skipped.
                        PlayMakerFSM fsm = GetComponentInParent<PlayMakerFSM>();
                        if (fsm) { fsm.Fsm.BroadcastEvent("GOALS_COMPLETED"); }

                        //посылаем объявление о победе
                        Publish(new LevelGameWin());
                    }
                }
            }

            UpdateUIGoals();
        }

        private BaseGoal CreateGoalById(string id)
        {
            IniSectionAccessor goalAccessor = FindGoalAccessorById(id);
            // The id must match the "id" key of one of the level's goal sections, since
            // FindGoalAccessorById returns null otherwise. GetType is called with throwOnError and
            // ignoreCase, so the type name may differ in letter case, but an unknown type throws.
            string typeName = "Game.Classes.Goals." + goalAccessor.GetString("type", string.Empty);

            Type type = System.Reflection.Assembly.GetExecutingAssembly().GetType(typeName, true, true);

            // The goal type needs a constructor that takes the IniSectionAccessor.
            BaseGoal newGoal = System.Activator.CreateInstance(type, goalAccessor) as BaseGoal;
            currentGoals.Add(newGoal);

            AddUIGoal(currentGoals[currentGoals.Count - 1]);

            return newGoal;
        }

        private IniSectionAccessor FindGoalAccessorById(string id)
        {
            // Linear search over the level's "goal" sections in the "levelbalance" config; the
            // first section with a matching id wins.
            string[] goalIds = uFrameKernel.Container.Resolve<LevelSettingsService>().levelConfig.GetStringArray("goal");
            for (int i = 0; i < goalIds.Length; i++)
            {
                IniSectionAccessor goalAccessor = ConfigDatabase.instance.GetSection("levelbalance", goalIds[i]);
                if (goalAccessor.GetString("id", string.Empty) == id)
                {
                    return goalAccessor;
                }
            }
            return null;
        }

        private void CreateGoals()
        {
            string[] goalIds = uFrameKernel.Container.Resolve<LevelSettingsService>().levelConfig.GetStringArray("goal");

            // Sections marked hidden are skipped here and can only be added later through another
            // goal's "activate" list.
            currentGoals = new List<BaseGoal>();
            for (int i = 0; i < goalIds.Length; i++)
            {
                IniSectionAccessor goalAccessor = ConfigDatabase.instance.GetSection("levelbalance", goalIds[i]);
                if (!goalAccessor.GetBool("hidden", false))//если квест не скрытый - устанавливаем список квестов
                {
                    string typeName = "Game.Classes.Goals." + goalAccessor.GetString("type", string.Empty);
                    Type type = System.Reflection.Assembly.GetExecutingAssembly().GetType(typeName, true, true);
                    currentGoals.Add(System.Activator.CreateInstance(type, goalAccessor) as BaseGoal);
                    AddUIGoal(currentGoals[currentGoals.Count - 1]);
                }
            }
        }

        #region UI
        public void InitUI()
        {
            // Returns early once panelTransform is set, so the pool registration and the unload
            // subscription below happen only on the first call.
            if (panelTransform != null)
            {
                return;
            }

            panelTransform = GameObject.Find("goals-panel").transform;
            // The first child of "goals-panel" is the entry template; it is registered with the
            // pool and then hidden.
            poolName = panelTransform.GetChild(0).name;
            poolService.Register(panelTransform.GetChild(0).gameObject.GetComponent<UIGoalEntity>());
            panelTransform.GetChild(0).gameObject.SetActive(false);

            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                //unloadind all scenes
                currentUIGoals.Clear();
            });
        }

        public void AddUIGoal(BaseGoal goal)
        {
            // Depth is reset to 0 and scale to one on each fetched entry, and UpdateState draws
            // its initial state.
            UIGoalEntity goalEntity = poolService.Fetch(poolName) as UIGoalEntity;

            goalEntity.goal = goal;
            goalEntity.transform.localScale = Vector3.one;

            Vector3 pos = goalEntity.transform.localPosition;
            pos.z = 0;
            goalEntity.transform.localPosition = pos;

            goalEntity.UpdateState();

            currentUIGoals.Add(goalEntity);

            // Each enabled NPC target of the goal gets a marker request; disabled NPCs and targets
            // without an NPCCharacterEntity are skipped.
            foreach (var go in goal.GetTargets())
            {
                NPCCharacterEntity npcCharacterEntity = go.GetComponent<NPCCharacterEntity>();

                if (npcCharacterEntity != null)
                {
                    if (!npcCharacterEntity.isEnabled) continue;
                    CreateNewNPCMarker command = new CreateNewNPCMarker();
                    command.target = npcCharacterEntity;
                    Publish(command);
                }
            }
        }

        public UIGoalEntity GetUIGoalFor(BaseGoal goal)
        {
            for (int i = 0; i < currentUIGoals.Count; i++)
            {
                if (currentUIGoals[i].goal == goal)
                {
                    return currentUIGoals[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up the entry before yielding, waits one frame, then refreshes it so it shows as
        /// completed. After 1.5 s of scaled time it releases the entry to the pool, unless it is
        /// the last one, in which case the whole parent panel is hidden and the entry stays in
        /// currentUIGoals.
        /// </summary>
        public IEnumerator RemoveUIGoal(BaseGoal goal)
        {
            UIGoalEntity uiGoal = GetUIGoalFor(goal);

            yield return null;

            if (uiGoal!=null)
            {
                uiGoal.UpdateState();
                yield return new WaitForSeconds(1.5f);

                if (currentUIGoals.Count > 1)
                {
                    currentUIGoals.Remove(uiGoal);
                    poolService.Release(uiGoal);
                }else
                    uiGoal.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Runs after every completion check, refreshing all entries and republishing marker
        /// requests for every enabled NPC target of the remaining goals.
        /// </summary>
        public void UpdateUIGoals()
        {
            for (int i = 0; i < currentUIGoals.Count; i++)
            {
                currentUIGoals[i].UpdateState();
            }

            foreach (var goal in currentGoals)
            {
                foreach (var go in goal.GetTargets())
                {
                    NPCCharacterEntity npcCharacterEntity = go.GetComponent<NPCCharacterEntity>();

                    if (npcCharacterEntity != null)
                    {
                        if (!npcCharacterEntity.isEnabled) continue;
                        CreateNewNPCMarker command = new CreateNewNPCMarker();
                        command.target = npcCharacterEntity;
                        Publish(command);
                    }
                }
            }
        }
        #endregion
    }
}
