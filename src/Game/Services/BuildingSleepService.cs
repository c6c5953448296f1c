/*
 * Shows and removes marker objects for sleeping buildings. A SleepBuildingEvent clones the hidden
 * template, places the copy below the building and passes it to the building through
 * SetGameObject. A WakeUpBuildingEvent destroys the object it carries. Every clone is recorded, so
 * a scene unload destroys any that are still left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using uFrame.Kernel;
using Game.Services;
using Game.Classes;
using uFrame.IOC;

namespace Game.Services
{
    public class SleepBuildingEvent
    {
        public ProducingBuilding target;
    }

    public class WakeUpBuildingEvent
    {
        public GameObject target;
    }

    public class BuildingSleepService : SystemServiceMonoBehavior
    {
        public GameObject template;

        public List<GameObject> createdGameObjects;
        
	    public override void Setup()
	    {
	        base.Setup();

            createdGameObjects = new List<GameObject>();

	        if (this.template != null) {
	            // The template itself stays inactive and serves only as the source for clones.
	            this.template.SetActive(false);
	        }

            this.OnEvent<SleepBuildingEvent>().Subscribe(OnSleepBuilding);
            this.OnEvent<WakeUpBuildingEvent>().Subscribe(OnWakeUpBuilding);

            this.OnEvent<SceneLoaderEvent>()
            .Where(x => x.State == SceneState.Unloaded).Subscribe(x =>
            {
                Unload();
            });
	    }

        void Unload()
        {
            foreach (var go in createdGameObjects)
            {
                Destroy(go);
            }

            createdGameObjects.Clear();
        }

	    public void OnSleepBuilding(SleepBuildingEvent cmd)
	    {
	        if (this.template != null) {
	            var go = this.PopulateFunction(this.template);
                createdGameObjects.Add(go);
                if (cmd != null && cmd.target != null && cmd.target.transform != null) {
                    // Placed one unit below the building, with z forced to 0 and scale reset to
                    // one.
                    var position = cmd.target.transform.position - new Vector3(0, 1);
                    position.z = 0;
                    if (go != null) {
                        go.transform.position = position;
                        go.transform.localScale = Vector3.one;
                    }
                    cmd.target.SetGameObject(go);
                }
	        }
        }
        
	    public void OnWakeUpBuilding(WakeUpBuildingEvent cmd)
	    {
	        if (cmd != null && cmd.target != null) {
	            this.DestroyFunction(cmd.target);
	        }
        }
        
	    private void DestroyFunction(GameObject obj)
        {
            Destroy(obj);
        }
        
	    private GameObject PopulateFunction(GameObject original)
        {
            GameObject go = Instantiate(original.gameObject);
            go.name = original.name;
            // A clone goes under the template's parent. For a root template it goes under a child
            // of this service named like the template, or to the scene root when Transform.Find
            // finds no such child.
            go.transform.SetParent(original.transform.parent != null ? original.transform.parent : this.transform.Find(go.name));
            // Activated here because the clone copies the template's inactive state.
            go.SetActive(true);

            return go;
        }


    }
}
