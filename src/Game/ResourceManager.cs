/*
 * Holds the player's resource counts: ordinary types in a dictionary capped at maxResources, and
 * special resources keyed by string id with no cap. It is driven by published commands (push, pop,
 * raise the cap), by scene-load events that reset counts to the level's start resources, and by
 * spell events that add to every type. Each change to an ordinary count goes through SetCount.
 * SetCount clamps to the cap and publishes EventResourcesChanged, plus EventMaxResourcesReached
 * when the request overflowed; special counts change without events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Services;
using Game.Classes;
using Game.Services;
using UnityEngine;
using UniRx;


namespace Game
{
    public class EventMaxResourcesReached
    {
        public Resource.eType type;
    }

    public class AddMaxResourcesCmd
    {
        public int maxResources;
    }

    public class PushResourcesCmd
    {
        public Resource[] resources;
        /// <summary>
        /// When true, achievement counters and FSM events are sent before the resources are added.
        /// </summary>
        public bool isPlayerAchievement;

    }

    public class SpecialResourceDelivered
    {
        public string id;
    }

    public class PopResourcesCmd
    {
        public Resource[] resources;
    }


    [WBClassAlias("rm")]
    public class ResourceManager : uFrame.Kernel.SystemServiceMonoBehavior
    {
        protected Dictionary<Resource.eType, int> resources = new Dictionary<Resource.eType, int>();
        /// <summary>
        /// Setup replaces this initial value with the configured one, which is 20 when the setting
        /// is absent.
        /// </summary>
        private int maxResources = 1000;
        protected Dictionary<string, int> SpecialResources = new Dictionary<string, int>();
        [HideInInspector]
        public bool needSpecial = false;

        public override void Setup()
        {
            base.Setup();

            maxResources = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("balance.maxresources", 20);

            resources.Clear();

            this.OnEvent<PushResourcesCmd>().Subscribe(
                x =>
                {
                    // Counters go first so their free-space figure is measured before
                    // PushResources raises the counts.
                    if (x.isPlayerAchievement)
                    {
                        PushResourceCounters(x.resources);
                    }

                    PushResources(x.resources);
                });

            this.OnEvent<PopResourcesCmd>().Subscribe(
                x =>
                {
                    PopResources(x.resources);
                });

            this.OnEvent<uFrame.Kernel.SceneLoaderEvent>()
                .Where(
                    x =>
                        x.State == uFrame.Kernel.SceneState.Loaded &&
                        x.SceneRoot is GameScene)
                .Subscribe(x =>
                {
                    LoadDefaultResources((x.SceneRoot as GameScene).Settings.levelNumber);
                });


            this.OnEvent<OnSpellStartedEvent>().Subscribe(SpellHandler);

            this.OnEvent<AddMaxResourcesCmd>().Subscribe(x =>
            {
                // The bonus is added to the configured base, not to the current cap, so commands
                // don't stack: with base 20, a bonus of 10 gives 30 and a later bonus of 5 gives
                // 25.
                maxResources = x.maxResources + ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("balance.maxresources", 20);
            });
        }

        public float GetResourceAmount(Resource.eType type)
        {
            // Returns the count as a fraction of the cap, so 15 of 20 gives 0.75; the float cast
            // keeps the division from truncating to 0.
            return GetCount(type) / (float)maxResources;
        }

        public bool IsMaxResource(Resource.eType type)
        {
            return (GetCount(type) >= maxResources);
        }

        /// <summary>
        /// Both resource spells add a configured amount to every type through AddAllResources and
        /// then ask the UI for its effect; other spell types are ignored.
        /// </summary>
        private void SpellHandler(OnSpellStartedEvent eEvent)
        {
            switch (eEvent.spellType)
            {
                case eSpellType.GET_RESOURCES_SMALL:
                    var count1 = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("spell.get_resources_small.resources_count", 1);
                    AddAllResources(count1);
                    Publish(new UIResourceManagerShowFXEvent());
                    break;
                case eSpellType.GET_RESOURCES_BIG:
                    var count2 = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("spell.get_resources_big.resources_count", 1);
                    AddAllResources(count2);
                    Publish(new UIResourceManagerShowFXEvent());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Empties the ordinary counts and adds each entry from LevelSettingsService's level config
        /// under "startresources". Repeated types add up and are capped by SetCount, and special
        /// counts are left as they are.
        /// </summary>
        public void LoadDefaultResources(int level)
        {
            resources.Clear();

            LevelSettingsService levelSettingsService = uFrame.Kernel.uFrameKernel.Container.Resolve<LevelSettingsService>();
            Resource[] defaultResources = levelSettingsService.levelConfig.GetResources("startresources");
            for (int i = 0; i < defaultResources.Length; ++i)
                SetCount(defaultResources[i].Type, GetCount(defaultResources[i].Type) + defaultResources[i].Count);
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
        }

        public int GetCount(Resource.eType type)
        {
            if (resources.ContainsKey(type))
                return resources[type];

            return 0;
        }

        /// <summary>
        /// Sums special counts, skipping empty ids and the "amulet", "hammer" and "sword" ids; a
        /// negative total is reported as 0.
        /// </summary>
        public int GetSpecialsCountBeforeHeroesArt()
        {
            var count = 0;
            if (SpecialResources != null)
            {
                foreach (var val in SpecialResources.Keys)
                {
                    if (!string.IsNullOrEmpty(val) &&
                        val != "amulet" &&
                        val != "hammer" &&
                        val != "sword")
                    {
                        count += SpecialResources[val];
                    }
                }
            }

            return count < 0 ? 0 : count;
        }

        public int GetSpecialCount(string id)
        {
            if (!SpecialResources.ContainsKey(id))
                return 0;
            return SpecialResources[id];
        }

        /// <summary>
        /// Only the upper limit is applied: a request of 25 with a cap of 20 publishes
        /// EventMaxResourcesReached and stores 20, while values below zero are stored as given. The
        /// change event carries the stored value.
        /// </summary>
        public void SetCount(Resource.eType type, int count)
        {
            if (count > maxResources)
            {
                var reachedEvent = new EventMaxResourcesReached();
                reachedEvent.type = type;
                Publish(reachedEvent);

                count = this.maxResources;
            }
                

            resources[type] = count;

            var msg = new EventResourcesChanged();
            msg.Type = type;
            msg.Count = count;
            Publish(msg);
        }

        /// <summary>
        /// Writes the count directly, with no cap and no event.
        /// </summary>
        public void SetSpecialCount(string id, int count)
        {
            SpecialResources[id] = count;
        }

        /// <summary>
        /// Builds one Resource per eType value, SPECIAL included, and adds them through
        /// PushResources so each ordinary type is capped.
        /// </summary>
        public void AddAllResources(int count)
        {
            IEnumerable<Resource.eType> values = Enum.GetValues(typeof(Resource.eType)).Cast<Resource.eType>();
            Resource[] arr = values.Select(value => new Resource(value, count)).ToArray();
            PushResources(arr);
        }

        public void Clear()
        {
            // Iterates a copy because SetCount writes into the dictionary; zeroing first publishes
            // a change event for every type before the entries are removed.
            foreach (var res in resources.ToList())
                SetCount(res.Key, 0);
            resources.Clear();
            SpecialResources.Clear();
        }

        /// <summary>
        /// The parameter hides the field of the same name, so the field is reached only through
        /// GetCount and SetCount. SPECIAL entries go to the store keyed by id.
        /// </summary>
        public void PushResources(Resource[] resources)
        {
            for (int i = 0; i < resources.Length; ++i)
            {
                if (resources[i].Type != Resource.eType.SPECIAL)
                {
                    SetCount(resources[i].Type, GetCount(resources[i].Type) + resources[i].Count);
                }
                else
                {
                    SetSpecialCount(resources[i].id, GetSpecialCount(resources[i].id) + resources[i].Count);
                }
            }
        }

        /// <summary>
        /// Mirrors PushResources with subtraction; nothing here checks that enough is held, so
        /// counts can drop below zero.
        /// </summary>
        public void PopResources(Resource[] resources)
        {
            for (int i = 0; i < resources.Length; ++i)
            {
                if (resources[i].Type != Resource.eType.SPECIAL)
                    SetCount(resources[i].Type, GetCount(resources[i].Type) - resources[i].Count);
                else
                    SetSpecialCount(resources[i].id, GetSpecialCount(resources[i].id) - resources[i].Count);
            }
        }

        /// <summary>
        /// Stops at the first shortfall, so needSpecial tells only whether that shortfall was a
        /// special resource. It is reset first so that a passing check leaves it false.
        /// </summary>
        public bool HasResources(Resource[] resources)
        {
            needSpecial = false;
            for (int i = 0; i < resources.Length; ++i)
            {
                if (resources[i].Type != Resource.eType.SPECIAL)
                {
                    if (GetCount(resources[i].Type) < resources[i].Count)
                    {
                        return false;
                    }
                }
                else
                {
                    needSpecial = GetSpecialCount(resources[i].id) < resources[i].Count;
                    if (needSpecial)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Returns the live dictionary itself, so callers see later changes, and any writes they
        /// make bypass SetCount.
        /// </summary>
        public Dictionary<Resource.eType, int> GetResources()
        {
            return resources;
        }

        /// <summary>
        /// Lists each shortfall as a Resource of the missing amount: needing 5 while holding 2
        /// gives an entry of 3 with the same type and id. Special entries are compared against the
        /// count for their id.
        /// </summary>
        public Resource[] GetNotEnoughResources(Resource[] resources)
        {
            List<Resource> notEnough = new List<Resource>();

            for (int i = 0; i < resources.Length; ++i)
            {
                int count = GetCount(resources[i].Type);
                if (resources[i].Type == Resource.eType.SPECIAL)
                    count = GetSpecialCount(resources[i].id);
                int needed = resources[i].Count;
                if (needed > count)
                    notEnough.Add(new Resource(resources[i].Type, needed - count, resources[i].id));
            }

            return notEnough.ToArray();
        }

        private void PushResourceCounters(Resource[] _resources)
        {
            // The FSM is optional; without one, only the published events are sent.
            PlayMakerFSM fsm = GetComponentInParent<PlayMakerFSM>();

            foreach (Resource resource in _resources)
            {
                if (fsm)
                    fsm.Fsm.BroadcastEvent("RESADD_" + resource.Type.ToString() + resource.id.ToUpper());

                if (resource.Type == Resource.eType.SPECIAL)
                {
                    Publish(new SpecialResourceDelivered
                    {
                        id = resource.id
                    });
                }
                else
                {
                    if (resources.ContainsKey(resource.Type) == false) 
                        resources[resource.Type] = 0;

                    // The achievement count is capped by the free space, so with cap 20, holding
                    // 18 and receiving 5, it counts 2, which matches what SetCount will keep.
                    var spaceAvail = maxResources - resources[resource.Type];
                    var receivedSafe = Math.Min(spaceAvail, resource.Count);

                    Publish(new AchievementCounterEvent
                    {
                        ev = string.Format("RESOURCE_COLLECTED_{0}", resource.Type.ToString()).ToUpper(),
                        count = receivedSafe
                    });
                }
            }
        }

        /// <summary>
        /// Adds a full cap to every type; SetCount clamps, so each ordinary type ends at
        /// maxResources.
        /// </summary>
        public void SetMax()
        {
            AddAllResources(maxResources);
        }
    }
}
