/*
 * PlayMaker action that sets a ResourceRepairable object to a new level, refreshes its
 * configuration, then finishes the state.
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
    public class FSM_ChangeObjectLevel : FsmStateAction
    {
        public FsmGameObject gameObject = new FsmGameObject();
        public int newLevel = 1;
        public override void OnEnter()
        {
            var resRep = gameObject.Value.GetComponent<ResourceRepairable>();

            // The configuration is refreshed only after the new state has been sent.
            resRep.SendMessageSetState(newLevel);
            resRep.UpdateConfig();
            Finish();
        }
    }
}
