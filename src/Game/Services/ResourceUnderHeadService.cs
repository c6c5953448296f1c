/*
 * Attaches pooled marker entities to game objects on command and removes them again.
 * ShowResourceUnderHeadCmd fetches a copy of the registered original, sets it up with the target
 * and resource, and records it in a list. HideResourceUnderHeadCmd releases the first recorded
 * marker for that target. On scene unload the list is emptied without releasing its entries to the
 * pool.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Classes;
using uFrame.Kernel;
using UnityEngine;
using UniRx;


namespace Game.Services
{


    public class ShowResourceUnderHeadCmd
    {
        public GameObject target;
        public Resource resource;
    }

    public class HideResourceUnderHeadCmd
    {
        public GameObject target;
    }

    public class ResourceUnderHeadService : uFrame.Kernel.SystemServiceMonoBehavior
    {
        [uFrame.IOC.Inject]
        public PoolService poolService;
        public ResourceUnderHeadEntity original;

        /// <summary>
        /// Active markers in the order they were shown; hiding searches this list from the start.
        /// </summary>
        List<ResourceUnderHeadEntity> entities = new List<ResourceUnderHeadEntity>();

        public override void Setup()
        {
            base.Setup();

            poolService.Register(original);

            this.OnEvent<ShowResourceUnderHeadCmd>().Subscribe((x) =>
            {
                ShowMarker(x.target, x.resource);
            });

            this.OnEvent<HideResourceUnderHeadCmd>().Subscribe((x) =>
            {
                HideMarker(x.target);
            });

            this.OnEvent<SceneLoaderEvent>().
                Where((x) =>
                        x.State == SceneState.Unloaded
                ).Subscribe(
                    x =>
                    {
                        entities.Clear();
                    }
                );
        }

        private void ShowMarker(GameObject target, Resource resource)
        {
            var e = poolService.Fetch(original.name) as ResourceUnderHeadEntity;
            e.Setup(target, resource);

            entities.Add(e);
        }

        /// <summary>
        /// Releases only the first match, so a target shown twice needs two hide commands; a target
        /// with no marker is ignored.
        /// </summary>
        private void HideMarker(GameObject target)
        {
            for (int i = 0; i < entities.Count; ++i)
            {
                if (entities[i].target == target)
                {
                    poolService.Release(entities[i]);
                    entities.RemoveAt(i);

                    break;
                }
            }
        }
    }
}
