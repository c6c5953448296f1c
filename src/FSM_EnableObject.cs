/*
 * PlayMaker action that switches the target's ResourceMapEntity on through ToggleEnabled and
 * clears eventOnDisabled, mirroring the disabling action.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Game;
using Game.Classes;
using Game.Services;
namespace HutongGames.PlayMaker.Actions
{
    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_EnableObject : FsmStateAction
    {
        public FsmGameObject gameObject = new FsmGameObject();
        public override void OnEnter()
        {
            // A null variable, an empty GameObject or a missing component all leave entity null,
            // so the state just finishes.
            ResourceMapEntity entity = gameObject != null && gameObject.Value != null ? gameObject.Value.GetComponent<ResourceMapEntity>() : null;



            if (entity != null)
            {
                entity.ToggleEnabled(true);
                entity.eventOnDisabled = false;
            }


            Finish();
        }
    }
}
