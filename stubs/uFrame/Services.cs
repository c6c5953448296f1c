// Stand-in for the uFrame kernel's services and components (the framework is not available here).
using System;
using System.Collections;
using uFrame.IOC;
using UnityEngine;

namespace uFrame.Kernel
{
    public interface ISystemService
    {
        void Setup();
    }

    public class SystemLoader : MonoBehaviour
    {
        public IUFrameContainer Container { get; set; }

        public virtual void Load()
        {
        }
    }

    public class SystemService : ISystemService
    {
        internal bool Disposed;

        public virtual void Setup()
        {
        }

        public IObservable<TEvent> OnEvent<TEvent>()
        {
            return uFrameKernel.Events.GetEvent<TEvent>(() => !Disposed);
        }

        public void Publish<TEvent>(TEvent eventMessage)
        {
            uFrameKernel.PublishEvent(typeof(TEvent), eventMessage);
        }
    }

    public class uFrameComponent : MonoBehaviour
    {
        // Waits for the kernel; the kernel calls KernelLoaded() on every waiting component as soon as its services are set up.
        protected virtual IEnumerator Start()
        {
            if (uFrameKernel.IsKernelLoaded)
            {
                OnKernelLoaded();
            }
            else
            {
                uFrameKernel.Waiting.RemoveAll(c => c == null);
                uFrameKernel.Waiting.Add(this);
            }
            yield break;
        }

        internal void OnKernelLoaded()
        {
            uFrameKernel.Container.Inject(this);
            KernelLoaded();
        }

        public virtual void KernelLoaded()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public IObservable<TEvent> OnEvent<TEvent>()
        {
            return uFrameKernel.Events.GetEvent<TEvent>(() => this != null);
        }

        public void Publish<TEvent>(TEvent eventMessage)
        {
            uFrameKernel.PublishEvent(typeof(TEvent), eventMessage);
        }
    }

    public class SystemServiceMonoBehavior : uFrameComponent, ISystemService
    {
        public virtual void Setup()
        {
        }
    }

    public class Scene : uFrameComponent
    {
        public string Name { get; set; }
    }
}
