/*
 * PlayMaker action that sends an NPC's Mover toward a target and keeps the state running until the
 * mover reports it has no target left. The target comes from an FsmOwnerDefault, so it can be the
 * FSM owner or any GameObject variable.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Game;

namespace HutongGames.PlayMaker.Actions
{
    [Tooltip("Перемещает рабочег к цели")]
    [UIHint(UIHint.Variable)]
    public class FSM_GoToTarget : FsmStateAction
    {
        Mover mover;
        Brain brain;

        [RequiredField]
        [Tooltip("The GameObject to activate/deactivate.")]
        public FsmOwnerDefault target;

        public FsmGameObject npc = new FsmGameObject();

        public override void Awake()
        {
            base.Awake();
  
        }

        public override void Reset()
        {
            target = null;
            npc.Value = null;

            base.Reset();
        }
        
        public override void OnEnter()
        {
            // Without an NPC there is nothing to move, so the state finishes straight away.
            if (npc != null && npc.Value != null)
            {
				
                mover = npc.Value.GetComponent<Mover>();
                mover.MoveTo(GetOwnerTarget());
            }
            else
            {
                Finish();
            }

        }

        GameObject GetOwnerTarget()
        {
            if (target.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return Fsm.GetOwnerDefaultTarget(target);
            }
            return target.GameObject.Value;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // This check runs every frame, and arrival is detected only when IsHaveTarget turns
            // false.
            if (!mover.IsHaveTarget())
            {
                

                Finish();
            }
        }
    }
}
