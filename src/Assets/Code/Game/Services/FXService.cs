/*
 * Plays pooled effects by name at a position, started either by a PlayFXCmd event or by a direct
 * Play call. Each play runs as a coroutine that fetches an FXEntity from PoolService, emits for a
 * timeout or until it is stopped, waits for its particles to finish and then releases it back to
 * the pool. Stop commands only mark the running effects of an owner, optionally filtered by name,
 * through stopFlag, which the coroutine polls every frame. currentList holds each effect from
 * fetch to release so that stops can find it.
 */
using uFrame.Kernel;
using uFrame.IOC;
using UniRx;
using Game.Classes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Game.Services;

namespace Game.Services
{
    public class PlayFXCmd
    {
        public Vector3 position;
        public float timeout;
        public string fxName;
        /// <summary>
        /// Optional owner; effects played without one have a null owner, and ForceStopByOwner(null)
        /// matches them.
        /// </summary>
        public Entity owner;
    }

    public class StopFxCmd
    {
        public Entity owner;
    }

    public class StopFxByNameCmd
    {
        public Entity owner;
        public string fxName;
    }

    [uFrameService]
    public class FXService : SystemServiceMonoBehavior
    {
        public FXEntity[] originals;

        [Inject]
        public PoolService poolService;

        private List<FXEntity> currentList = new List<FXEntity>();

        public override void Setup()
        {
            base.Setup();

            for (int i = 0; i < originals.Length; i++)
            {
                // Every prefab in originals is registered with the pool before any effect can be
                // fetched by name.
                poolService.Register(originals[i]);

            }

            this.OnEvent<PlayFXCmd>().Subscribe(x => {
                Play(x.fxName, x.position, x.timeout, x.owner);
            });

            this.OnEvent<StopFxCmd>().Subscribe(x =>
            {
                ForceStopByOwner(x.owner);
            });

            this.OnEvent<StopFxByNameCmd>().Subscribe(x =>
            {
                ForceStopByOwner(x.owner, x.fxName);
            });
        }

        public void Play(string fxName, Vector3 position, float timeout=-1.0f, Entity owner=null)
        {
            StartCoroutine(_Play(fxName, position, timeout, owner));
        }

        /// <summary>
        /// An empty name stops all of the owner's running effects; otherwise only those whose name
        /// equals it. This only sets stopFlag, and each coroutine stops its emission on its next
        /// frame.
        /// </summary>
        public void ForceStopByOwner(Entity owner, string name = "")
        {
            for (int i = 0; i < currentList.Count; i++)
            {
                if (currentList[i].owner == owner)
                {
                    if (name == string.Empty || currentList[i].name == name)
                    {
                        currentList[i].stopFlag = true;
                    }
                }
            }
        }

        public IEnumerator _Play(string fxName, Vector3 position, float timeout, Entity owner)
        {
            // If there is no pool, or Fetch gives nothing usable for the name, the coroutine ends
            // without playing.
            if (poolService != null)
            {
                FXEntity entity = poolService.Fetch(fxName) as FXEntity;

                if (entity != null)
                {
                    entity.owner = owner;
                    entity.transform.position = position;
                    entity.StartEmission();
                    currentList.Add(entity);

                    // A positive timeout is counted down with Time.deltaTime, which is scaled
                    // time: for example, 2 s at 60 fps lasts about 120 frames, and while timeScale
                    // is 0 it never runs out. A timeout of zero or less emits with no limit, after
                    // a 0.2 s scaled wait before IsPlaying is polled.
                    if (timeout > 0)
                    {
                        while (timeout > 0 && !entity.stopFlag)
                        {
                            timeout -= Time.deltaTime;
                            yield return null;
                        }
                        entity.StopEmission();
                    }else
                    {
                        yield return new WaitForSeconds(0.2f);
                    }

                    // Keeps the entity out of the pool until its particles are gone; a stop
                    // request arriving here calls StopEmission every frame until then.
                    while (entity.IsPlaying())
                    {
                        if (entity.stopFlag)
                        {
                            entity.StopEmission();
                        }
                        yield return null;
                    }
                    currentList.Remove(entity);
                    poolService.Release(entity);
                }
            }
            yield break;
        }
    }
}
