/*
 * Shows floating text in the level. Each ShowFloatText event fetches a FloatTextEntity from the
 * pool, sets its text and position, and lets iTween lift it over two seconds; when the tween ends,
 * the entity goes back to the pool. The list of live entities is what HideAll walks to stop and
 * release them early, while a scene unload only empties the list.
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
    public class ShowFloatText
    {
        public Vector3 position;
        public string text;
    }

    /// <summary>
    /// Визуализатор плавающего текста. Принимает событие ShowFloatText и размещает в локации отображение текста.
    /// </summary>
    [uFrameService]
    public class FloatTextVisualizer : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;

        public FloatTextEntity original;

        private List<FloatTextEntity> entities = new List<FloatTextEntity>();

        public override void Setup()
        {
            base.Setup();

            poolService.Register(original);

            this.OnEvent<ShowFloatText>().Subscribe(x =>
            {
                ShowText(x.text, x.position);
            });

            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                //unloadind all scenes
                entities.Clear();
            });
        }

        public void ShowText(string text, Vector3 position)
        {

                FloatTextEntity entity = poolService.Fetch(original.name) as FloatTextEntity;
                // i stays 0, so the tween starts at once and rises 0.5.
                int i = 0;

                entity.Setup(text);
                entity.GetComponent<RectTransform>().localScale = Vector3.one;
                entity.GetComponent<RectTransform>().position = position;
                // On completion iTween calls OnCompleteAnimationText on this object, with the
                // entity as its argument.
                iTween.MoveAdd(entity.gameObject, iTween.Hash("delay", i * 0.2f, "y", 0.5f + i * 0.2f,
                                                                "time", 2f, "oncompletetarget", gameObject, "oncomplete", "OnCompleteAnimationText", "oncompleteparams", entity));
                entities.Add(entity);
        }

        public void HideAll()
        {
            // Walks backwards because each call removes its entry from the list.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                iTween.Stop(entities[i].gameObject);
                OnCompleteAnimationText(entities[i]);
            }
        }

        public void OnCompleteAnimationText(object entity)
        {
            entities.Remove(entity as FloatTextEntity);
            poolService.Release(entity as FloatTextEntity);
        }
    }
}
