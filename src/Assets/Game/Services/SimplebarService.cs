/*
 * Keeps one pooled progress bar for each IHintable target, driven by show, hide and progress
 * commands on the event bus. Setup registers the template with poolService and deactivates it, and
 * the entities list maps each target to its bar so later commands find it by target. Show ignores
 * a target that already has a bar, Hide releases the bar to the pool and forgets it, and
 * UpdateProgress forwards the value. When a scene unloads, the list is cleared without releasing
 * its bars.
 */
using Game.Classes;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Services
{
    public class SimplebarService : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;
        public SimplebarEntity original;
        private List<SimplebarEntity> entities = new List<SimplebarEntity>();

        public override void Setup()
        {
            base.Setup();

            poolService.Register(original);

            OnEvent<ShowSimplebarCmd>().Subscribe(x => Show(x.target));
            OnEvent<HideSimplebarCmd>().Subscribe(x => Hide(x.target));
            OnEvent<ProgressSimplebarCmd>().Subscribe(x => UpdateProgress(x.target, x.progress));
            OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                entities.Clear();
            });

            original.gameObject.SetActive(false);
        }

        private void Show(IHintable target)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].target == target)
                {
                    return;
                }
            }

            // The bar is placed once at the target's progress-bar position, and this service does
            // not move it afterwards.
            SimplebarEntity entity = poolService.Fetch(original.name) as SimplebarEntity;
            entity.transform.position = target.GetProgressBarPosition();
            entity.SetTarget(target);
            entities.Add(entity);
        }

        private void Hide(IHintable target)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].target == target)
                {
                    poolService.Release(entities[i]);
                    entities.RemoveAt(i);
                    break;
                }
            }
        }

        private void UpdateProgress(IHintable target, float progress)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].target == target)
                {
                    entities[i].UpdateProgress(progress);
                    break;
                }
            }
        }
    }
}
