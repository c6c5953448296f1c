// Stand-in for the uFrame kernel (the framework is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using uFrame.IOC;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace uFrame.Kernel
{
    [AttributeUsage(AttributeTargets.Class)]
    public class uFrameServiceAttribute : Attribute
    {
    }

    public static class uFrameKernelExtensions
    {
        public static void RegisterService(this IUFrameContainer container, ISystemService service)
        {
            var c = (UFrameContainer)container;
            for (var t = service.GetType(); t != null && t != typeof(SystemService) && t != typeof(SystemServiceMonoBehavior); t = t.BaseType)
            {
                if (t == service.GetType() || c.Resolve(t) == null)
                {
                    c.RegisterInstance(t, service);
                }
            }
            if (!c.Services.Contains(service))
            {
                c.Services.Add(service);
            }
        }
    }

    // Boot, as the game's kernel prefab did it: the kernel object holds the scene's SystemLoaders and
    // SystemServiceMonoBehaviors as children. Start: loaders Load(), services registered, injected and Setup(),
    // IsKernelLoaded, waiting uFrameComponents get KernelLoaded(); a frame later every Scene root gets
    // SceneLoaderEvent Instantiated then Loaded. Unloaded goes out when the kernel is destroyed.
    // Its container stays until the next kernel's Awake: the old scene's objects resolve from it until they go.
    public class uFrameKernel : MonoBehaviour
    {
        static uFrameKernel instance;
        static UFrameContainer container;
        internal static readonly EventAggregator Events = new EventAggregator();
        internal static readonly List<uFrameComponent> Waiting = new List<uFrameComponent>();

        // Stand-in only: called with every published event (the player's `trace on`).
        public static Action<object> Trace;

        readonly List<Scene> scenes = new List<Scene>();

        public static uFrameKernel Instance
        {
            get { return instance; }
        }

        public static IUFrameContainer Container
        {
            get { return container ?? (container = new UFrameContainer()); }
        }

        public static bool IsKernelLoaded { get; private set; }

        public void Awake()
        {
            if (instance != null && instance != this)
            {
                instance.TearDown();
            }
            instance = this;
            container = new UFrameContainer();
            IsKernelLoaded = false;
        }

        public IEnumerator Start()
        {
            if (instance != this)
            {
                yield break;
            }
            var c = container;
            foreach (var loader in GetComponentsInChildren<SystemLoader>())
            {
                loader.Container = c;
                Run(loader.Load);
            }
            foreach (var service in GetComponentsInChildren<SystemServiceMonoBehavior>())
            {
                c.RegisterService(service);
            }
            var services = c.Services.ToArray();
            foreach (var service in services)
            {
                c.Inject(service);
            }
            foreach (var service in services)
            {
                Run(service.Setup);
            }
            IsKernelLoaded = true;
            var waiting = Waiting.ToArray();
            Waiting.Clear();
            foreach (var component in waiting)
            {
                if (component != null && component.gameObject.activeInHierarchy)
                {
                    Run(component.OnKernelLoaded);
                }
            }
            yield return null;
            scenes.AddRange(FindObjectsOfType<Scene>());
            foreach (var scene in scenes)
            {
                if (string.IsNullOrEmpty(scene.Name))
                {
                    scene.Name = SceneManager.GetActiveScene().name;
                }
            }
            foreach (var state in new[] { SceneState.Instantiated, SceneState.Loaded })
            {
                foreach (var scene in scenes)
                {
                    Run(() => Publish(new SceneLoaderEvent { State = state, SceneRoot = scene }));
                }
            }
        }

        static void Run(Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                var trace = (e.StackTrace ?? "").Split('\n')[0].Trim();
                Debug.LogError(e.GetType().Name + ": " + e.Message + (trace.Length > 0 ? " (" + trace + ")" : ""));
            }
        }

        public void Publish(object eventMessage)
        {
            PublishEvent(typeof(object), eventMessage);
        }

        internal static void PublishEvent(Type type, object eventMessage)
        {
            Events.Publish(eventMessage != null ? eventMessage.GetType() : type, eventMessage);
        }

        public static void DestroyKernel(string levelToLoad = null)
        {
            var kernel = instance;
            if (kernel != null)
            {
                kernel.TearDown();
                Destroy(kernel.gameObject);
            }
            if (!string.IsNullOrEmpty(levelToLoad))
            {
                SceneManager.LoadScene(levelToLoad);
            }
        }

        protected void OnDestroy()
        {
            TearDown();
        }

        void TearDown()
        {
            if (instance != this)
            {
                return;
            }
            foreach (var scene in scenes)
            {
                Run(() => Publish(new SceneLoaderEvent { State = SceneState.Unloaded, SceneRoot = scene }));
            }
            scenes.Clear();
            foreach (var service in container.Services)
            {
                var plain = service as SystemService;
                if (plain != null)
                {
                    plain.Disposed = true;
                }
            }
            instance = null;
            IsKernelLoaded = false;
            Waiting.Clear();
        }
    }
}
