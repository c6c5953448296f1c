/*
 * Home building that spawns one worker per level, tracks which of them are inside, and shows this
 * in a row of slot icons. A bonus worker spell adds an extra worker when it starts and, when it
 * stops, removes one worker once someone is at home. workers holds those currently inside,
 * maintained by EnterWorker and ExitWorker, while allworkers holds those created and registered
 * here. RebuildIcons derives slot visibility from level, the bonus flag and the peak occupancy
 * stored in maxSlotValue.
 */
using Game.Classes;
using Game.Components;
using Game.Services;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Game.Classes
{
    public class LivingBuilding : BaseBuilding
    {
        public GameObject workerPrefab;
        UIClipSlot[] slots;
        /// <summary>
        /// Highest number of workers seen inside at once; DestroyWorker caps it back to level.
        /// </summary>
        private int maxSlotValue;
        private List<WorkerEntity> workers = new List<WorkerEntity>();
        private List<WorkerEntity> allworkers = new  List<WorkerEntity>();
        private bool isAdditionalWorkerActive;
        private bool spellWorker;
        private WorkerEntity bonusWorker;
        public int skinIdx;

        public override void Awake()
        {
            base.Awake();
            slots = GetComponentsInChildren<UIClipSlot>();
            RebuildIcons();
        }

        public override void OnLevelInitialize()
        {
            base.OnLevelInitialize();

            // Workers spawned at level initialization are created unable to work; later ones from
            // OnLevelIncrease can work.
            for (int i = 0; i < level; i++)
            {
                CreateWorker(false);
            }

            this.OnEvent<OnSpellStartedEvent>().Subscribe((x) =>
            {
                if (x.spellType == eSpellType.BONUS_WORKER)
                {
                    // Only buildings whose prefab is named Worker or SnowWorker react to the bonus
                    // spell.
                    if (workerPrefab.name.Equals("Worker") || workerPrefab.name.Equals("SnowWorker"))
                    {
                        spellWorker = true;
                        isAdditionalWorkerActive = true;
                        // If a bonus worker already exists, its object is reused instead of a new
                        // one being spawned.
                        bonusWorker = CreateWorker(true, bonusWorker != null);
                    }
                }

            });

            this.OnEvent<OnSpellStoppedEvent>().Subscribe((x) =>
            {
                if (x.spellType == eSpellType.BONUS_WORKER)
                {
                    if (workerPrefab.name.Equals("Worker") || workerPrefab.name.Equals("SnowWorker"))
                    {
                        spellWorker = false;
                        StartCoroutine(RemoveFreeWorker());
                    }
                }
            });
        }

        private IEnumerator RemoveFreeWorker()
        {
            // Both flags are sampled once here; bonusInHome is not refreshed inside the loop.
            var workersInHome = workers.Any();
            var bonusInHome = workersInHome && workers.Any(w => w.Equals(bonusWorker));

            // While nobody is home and the spell has not restarted, the bonus worker is kept from
            // working and the check repeats every frame.
            while (!workersInHome && !spellWorker)
            {
                bonusWorker.canWorkerWork = false; 
                workersInHome = workers.Any();
                yield return new WaitForEndOfFrame();
            }

            if (!spellWorker)
            {
                // If the bonus worker was home, it is the one removed. Otherwise it may work
                // again, and the first worker at home is removed instead; bonusWorker then refers
                // to that removed worker.
                bonusWorker.canWorkerWork = !bonusInHome;
                bonusWorker = !bonusInHome ? workers.FirstOrDefault() : bonusWorker;
                DestroyWorker(bonusWorker);
            }
            yield return null;
        }

        private WorkerEntity CreateWorker(bool canWork = true, bool bonus = false)
        {
            // With bonus set, an existing bonus worker object is reused, or nothing is created and
            // null is returned. Otherwise a new worker is spawned at entry point 0.
            var worker = (GameObject)(bonus ? (bonusWorker != null ? bonusWorker.gameObject : null) : Instantiate(workerPrefab, GetEntryPoint(0), Quaternion.identity));
            var workerEntity = worker == null ? null : worker.GetComponent<WorkerEntity>();
            if (workerEntity != null)
            {
                var isBonusWorker = workerEntity.Equals(bonusWorker);
                workerEntity.home = this;
                workerEntity.homeSlot = 0;
                workerEntity.canWorkerWork = canWork;
                // Registration and allworkers tracking are skipped only for the existing bonus
                // worker while it is still active, so a reused live worker is not registered
                // twice.
                if (bonusWorker == null || (bonusWorker != null && (!bonusWorker.isActiveAndEnabled || !isBonusWorker)))
                {
                    Publish(new RegisterWorkerCmd
                    {
                        worker = workerEntity
                    });
                    allworkers.Add(workerEntity);
                }
                workerEntity.EnterHome();
                workerEntity.LoadConfig();
                workerEntity.SetSkinIndex(skinIdx);
                RebuildIcons();
            }

            if (worker != null)
            {
                var root = GameObject.Find("root");
                // Workers are parented to a scene object named root when one exists, otherwise to
                // the building.
                worker.transform.parent = root != null ? root.transform : transform;
                worker.SetActive(true);
            }

            return workerEntity;
        }

        public void DestroyWorker(WorkerEntity worker)
        {
            // The unregister command is published even when worker is null.
            Publish(new UnRegisterWorkerCmd()
            {
                worker = worker
            });

            if (worker != null)
            {
                worker.ReleaseWorker();
                workers.Remove(worker);
                allworkers.Remove(worker);
            }

            isAdditionalWorkerActive = false;
            // With level 2 and a peak of 3 inside, maxSlotValue drops to 2.
            maxSlotValue = maxSlotValue <= level ? maxSlotValue : level;
            RebuildIcons();
        }

        public override void OnLevelIncrease()
        {
            base.OnLevelIncrease();
            CreateWorker();
        }

        public virtual void EnterWorker(WorkerEntity worker)
        {
            if (workers.Contains(worker))
                return;

            workers.Add(worker);
            // Keeps the peak; for example, 3 stays 3 when only 2 workers are inside.
            maxSlotValue = maxSlotValue >= workers.Count ? maxSlotValue : workers.Count;
            RebuildIcons();
        }

        public virtual void ExitWorker(WorkerEntity worker)
        {
            workers.Remove(worker);
            RebuildIcons();
        }

        public virtual void RebuildIcons()
        {
            for (int i = 0; i < slots.Length; i++)
            {
                // Level 2 with the bonus active gives 3 visible slots. With 1 worker inside, slot
                // 0 is enabled and slots 1 and 2 are shown disabled.
                int levelValue = isAdditionalWorkerActive ? level + 1 : level;
                if (i < Mathf.Max(maxSlotValue, levelValue))
                {
                    slots[i].ToggleVisible(true);
                    slots[i].ToggleEnabled(i < workers.Count);
                }
                else
                {
                    slots[i].ToggleVisible(false);
                }
            }
        }

        public virtual bool CanProvideWorker(WorkerEntity.eWorkerType workerType)
        {
            return workerPrefab != null && workerPrefab.GetComponent<WorkerEntity>().workerType == workerType;
        }

        public void SetSkin(int i)
        {
            // skinIdx is not changed here, so workers created later still receive skinIdx.
            foreach (var worker in allworkers) {
                worker.SetSkinIndex(i);
            }
        }
    }
}
