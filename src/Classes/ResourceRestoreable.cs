/*
 * Runs a resource through a harvest-and-restore cycle. OnTaskFinished switches to RESTORE, shows a
 * progress bar and sets timeout to restoreTime. OnUpdate then counts the timeout down each frame,
 * updating the bar and the visible child, and on expiry hides the bar, plays the optional effects
 * and returns to READY. The children act as frames: the last one is the ready look, and the rest
 * show restore progress. A looping effect starts partway through a restore and is stopped on
 * return to READY. A stealing flag set from outside blocks work while it is on.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using UnityEngine;

namespace Game.Classes
{
    public class ResourceRestoreable : ResourceMapEntity
    {
        public string fxRestore;
        public string onRestoreFXEffect;
        /// <summary>
        /// When true, the end of a restore punches the object's scale and sends PunchHighlight.
        /// </summary>
        public bool fxRestorePunch;
        public bool isStealable;
        public string readyClip;
        /// <summary>
        /// Optional; GetRavenPosition falls back to this object's own position.
        /// </summary>
        public GameObject ravenPosition;

        public enum eState
        {
            READY, RESTORE
        }

        public eState state;
        private Transform[] stateTransforms;
        /// <summary>
        /// Seconds left in the restore; a value of 0 or less means no countdown is running.
        /// </summary>
        private float timeout = 0;

        private bool isStealingNow = false;

        /// <summary>
        /// started records whether onRestoreFXEffect is playing; index counts the SetState calls
        /// made while frame 1 is shown.
        /// </summary>
        bool started = false;
        int index = 0;

        public void SetStealing(bool isStealingNow)
        {
            this.isStealingNow = isStealingNow;
        }

        public bool IsStealable()
        {
            return isStealable;
        }

        public Vector3 GetRavenPosition()
        {
            return ravenPosition != null ? ravenPosition.transform.position : transform.position;
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            InitializeStates();
            SetState();
        }

        public virtual void InitializeStates()
        {
            var listStates = new List<Transform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                listStates.Add(child);
                listStates[i].gameObject.SetActive(false);
            }
            Debug.Log("Initialize transform for object: "+name);
            stateTransforms = listStates.ToArray();
        }

        public virtual void SetState()
        {
            if (state == eState.READY)
            {

                for (int i = 0; i < stateTransforms.Length; i++)
                {
                    // READY shows only the last child.
                    stateTransforms[i].gameObject.SetActive((i == stateTransforms.Length - 1));
                }
                // The ready clip plays on every READY SetState, including the one from
                // KernelLoaded.
                SoundManager.GetInstance().PlaySound(transform.position, readyClip, false);
                // stop fx
                if (!string.IsNullOrEmpty(onRestoreFXEffect) && started)
                {
                    Publish(new StopFxCmd() { owner = this});
                    started = false;
                }
                index = 0;

            }
            else
            {
                if (stateTransforms == null)
                {
                    Debug.LogError("Transforms is null for: "+name);
                }
                // k rises from 0 to 1 as the timeout falls, and a restoreTime of 0 or less becomes
                // 0.01. For example, restoreTime 10 and timeout 4 give k 0.6, and with 6 children
                // idx = round(4 × 0.6) = 2.
                var k = Mathf.Clamp01(1f - timeout / (restoreTime > 0 ? restoreTime : 0.01f));
                // Maps progress onto frames 0 to Length-2, leaving out the ready frame.
                float idx = Mathf.RoundToInt((stateTransforms.Length - 2) * k);
                for (int i = 0; i < stateTransforms.Length; i++)
                {
                    stateTransforms[i].gameObject.SetActive((i == idx));
                }

                // play fx
                
                if(idx==1)
                {
                    index++;
                }
                // The effect starts only after more than 10 SetState calls at frame 1, and at most
                // once until READY stops it.
                if (!string.IsNullOrEmpty(onRestoreFXEffect) && !started && idx == 1 && index>10)
                {
                    
                    Publish(new PlayFXCmd { fxName = onRestoreFXEffect,timeout = 0,owner = this,position = transform.position});
                    started = true;
                    index = 0;
                }

            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (timeout > 0)
            {
                timeout -= Time.deltaTime;

                // The restore ends once the countdown drops below zero.
                if (timeout < 0)
                {
                    // 'Hide' progressbar
                    Publish(new HideSimplebarCmd() { target = this });
                    if (!string.IsNullOrEmpty(fxRestore))
                        Publish(new PlayFXCmd() {fxName = fxRestore, position = GetFXPosition(), owner = this});
                    if (fxRestorePunch)
                    {
                        iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 0.1f));
                        gameObject.SendMessage("PunchHighlight");
                    }
                    state = eState.READY;
                    SetState();
                    // Runs CheckInputEnter again now that work is available.
                    CheckInputEnter();
                }
                else
                {
                    // For example, restoreTime 10 and timeout 7.5 give progress 0.25.
                    Publish(new ProgressSimplebarCmd() { target = this, progress = 1f - (timeout / restoreTime) });
                    SetState(); 
                }
            }
        }

        public override bool IsWorkAvailable()
        {
            // No work while restoring or while being stolen.
            return state == eState.READY && base.IsWorkAvailable() && !isStealingNow;
        }

        public override void OnInputEnter()
        {
            if (IsWorkAvailable() || (!isEnabled && eventOnDisabled))
                base.OnInputEnter();
            else if (restoreTime > 0)
            {
                // When work is unavailable, hovering shows the restore progress instead of running
                // the base hover.
                Publish(new ProgressSimplebarCmd() { target = this, progress = 1f - (timeout / restoreTime) });
            }
        }

        public override void OnInputExit()
        {
            base.OnInputExit();
        }

        public override void OnInputDown()
        {
            if (state == eState.READY)
            {
                base.OnInputDown();
            }
        }

        public override void OnTaskFinished()
        {
            // The state is set before SetState so that restore frames appear. The timeout is set
            // last, which starts the countdown in OnUpdate.
            state = eState.RESTORE;
            SetState();
            Publish(new ShowSimplebarCmd() { target = this });
            timeout = restoreTime;

            if (fsm != null)
                fsm.SendEvent("ON_RESOURCE_TAKE");

            CheckInputEnter();
        }
    }
}
