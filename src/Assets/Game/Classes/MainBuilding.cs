/*
 * Drives the story's main building: two optional helper characters, the big and the small brother,
 * become usable workers once a special resource is delivered, and an intro animation starts with
 * the level. KernelLoaded shows or hides each brother from its Available flag and re-registers any
 * brother already marked ready. It also subscribes to SpecialResourceDelivered so that "hammer"
 * readies the big brother and "sword" the small one. The Ready flags set there are what
 * CanProvideWorker reports for those worker types. On enter and exit, only ordinary WORKER units
 * are passed to the base building.
 */
using Game.Components;
using Game.Services;
using UniRx;
using UnityEngine;

namespace Game.Classes
{
    /// <summary>
    /// Основное здание сюжета
    /// </summary>
    public class MainBuilding : LivingBuilding
    {
        public Animator OnStartAnimation;
        public GameObject BigBrother;
        public bool BigAvailable = true;
        public bool BigBrotherReady = false;
        public GameObject SmallBrother;
        public bool SmallAvailable = true;
        public bool SmallBrotherReady = false;
        public override void KernelLoaded()
        {
            base.KernelLoaded();
            if (BigBrother)
            {
                if (!BigAvailable)
                    BigBrother.SetActive(false);
                else
                {
                    BigBrother.SetActive(true);
                    // A brother already marked ready is registered and animated at load, with the
                    // same steps the delivery handler below takes.
                    if (BigBrotherReady)
                    {
                        var comp = BigBrother.GetComponent<WorkerEntity>();
                        comp.GetComponent<Animator>().SetBool("active", true);
                        this.Publish(new RegisterWorkerCmd() { worker = comp });
                    }
                }
            }
            if (SmallBrother)
            {
                if (!SmallAvailable)
                    SmallBrother.SetActive(false);
                else
                {
                    SmallBrother.SetActive(true);
                    if (SmallBrotherReady)
                    {
                        var comp = SmallBrother.GetComponent<WorkerEntity>();
                        comp.GetComponent<Animator>().SetBool("active", true);
                        this.Publish(new RegisterWorkerCmd() { worker = comp });
                    }
                }
            }

            // The delivery subscriptions depend only on the object being assigned, not on
            // BigAvailable or SmallAvailable. Each handler registers the worker first, then sets
            // the Ready flag that CanProvideWorker reads, then turns on the "active" animator
            // bool.
            if (BigBrother)
                this.OnEvent<SpecialResourceDelivered>().Subscribe(x =>
                {
                    if (x.id == "hammer")
                    {
                        var comp = BigBrother.GetComponent<WorkerEntity>();
                        this.Publish(new RegisterWorkerCmd() { worker = comp });
                        BigBrotherReady = true;
                        comp.GetComponent<Animator>().SetBool("active", true);
                    }
                });
            if (SmallBrother)
                this.OnEvent<SpecialResourceDelivered>().Subscribe(x =>
                {
                    if (x.id == "sword")
                    {
                        var comp = SmallBrother.GetComponent<WorkerEntity>();
                        this.Publish(new RegisterWorkerCmd() { worker = comp });
                        SmallBrotherReady = true;
                        comp.GetComponent<Animator>().SetBool("active", true);
                    }
                });
        }
        public override void Awake()
        {
            base.Awake();
            // The start animation object is activated only when LevelGameStart is published, and
            // its LevelStarted bool is set right after.
            if (OnStartAnimation != null)
                this.OnEvent<Game.Services.LevelGameStart>().Subscribe(x =>
                {
                    OnStartAnimation.gameObject.SetActive(true);

                    OnStartAnimation.SetBool("LevelStarted", true);
                });
        }

        public override void EnterWorker(WorkerEntity worker)
        {
            // Brothers and every other non-WORKER type are not counted as occupants of this
            // building.
            if (worker.workerType == WorkerEntity.eWorkerType.WORKER)
                base.EnterWorker(worker);
        }

        public override void ExitWorker(WorkerEntity worker)
        {
            if (worker.workerType == WorkerEntity.eWorkerType.WORKER)
                base.ExitWorker(worker);
        }

        public override bool CanProvideWorker(WorkerEntity.eWorkerType workerType)
        {
            // Brother availability comes from the Ready flags alone; every other type defers to
            // the base building.
            if (workerType == WorkerEntity.eWorkerType.BIGBROTHER) return BigBrotherReady;
            if (workerType == WorkerEntity.eWorkerType.SMALLBROTHER) return SmallBrotherReady;

            return base.CanProvideWorker(workerType);
        }
    }

}
