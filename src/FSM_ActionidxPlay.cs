/*
 * PlayMaker action that plays an indexed animator action on an NPC for a fixed time. On entering
 * the state it looks up the Animator on the chosen GameObject. A coroutine then sets the idle_idx
 * float, raises the action bool, waits actiontime seconds, lowers the bool and sends FINISHED to
 * the FSM. Without an Animator the action finishes at once.
 */
using UnityEngine;
using System.Collections;
using HutongGames.PlayMaker;
using Game;
using Game.Classes;
using Game.Services;
namespace HutongGames.PlayMaker.Actions
{
    [Tooltip("Custom actions")]
    [UIHint(UIHint.Variable)]
    public class FSM_ActionidxPlay : FsmStateAction
    {
        Animator animator;

        [RequiredField]
        [Tooltip("The GameObject to activate/deactivate.")]
        public FsmOwnerDefault npc;

        public AvatarTarget targetPosition;

        public float actionidx = 0;

        public float actiontime = 0;

        public override void Awake()
        {
			
            base.Awake();
        }

        /// <summary>
        /// Restores the defaults: index 0, duration 0 and no target object.
        /// </summary>
        public override void Reset()
        {
            actionidx = 0;
            actiontime = 0;
            npc = null;

            base.Reset();
        }
        
        public override void OnEnter()
        {
            Animator animator = GetOwner(npc).GetComponent<Animator>();

            if (animator != null)
            {
                StartCoroutine(PlayAnimation(animator, actionidx, actiontime));

            }else
            {
                Finish();
            }            
        }

        float actionStep;

        public IEnumerator PlayAnimation(Animator animator, float actionidx, float actiontime)
        {
            if (animator != null)
            {
                animator.SetFloat("idle_idx", actionidx);
                animator.SetBool("action", true);

                yield return new WaitForSeconds(actiontime);
             
                animator.SetBool("action", false);

                // The state ends through the FINISHED event once the wait is over, not in OnEnter.
                Fsm.Event("FINISHED");
            }

            yield return null;
        }

        /// <summary>
        /// Resolves the FsmOwnerDefault: the FSM's owner when UseOwner is set, otherwise the
        /// GameObject stored in its variable.
        /// </summary>
        GameObject GetOwner(FsmOwnerDefault gameObject)
        {
            if (gameObject.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return Fsm.GetOwnerDefaultTarget(gameObject);
            }
            return gameObject.GameObject.Value;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
   
        }
    }
}
