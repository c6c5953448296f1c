/*
 * Keeps outline hint entities from a pool, one per hintable target, and refreshes every tracked
 * hint's sprite whenever the path or resources change. Setup registers the template with
 * PoolService and then hides it. Show fetches, places and binds an entity, and Hide releases it.
 * Unloading a scene empties the tracked list, while PoolService clears the pool itself on the same
 * event.
 */
using System.Collections.Generic;
using Game.Classes;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace Game.Services
{
    public class ShowOutlineHintCmd
    {
        public IOutlineHintable target;
    }

    public class HideOutlineHintCmd
    {
        public IOutlineHintable target;
    }

    public class OutlineHintService : SystemServiceMonoBehavior
    {
        [Inject] public PoolService poolService;

        public OutlineHintEntity original;

        private List<OutlineHintEntity> entities = new List<OutlineHintEntity>();

        public override void Setup()
        {
            base.Setup();
            poolService.Register(original);

            this.OnEvent<ShowOutlineHintCmd>().Subscribe(x =>
            {
            });

            this.OnEvent<HideOutlineHintCmd>().Subscribe(x =>
            {
            });

            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                entities.Clear();
            });

            this.OnEvent<EventPathChanged>().Subscribe(x =>
            {
                foreach (var e in entities)
                {
                    e.UpdateSprite();
                }
            });

            this.OnEvent<EventResourcesChanged>().Subscribe(x =>
            {
                foreach (var e in entities)
                {
                    e.UpdateSprite();
                }
            });

            // The template itself is hidden once it has been registered with the pool.
            original.gameObject.SetActive(false);

        }

        void Show(IOutlineHintable target)
        {
            // Targets with no hint type get no entity, and a target already tracked is skipped by
            // a linear scan.
            if (target.GetHintType() == eHintType.None)
                return;
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].target == target)
                    return;
            }
            var entity = poolService.Fetch(original.name) as OutlineHintEntity;
            // The target's hint scale is applied uniformly; for example, 1.5 gives (1.5, 1.5,
            // 1.5).
            entity.transform.localScale = Vector3.one * target.GetHintScale();
            entity.transform.position = target.GetOutlineHintPosition();
            entity.SetTarget(target);

            entities.Add(entity);
        }

        void Hide(IOutlineHintable target)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].target == target)
                {
                    poolService.Release(entities[i]);
                    entities.RemoveAt(i);
                    // Stopping at the first match keeps the index valid after RemoveAt and removes
                    // one entity per call.
                    break;
                }
            }
        }
    }
}
