/*
 * Upgradable building whose level picks which child is shown, which config section is loaded and
 * how the header reads. It listens for resource and path changes to toggle its upgrade markers and
 * to send BUILDING_AVAILABLE to its state machine once. A finished build or upgrade task publishes
 * achievement and goal events and calls LevelUp. LevelUp plays a sound, raises the level, reloads
 * config and fades the level sprite and stars in and out. At maxLevel it requires nothing,
 * produces nothing and accepts no work.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Utils;
using UnityEngine;
using System;
using uFrame.Kernel;
using UniRx;

namespace Game.Classes {
    public class BaseBuilding : ResourceMapEntity {

        public SpriteRenderer levelUpdateSpriteRenderer;

        /// <summary>
        /// Star sprites under the level sprite, keyed by child name; LevelUpgradeAnimation looks up
        /// star1 to starN by level.
        /// </summary>
        private Dictionary<string,SpriteRenderer> starsSpriteRenderers = new Dictionary<string, SpriteRenderer>();
        
        public int level;

        Transform[] stateTransforms;

       
        Transform upgradeMarkerEnabled;
        Transform upgradeMarkerDisabled;

        private int maxLevel  = 4;

        public string buildSound;

        public string upSound;

        public override void Awake()
        {
            base.Awake();
            // Marker handling here and in SetIsAvailable is skipped unless both markers exist.
            upgradeMarkerEnabled = transform.FindChild("upgrade-marker-enabled");
            upgradeMarkerDisabled = transform.FindChild("upgrade-marker-disabled");

            if (upgradeMarkerDisabled != null && upgradeMarkerEnabled != null) { 
                upgradeMarkerDisabled.gameObject.SetActive(false);
                upgradeMarkerEnabled.gameObject.SetActive(false);
            }

            

            // Resource changes refresh the markers and may send the availability event; path
            // changes may only send the event.
            this.OnEvent<EventResourcesChanged>().Subscribe(x => {
                CheckIsAvailable();
                SendAvailableMessage();
            });

            this.OnEvent<EventPathChanged>().Subscribe(x => {
                SendAvailableMessage();
            });

            // The level sprite and each star start fully transparent on the SpriteUI layer, and
            // each star is shifted 0.1 along negative z.
            if (levelUpdateSpriteRenderer != null) {
                var color = levelUpdateSpriteRenderer.color;
                color.a = 0f;
                levelUpdateSpriteRenderer.color = color;
                
                levelUpdateSpriteRenderer.sortingLayerID = SortingLayer.NameToID("SpriteUI");
                for (int i = 0; i < levelUpdateSpriteRenderer.transform.childCount; i++) {
                    var child = levelUpdateSpriteRenderer.transform.GetChild(i);
                    // Add throws if two children share a name.
                    starsSpriteRenderers.Add(child.name, child.GetComponent<SpriteRenderer>());
                    var currentSpRend = child.GetComponent<SpriteRenderer>();
                    currentSpRend.sortingLayerID = SortingLayer.NameToID("SpriteUI");
                    child.localPosition += Vector3.back * 0.1f;
                    var tmpColor = starsSpriteRenderers[child.name].color;
                    tmpColor.a = 0f;
                    starsSpriteRenderers[child.name].color = tmpColor;
                }
            }
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Latch that lets BUILDING_AVAILABLE be sent at most once for this object.
        /// </summary>
        bool isEventSent = false;

        float checkSendDelay;
        void SendAvailableMessage() {
            if (isEventSent) return;

            // Skipped without a state machine or before the kernel loads; a later resource or path
            // event tries again.
            if (fsm == null || !uFrameKernel.IsKernelLoaded) return;

            if (uFrameKernel.Container.Resolve<ResourceManager>().HasResources(require) && CheckPathForTarget()) {
                fsm.SendEvent("BUILDING_AVAILABLE");
                isEventSent = true;
            }
        }

        public bool CheckPathForTarget() {
            var mainBuilding = FindObjectOfType<MainBuilding>().gameObject;
            
            if (mainBuilding == this.gameObject) {
                return true;
            }

            // The result is read straight after Publish; a null, invalid or blocked result means
            // the building is unreachable.
            var pathRes = new PathRequestEvent() { from = mainBuilding, to = this.gameObject };

            Publish(pathRes);

            return pathRes.result != null && pathRes.result.IsValid() && !pathRes.result.IsBlocked();
        }

        void CheckIsAvailable() {
            var resManager = uFrameKernel.Container.Resolve<ResourceManager>();
            SetIsAvailable(resManager.HasResources(require));
        }

        public virtual void  SetIsAvailable(bool flag) {

            if (upgradeMarkerDisabled != null && upgradeMarkerEnabled != null)
            {
                // At or above maxLevel both markers stay hidden; below it, the enabled marker
                // shows when resources suffice and the disabled one otherwise.
                upgradeMarkerEnabled.gameObject.SetActive(flag && level < maxLevel);
                upgradeMarkerDisabled.gameObject.SetActive(!flag && level < maxLevel);
            }
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            // States must be collected before OnLevelInitialize calls SetState, and
            // CheckIsAvailable runs last because SetState toggles every direct child, markers
            // included.
            InitializeStates();
            OnLevelInitialize();

            CheckIsAvailable();
        }

       

        public virtual void InitializeStates() {
            // Every direct child counts as a state, indexed in sibling order, and all of them
            // start hidden.
            stateTransforms = new Transform[transform.childCount];
            for (int i = 0; i < stateTransforms.Length; i++)
            {
                stateTransforms[i] = transform.GetChild(i);
                stateTransforms[i].gameObject.SetActive(false);
            }
        }

        public virtual void SetState(int idx) {
            for (int i = 0; i < stateTransforms.Length; i++)
            {
                // Only the child at idx is shown; an index out of range hides them all.
                stateTransforms[i].gameObject.SetActive(i == idx);
            }
        }

        public virtual void OnLevelInitialize() {
            SetState(level);
        }

        public virtual void OnLevelIncrease() {
            SetState(level);
        }

        public virtual void LevelUp() {
            SoundManager sndManager = SoundManager.GetInstance();
            if (sndManager != null)
            {
                // The sound depends on the level before the increment: level 0 is the first build
                // and higher levels are upgrades; empty names fall back to build_complete and
                // build_up.
                if (level == 0)
                {
                    var snd = !string.IsNullOrEmpty(buildSound) ? buildSound : "build_complete";
                    sndManager.PlaySound(transform.position, snd, false);
                }
                else {
                    var snd = !string.IsNullOrEmpty(upSound) ? upSound : "build_up";
                    sndManager.PlaySound(transform.position, snd, false);
                }
            }
            level++;
            OnLevelIncrease();

            // ResetConfig clears the cached config before LoadConfig runs for the new level.
            ResetConfig();
            LoadConfig();

            if (fsm != null && fsm.Fsm != null)
                fsm.Fsm.Event("LEVEL_UP");
            CheckIsAvailable();

            if (levelUpdateSpriteRenderer != null && level!=0) {
                levelUpdateSpriteRenderer.gameObject.SetActive(true);
                StartCoroutine(LevelUpgradeAnimation());
            }
        }

        /// <summary>
        /// Fades in over about half a second (time grows by twice the frame time until it passes
        /// 1), holds for one second, then fades out the same way. Stars star1 to starN follow for
        /// level N, e.g. level 2 fades star1 and star2.
        /// </summary>
        IEnumerator LevelUpgradeAnimation() {
            Publish(new PlayFXCmd(){position = levelUpdateSpriteRenderer.transform.position, fxName = "fx-build-up"});
            Color color = levelUpdateSpriteRenderer.color;
            float time = 0;
            while (time <= 1)
            {

                time += Time.deltaTime * 2;
                color.a = Mathf.Clamp01(time);
                levelUpdateSpriteRenderer.color = color;
                for (int i = 1; i <= level; i++) {
                    string key = "star" + i;
                    if (starsSpriteRenderers.ContainsKey(key)) {
                        var tmpColor = starsSpriteRenderers[key].color;
                        tmpColor.a = time;
                        starsSpriteRenderers[key].color = tmpColor;
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(1);
            time = 0;
            while (time <= 1) {

                time += Time.deltaTime * 2;
                color.a = Mathf.Clamp01(1 - time);
                levelUpdateSpriteRenderer.color = color;
                for (int i = 1; i <= level; i++)
                {
                    string key = "star" + i;
                    if (starsSpriteRenderers.ContainsKey(key))
                    {
                        var tmpColor = starsSpriteRenderers[key].color;
                        tmpColor.a = 1-time;
                        starsSpriteRenderers[key].color = tmpColor;
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            
        }

        public override string GetConfigKey(int overrideLevel = -1) {

            // Example: id X at level 2 gives X__2; a non-negative overrideLevel replaces the
            // current level.
            return id + "__" + (overrideLevel <= -1 ? level : overrideLevel);
        }

        public void ResetConfig() {
            _config = null;
        }

        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            
            OnTaskStatusBuilding(taskStatus);
        }

        public override void OnTaskFinished()
        {
            if (level == 0)
                Publish(new AchievementCounterEvent() {ev = "BUILDING_COMPLETE"});
            else
                Publish(new AchievementCounterEvent() { ev = "BUILDING_UPGRADE" });

            // The goal event carries the level before LevelUp, so finishing the first build sends
            // TASK_FINISHED_0.
            Publish(new GoalEventCmd() { ev = "TASK_FINISHED_" + level, data = new object[] { guid } });
            LevelUp();
            CheckInputEnter();
        }

        public override void LoadConfig()
        {
            base.LoadConfig();

            // maxLevel comes from the level settings by id, or 0 if absent; below it, willProduce
            // is read from the next level's config section.
            maxLevel = uFrameKernel.Container.Resolve<LevelSettingsService>().maxLevelConfig.GetInt(id, 0);

            if (level == maxLevel)
            {
                willProduce = new Resource[0];
            }
            else
            {
                willProduce = ConfigDatabase.instance.GetSection(GetTableKey(), GetConfigKey(level + 1)).GetResources("produce");
            }

        }

        public override Resource[] GetRequire()
        {
            if (level < maxLevel)
                return base.GetRequire();

            return new Resource[0]; 
        }

        public override bool IsWorkAvailable()
        {
            return level < maxLevel && base.IsWorkAvailable();
        }

        public override void OnInputDown()
        {
            // Taps reach the base handler only while an upgrade is possible.
            if(IsWorkAvailable())
                base.OnInputDown();
        }

        public override string GetHeader()
        {
            var str = base.GetHeader();

            var result = Template._(str,
              new Dictionary<string, string>()
              {
                { "level",level.ToString() }
              });

            // Before the first level only the text before the first # is kept; afterwards every #
            // is removed, e.g. A#B gives A at level 0 and AB from level 1.
            if (level < 1)
            {
                return result.Split('#')[0];
            }
            return result.Replace("#",string.Empty);
        }

        public override string GetDescription()
        {
            var str = base.GetDescription();
            
            return Template._(str,
              new Dictionary<string, string>()
              {
                  { "level",level.ToString() }
              });
        }
    }
}
