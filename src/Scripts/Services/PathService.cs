/*
 * Answers path queries sent as messages. Each request object carries its inputs, and the handler
 * writes the answer into its result field, or null when no main PathData is known. On each scene
 * load the service picks the first PathData marked MainPath and publishes EventPathLoaded.
 * Removing an object link also publishes EventPathChanged, which OutlineHintService uses to
 * refresh hint sprites.
 */
using Game.Classes.Path;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Game
{
    public class RequestAnnouncedPointsCmd
    {
        public GameObject target;
        public PathPoint[] result;
    }

    public class EventPathLoaded{}

    public class PathRequestEvent
    {
        public object from;
        public object to;
        public Path result;
        /// <summary>
        /// Passed to the search unchanged; it stays true unless the sender clears it.
        /// </summary>
        public bool CutLast = true;
    }

    public class PathAdvancedRequestEvent
    {
        public GameObject from;
        public GameObject to;
        public Path result;
        public int slot;
    }

    public class PathRemoveObjectLinkCmd
    {
        public GameObject target;
    }

    public class EventPathChanged {}

    public class PathService : SystemService
    {
        private PathData pathData;

        public PathService()
        {}

        public bool IsReady()
        {
            // True once a scene load has found a main path.
            return pathData != null;
        }

        public override void Setup()
        {
            this.OnEvent<SceneLoaderEvent>().Where(evt => evt.State == SceneState.Loaded).Subscribe(evt => 
            {
                // PathService is not a MonoBehaviour, so it calls the static
                // MonoBehaviour.FindObjectsOfType.
                PathData[] pathDatas = MonoBehaviour.FindObjectsOfType<PathData>();
                foreach (PathData pd in pathDatas)
                {
                    // The first PathData with MainPath set is used. If none has it, pathData keeps
                    // its earlier value.
                    if (pd.MainPath == true)
                    {
                        pathData = pd;
                        break;
                    }
                }

                // Published after the search whether or not a main path was found.
                Publish(new EventPathLoaded());
            });

            this.OnEvent<RequestAnnouncedPointsCmd>().Subscribe((e) =>
            {
                if (pathData != null)
                {
                    e.result = pathData.GetAnnouncedPoints(e.target);
                }
                else
                {
                    e.result = null;
                }
            });

            this.OnEvent<PathAdvancedRequestEvent>().Subscribe((e) =>
            {
                if (pathData != null)
                {
                    e.result = pathData.SearchPathAdvanced(e.from, e.to, e.slot);
                }
                else
                {
                    e.result = null;
                }
            });

            this.OnEvent<PathRequestEvent>().Subscribe((e) =>
            {
                if (pathData != null)
                {
                    // When both endpoints are GameObjects, the GameObject search is used; any
                    // other mix goes to the general SearchPath.
                    if (e.from is GameObject && e.to is GameObject)
                    {
                        e.result = pathData.SearchPathGameObject(e.from as GameObject, e.to as GameObject, e.CutLast);
                    }
                    else
                    {
						e.result = pathData.SearchPath(e.from, e.to, e.CutLast);
                    }
                }
                else
                { 
                    e.result = null; 
                }
            });

            this.OnEvent<PathRemoveObjectLinkCmd>().Subscribe((e) =>
            {
                if (pathData != null)
                {
                    // Listeners are told of a change only when a path exists to change.
                    pathData.RemoveObjectLink(e.target);
                    Publish(new EventPathChanged());
                }
            });
        }
    }
}
