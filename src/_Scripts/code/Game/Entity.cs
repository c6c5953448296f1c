/*
 * Base game entity. It derives its id from the object name and loads balance config when a
 * GameScene finishes loading. It runs OnUpdate only while the kernel is loaded and the input frame
 * allows it, and it toggles active state for object pooling.
 */
using UnityEngine;
using Game.Classes.Pool;
using Game.Services;
using uFrame.Kernel;
using UniRx;

namespace Game
{
    public class Entity : uFrameComponent, IPoolable
    {
        public string id;

        public virtual void Awake()
        {
            if (string.IsNullOrEmpty(this.id))
            {
                // Takes the name up to the first space, so "Goblin (Clone)" gives Goblin.
                this.id = this.name.Split(' ')[0];
            }

            this.OnEvent<SceneLoaderEvent>()
                .Where(x => x.State == SceneState.Loaded && (x.SceneRoot is GameScene))
                .Subscribe(x =>
                {
                    this.OnSceneLoaded();
                });
        }

        public virtual void OnSceneLoaded()
        {
            LoadConfig();
        }

        public string guid;

        protected IniSectionAccessor _config;
        public IniSectionAccessor config
        {
            get
            {
                if (this._config == null)
                {
                    // Fetched once and cached; a later change to id does not change the section
                    // returned.
                    this._config = ConfigDatabase.instance.GetSection(GetTableKey(), GetConfigKey());
                }
                return this._config;
            }
        }

        protected InputService inputService;

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            inputService = uFrameKernel.Container.Resolve<InputService>();
        }

        #region Update @{
        public virtual void Update()
        {
            if (this.IsNeedUpdate())
            {
                this.OnUpdate();
            }
        }

        public virtual bool IsNeedUpdate()
        {
            // Updates run only when the current frame is null, pre-win or ui-win-panel.
            // inputService stays null until KernelLoaded.
            return uFrameKernel.IsKernelLoaded && inputService != null && (inputService.GetCurrentFrame() == null || inputService.GetCurrentFrame() == "pre-win" || inputService.GetCurrentFrame() == "ui-win-panel");
        }

        public virtual void OnUpdate()
        {
            
        }
        #endregion @}
        #region Load @{

        public virtual string GetConfigKey(int overrideLevel = -1)
        {
            // A negative overrideLevel means level 0: id Goblin gives Goblin__0, and overrideLevel
            // 3 gives Goblin__3.
            return string.Format("{0}__{1}", id, overrideLevel >= 0 ? overrideLevel : 0);
        }

        public virtual string GetTableKey()
        {
            return "balance";
        }

        public virtual void LoadConfig()
        {
            
        }

        #endregion @}
        #region IPoolable implementation @{

        public virtual void OnPoolRelease()
        {
            // Pooled objects are only deactivated, not destroyed, until OnPoolFetch reactivates
            // them.
            this.gameObject.SetActive(false);
        }

        public virtual void OnPoolFetch()
        {
            this.gameObject.SetActive(true);
        }

        public virtual string GetPoolName()
        {
            return this.name;
        }


        #endregion @}
    }
}
