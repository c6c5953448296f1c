/*
 * Shows floating resource amounts at a world position. For each ShowFloatResources event it skips
 * SPECIAL resources and, for the rest, can fetch a pooled label that rises with iTween and can
 * publish a "fx-resource-development" effect at the same spot. When a tween ends, iTween calls
 * OnCompleteAnimation by name on this GameObject, which removes the label from entities and
 * releases it to the pool. HideAll does the same early, while a scene unload only clears the list.
 */
using Game.Classes;
using Game.Components;
using Game.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace Game.Services
{
    public class ShowFloatResources
    {
        public Resource[] resources;
        public Vector3 position;
        public bool visibleIcon;
        /// <summary>
        /// Defaults to true, so the development effect plays unless a sender turns it off.
        /// </summary>
        public bool activeFxResourceDevelopment = true;
    }

    /// <summary>
    /// Визуализатор плавающих количеств ресурса. Принимает событие ShowFloatResources и размещает в локации необходимое количество отображений.
    /// </summary>
    [uFrameService]
    public class FloatResourceVisualizer : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;

        public FloatResourceEntity original;

        private List<FloatResourceEntity> entities = new List<FloatResourceEntity>();

        public override void Setup()
        {
            base.Setup();

            poolService.Register(original);

            this.OnEvent<ShowFloatResources>().Subscribe(x =>
            {
                ShowResources(x.resources, x.position, x.visibleIcon,x.activeFxResourceDevelopment);
            });

            // Unload only forgets the tracked labels; nothing is stopped or released here.
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                //unloadind all scenes
                entities.Clear();
            });
        }

        public void ShowResources(Resource[] resources, Vector3 position, bool visibleIcon, bool activeFxResourceDevelopment)
        {

            for (int i = 0; i < resources.Length; i++)
            {
                //не показывать резервные ресурсы
                if (resources[i].Type == Resource.eType.SPECIAL) continue;

                if (visibleIcon)
                {
                    // The pool was registered with original in Setup, and the fetch uses the same
                    // name.
                    FloatResourceEntity entity = poolService.Fetch(original.name) as FloatResourceEntity;

                    entity.Setup(resources[i]);
                    entity.GetComponent<RectTransform>().localScale = Vector3.one;
                    entity.GetComponent<RectTransform>().position = position;
                    // The delay and rise grow with the loop index, which still counts skipped
                    // SPECIAL entries. Example: i=0 starts at once and rises 0.5, i=2 waits 0.4 s
                    // and rises 0.9, each over 2 s.
                    iTween.MoveAdd(entity.gameObject, iTween.Hash("delay", i * 0.2f, "y",    0.5f + i * 0.2f,
                                                                  "time",    2f,    "oncompletetarget", gameObject, "oncomplete", "OnCompleteAnimation", "oncompleteparams", entity));
                    entities.Add(entity);
                }

                // One effect per non-SPECIAL resource, whether or not a label is shown. The
                // command's timeout is left at 0, so FXService plays it with no time limit.
                if (activeFxResourceDevelopment)
                {
                    PlayFXCmd cmd = new PlayFXCmd();
                    cmd.position = position;
                    cmd.fxName = "fx-resource-development";
                    Publish(cmd);
                }
            }            

        }


        public void HideAll()
        {
            // Walks backwards because OnCompleteAnimation removes each entry from entities.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                iTween.Stop(entities[i].gameObject);
                OnCompleteAnimation(entities[i]);
            }
        }

        /// <summary>
        /// Named in the tween's "oncomplete" parameter and called by iTween with the entity from
        /// "oncompleteparams", so the name and the object parameter must stay as they are.
        /// </summary>
        public void OnCompleteAnimation(object entity)
        {
            entities.Remove(entity as FloatResourceEntity);
            poolService.Release(entity as FloatResourceEntity);            
        }
    }
}
