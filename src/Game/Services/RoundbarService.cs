/*
 * Manages pooled round progress bars tied to ITaskTarget objects through three commands. Show
 * places a fetched copy at the target's progress-bar position and records it. Progress forwards a
 * value to the first bar recorded for that target, and Hide releases that bar to the pool and
 * drops it from the list. On scene unload the list is emptied without releasing the bars.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Classes;
using uFrame.Kernel;
using UnityEngine;
using UniRx;


namespace Game.Services
{
    public class ShowRoundbarCmd
    {
        public ITaskTarget target;
    }

    public class HideRoundbarCmd
    {
        public ITaskTarget target;
    }

    public class ProgressRoundbarCmd
    {
        public ITaskTarget target;
        /// <summary>
        /// Passed unchanged to RoundbarEntity.UpdateProgress.
        /// </summary>
        public float progress;
    }

    public class RoundbarService : uFrame.Kernel.SystemServiceMonoBehavior
    {
        [uFrame.IOC.Inject]
        public PoolService poolService;
        public RoundbarEntity original;

        List<RoundbarEntity> entities = new List<RoundbarEntity>();

        public override void Setup()
        {
            base.Setup();

            poolService.Register(original);

            this.OnEvent<ShowRoundbarCmd>().Subscribe((x) =>
            {
                Show(x.target);
            });

            this.OnEvent<HideRoundbarCmd>().Subscribe((x) =>
            {
                Hide(x.target);
            });

            this.OnEvent<ProgressRoundbarCmd>().Subscribe((x) =>
            {
                UpdateProgress(x.target, x.progress);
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

            // Hides the template object after it has been registered with the pool.
            original.gameObject.SetActive(false);
        }

        private void Show(ITaskTarget target)
        {
            var e = poolService.Fetch(original.name) as RoundbarEntity;
            e.transform.position = target.GetProgressBarPosition();
            e.SetTarget(target);

            entities.Add(e);
        }

        /// <summary>
        /// Targets are compared by reference, and only the first match is released, so a target
        /// shown twice needs two hide commands.
        /// </summary>
        private void Hide(ITaskTarget target)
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

        /// <summary>
        /// A progress command for a target with no recorded bar does nothing.
        /// </summary>
        private void UpdateProgress(ITaskTarget target, float progress)
        {
            for (int i = 0; i < entities.Count; ++i)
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
