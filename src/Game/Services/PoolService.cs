/*
 * Keeps a name-keyed pool of Entity objects. Register adds a holder object and a pool entry for a
 * template, and Fetch, Release and Contains pass through to the manager. Unloading a scene clears
 * the pool and destroys every holder. New instances are clones of the template, placed under the
 * template's parent or under a child of this service with the same name.
 */
using System;
using System.Collections.Generic;
using Game.Classes.Pool;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace Game.Services
{
    public class PoolService : SystemServiceMonoBehavior
    {
        public PoolManager<Entity> poolManager;

        public List<GameObject> createdGameObjects;

        public override void Setup()
        {
            base.Setup();
            poolManager = new PoolManager<Entity>(PopulateFunction, DestroyFunction);

            // On each scene unload the pool and holders are dropped, so pooled instances do not
            // outlive the scene.
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                Unload();
            });
        }

        public void Unload()
        {
            poolManager.Clear();

            foreach (var item in createdGameObjects)
            {
                Destroy(item);
            }
            createdGameObjects.Clear();
        }

        private void DestroyFunction(Entity entity)
        {
            Destroy(entity.gameObject);
        }

        private Entity PopulateFunction(Entity original)
        {
            var go = Instantiate(original.gameObject);
            // Keeping the template's name drops Unity's (Clone) suffix. When the template has no
            // parent, that same name is used to look up a direct child holder of this service.
            go.name = original.name;
            go.transform.SetParent((original.transform.parent != null)
                                       ? original.transform.parent
                                       : transform.Find(go.name));
            return go.GetComponent<Entity>();
        }

        public void Register(Entity entity)
        {
            // The holder is parented to this service and tracked, so that Unload can destroy it.
            GameObject holder = new GameObject(entity.GetPoolName());
            holder.transform.parent = this.transform;
            poolManager.Create(entity);
            createdGameObjects.Add(holder);
        }

        public Entity Fetch(string name)
        {
            return poolManager.Fetch(name);
        }

        public void Release(Entity entity)
        {
            poolManager.Release(entity);
        }

        public bool Contains(string name)
        {
            return poolManager.Contains(name);
        }
    }
}
