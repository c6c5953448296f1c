/*
 * Teleports movers between two paired portal objects. When a path leg ends at this portal,
 * OnPathCompleted starts a coroutine that pauses the mover, sets animator flags on both portals,
 * moves the mover onto its next path point, resumes it and skips that point. The partner is found
 * in OnLevelIncrease by walking from the one path point weakly linked to this portal to
 * neighboring points owned by another Portal; when that portal can advance a state it is switched
 * to state 1 and paired back through SetPair.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Game;
using Game.Classes;
using Game.Classes.Path;

namespace Game.Classes
{
    using System.Linq;

    using Game.Services;

    public class Portal : ResourceRepairable
    {
        /// <summary>
        /// Seconds an animator flag stays on after EditAnimatorState sets it, and through
        /// animationTime also the wait after each teleport.
        /// </summary>
        public float animationInTimeLine = 2f;
        public float animationOutTimeLine = 2f;

        public string portalCreateSound;

        private Animator animator;
        public string   animationInSound;
        public string animationOutSound;

        /// <summary>
        /// Shared by every EditAnimatorState call and read by StartTeleportation's wait, so it
        /// holds the duration set by the last call that found an animator.
        /// </summary>
        private float animationTime;
        private Portal SecondPortal;

        /// <summary>
        /// Holds the event data of each teleport from its start until its wait ends; entries are
        /// only enqueued and dequeued here.
        /// </summary>
        Queue<Hashtable> teleportQueue = new Queue<Hashtable>();
        
        public override void Awake()
        {
            base.Awake();
            animator = this.GetComponent<Animator>();
        }

        /// <summary>
        /// Teleports only when a partner exists and the data carries a Mover under "mover";
        /// otherwise the event is ignored.
        /// </summary>
        public void OnPathCompleted(Hashtable data)
        {
            if (data != null && this.SecondPortal != null && data["mover"] is Mover)
            {
                this.teleportQueue.Enqueue(data);
                
                Mover mover = data["mover"] == null ? null : data["mover"] as Mover;
                
                this.StartCoroutine(this.StartTeleportation(mover));
            }
        }

        private void PlaySound(string sound)
        {
            if (!string.IsNullOrEmpty(sound))
            {
                SoundManager soundManager = SoundManager.GetInstance();
                if (soundManager != null)
                {
                    soundManager.PlaySound(this.transform.position, sound, false, -1, -1);
                }
            }
        }

        /// <summary>
        /// Both EditAnimatorState coroutines run up to their first yield before the next line runs,
        /// so animationTime is already set when the wait begins. The move itself happens within one
        /// frame; the wait only delays the dequeue.
        /// </summary>
        IEnumerator StartTeleportation(Mover mover)
        {
            if (mover != null)
            {
                this.PlaySound(this.animationInSound);
                mover.TogglePause(true);

                // This portal's animator gets OutActivated and the partner's gets InActivated;
                // with reverse true, each flag is switched back once its duration has passed.
                this.StartCoroutine(this.EditAnimatorState("OutActivated", true, null, this.animator, true));

                this.StartCoroutine(this.EditAnimatorState("InActivated", true, this.SecondPortal, null, true));
                MoverTarget point = mover.GetNextPoint();
                if (point != null)
                {
                    mover.transform.position = point.GetPosition();
                }

                mover.TogglePause(false);
                mover.SkipPoint();
                this.PlaySound(this.animationOutSound);

                yield return new WaitForSeconds(this.animationTime);

                this.teleportQueue.Dequeue();
            }
            yield return null;
        }

        /// <summary>
        /// Uses the partner's Animator when secondPortal is given, else customAnimator; with
        /// neither, or with no Animator found, it only yields once.
        /// </summary>
        private IEnumerator EditAnimatorState(string stateName, bool stateValue, Portal secondPortal, Animator customAnimator = null, bool reverse = false)
        {
            var haveSecondPortal = secondPortal != null;

            if (haveSecondPortal || customAnimator != null)
            {
                var animator = !haveSecondPortal ? customAnimator : secondPortal.GetComponent<Animator>();
                if (animator != null)
                {
                    // Example: with the defaults both names give 2 seconds; any other state name
                    // gives 0, so the flag is reversed at the first check.
                    this.animationTime = stateName == "InActivated"
                                             ? this.animationInTimeLine
                                             : stateName == "OutActivated" ? this.animationOutTimeLine : 0;

                    // Target time on the animator's own clock; the loop below polls it every half
                    // second, so the reset can come up to 0.5 s late.
                    var currentPortalTime = animator.GetTime() + this.animationTime;

                    animator.SetBool(stateName, stateValue);

                    yield return null;

                    if (reverse)
                    {
                        while (animator.GetTime() < currentPortalTime)
                        {
                            yield return new WaitForSeconds(0.5f);
                        }

                        animator.SetBool(stateName, !stateValue);
                    }
                }
            }

            yield return null;
        }

        public void TeleportWorker()
        {
                
        }

        /// <summary>
        /// Pairs only when exactly one path point is weakly linked to this portal. SecondPortal is
        /// set for each matching neighbor, so with several the last one wins; the partner's state
        /// and back link change only when IsHaveNextState is true.
        /// </summary>
        public override void OnLevelIncrease()
        {
            var pathPoints = UnityEngine.Object.FindObjectsOfType<PathPoint>().Where(x => x.HaveObjectWeakLink(this.gameObject)).ToArray(); 

            if (pathPoints.Length == 1)
            {                
                foreach (var pathPoint in pathPoints[0].links)
                {
                    if (pathPoint.objectWeakLinks.Length == 1 && pathPoint.objectWeakLinks[0].GetComponent<Portal>() != null)
                    {
                        this.SecondPortal = pathPoint.objectWeakLinks[0].GetComponent<Portal>();
                        if (SecondPortal && SecondPortal.IsHaveNextState())
                        {
                            SecondPortal.SendMessageSetState(1);
                            SecondPortal.SetPair(this);
                            this.PlaySound(this.portalCreateSound);
                        }
                    }
                }
            }

            base.OnLevelIncrease();
        }

        public void SetPair(Portal portal)
        {
            this.SecondPortal = portal;
        }
    }
}
