/*
 * PlayMaker action that disables the FSM owner's ResourceMapEntity by setting isEnabled directly
 * rather than through ToggleEnabled, and sets eventOnDisabled to true.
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
    public class FSM_DisableObjectWithNotification : FsmStateAction
    {
        public override void OnEnter()
        {
            this.Owner.GetComponent<ResourceMapEntity>().isEnabled = false;
            this.Owner.GetComponent<ResourceMapEntity>().eventOnDisabled = true;

            Finish();
        }
    }
}
