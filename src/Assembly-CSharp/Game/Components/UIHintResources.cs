/*
 * A hint panel fills its child slots with the resources a target needs, and optionally the worker
 * it needs. Setup places any worker type other than WORKER in the first slot through
 * BrotherHandler and shifts the resources one slot along. Each resource slot shows a count and an
 * icon and turns red when stock is short or click is set; slots without a resource are hidden.
 * When a worker is missing and click is set, MarkBuilding has the helper service point at matching
 * buildings. The resource and worker managers are resolved from the kernel container on first use.
 */
namespace Game.Components
{
    using Game.Classes;
    using Game.Services;
    using System;
    using uFrame.Kernel;
    using UnityEngine;

    public class UIHintResources : MonoBehaviour
    {
        private UIHintResourceSlot[] slots;
        /// <summary>
        /// Default slot text colour; red overrides it per slot.
        /// </summary>
        private readonly Color mColor = new Color(0.14117648f, 0.03529412f, 0.003921569f, 255f);
        private ResourceManager _resourceManager;
        private WorkerManager _workerManager;

        public void Awake()
        {
            this.slots = base.GetComponentsInChildren<UIHintResourceSlot>();
        }

        /// <summary>
        /// The worker slot has empty text and uses the worker type's lower-case name in the icon
        /// path, for example Icons/SimpleResources/smallbrother. A missing worker turns it red and,
        /// on click, marks buildings; on click with the worker present, the slot is hidden.
        /// </summary>
        private void BrotherHandler(UIHintResourceSlot slot, WorkerEntity.eWorkerType workerType, bool click)
        {
            slot.gameObject.SetActive(true);
            slot.SetText(string.Empty);
            slot.SetIcon("Icons/SimpleResources/" + workerType.ToString().ToLower());
            slot.SetTextColor(this.mColor);
            if (!this.workerManager.IsHaveWorker(workerType))
            {
                slot.SetTextColor(Color.red);
                if (click)
                {
                    this.MarkBuilding(workerType);
                }
            }
            else if (click)
            {
                slot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Buildings are matched by GameObject name. For SMALLBROTHER, any name containing small
        /// and brother matches. For BIGBROTHER and HEIMDALL, only matching buildings with no
        /// workers count. Every match gets a helper arrow.
        /// </summary>
        private void MarkBuilding(WorkerEntity.eWorkerType workerType)
        {
            LivingBuilding[] livingBuildings = FindObjectsOfType<LivingBuilding>();
            for (int i = 0; i < livingBuildings.Length; i++)
            {
                LivingBuilding target = livingBuildings[i];
                if (workerType == WorkerEntity.eWorkerType.SMALLBROTHER)
                {
                    if (target.name.Contains("small") && target.name.Contains("brother"))
                    {
                        uFrameKernel.Container.Resolve<HelperService>(null, false, new object[0]).ShowArrow(target);
                    }
                }
                else if (workerType == WorkerEntity.eWorkerType.BIGBROTHER)
                {
                    if (target.name.Contains("big") && (target.name.Contains("brother") && (target.GetWorkerCount() == 0)))
                    {
                        uFrameKernel.Container.Resolve<HelperService>(null, false, new object[0]).ShowArrow(target);
                    }
                }
                else if ((workerType == WorkerEntity.eWorkerType.HEIMDALL) && (target.name.Contains("heimdallhome") && (target.GetWorkerCount() == 0)))
                {
                    uFrameKernel.Container.Resolve<HelperService>(null, false, new object[0]).ShowArrow(target);
                }
            }
        }

        public void Setup(Resource[] resources, IHintable target = null, bool checkResources = false, WorkerEntity.eWorkerType workerType = WorkerEntity.eWorkerType.WORKER, bool click = false)
        {
            int slotOffset = 0;
            if (workerType != WorkerEntity.eWorkerType.WORKER)
            {
                this.BrotherHandler(this.slots[0], workerType, click);
                slotOffset = 1;
            }
            // The loop runs over slots, not resources, so resources past the last slot are not
            // shown; with an offset of 1, resource i goes to slot i+1.
            for (int i = 0; i < (this.slots.Length - slotOffset); i++)
            {
                if ((i < resources.Length) && (resources[i] != null))
                {
                    Resource resource = resources[i];
                    int count = (resource == null) ? 0 : resource.Count;
                    Resource.eType type = resource.Type;
                    bool isSpecial = type == Resource.eType.SPECIAL;
                    this.slots[i + slotOffset].gameObject.SetActive(true);
                    this.slots[i + slotOffset].SetTextColor(this.mColor);
                    // Special resources are compared with the special count before heroes' art;
                    // other types with their own stock.
                    int countByType = isSpecial ? this.resourceManager.GetSpecialsCountBeforeHeroesArt() : this.resourceManager.GetCount(type);
                    // The slot turns red when checking and stock is below the need, for example
                    // need 5 with 3 in stock, or on a click whenever the need is above zero.
                    if ((checkResources && (countByType < count)) || (click && (count > 0)))
                    {
                        this.slots[i + slotOffset].SetTextColor(Color.red);
                    }
                    if (isSpecial)
                    {
                        // Special icons are found by resource id; other icons by the lower-case
                        // type name.
                        this.slots[i + slotOffset].SetIcon("Icons/SimpleResources/" + resource.id);
                        this.slots[i + slotOffset].SetText(count.ToString());
                    }
                    else
                    {
                        this.slots[i + slotOffset].SetText(count.ToString());
                        this.slots[i + slotOffset].SetIcon("Icons/SimpleResources/" + type.ToString().ToLower());
                    }
                }
                else
                {
                    this.slots[i + slotOffset].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Resolved on first read; the setter lets a caller supply a manager instead.
        /// </summary>
        public ResourceManager resourceManager
        {
            get
            {
                if (this._resourceManager == null)
                {
                    this._resourceManager = uFrameKernel.Container.Resolve<ResourceManager>(null, false, new object[0]);
                }
                return this._resourceManager;
            }
            set
            {
                this._resourceManager = value;
            }
        }

        public WorkerManager workerManager
        {
            get
            {
                if (this._workerManager == null)
                {
                    this._workerManager = uFrameKernel.Container.Resolve<WorkerManager>(null, false, new object[0]);
                }
                return this._workerManager;
            }
            set
            {
                this._workerManager = value;
            }
        }
    }
}
