// Stand-in for PlayMaker's Fsm (the plugin is not available here).
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        internal readonly PlayMakerFSM owner;

        internal Fsm(PlayMakerFSM owner)
        {
            this.owner = owner;
        }

        public void Event(string eventName)
        {
            owner.SendEvent(eventName);
        }

        public void BroadcastEvent(string eventName)
        {
            foreach (var fsm in Object.FindObjectsOfType<PlayMakerFSM>())
            {
                fsm.SendEvent(eventName);
            }
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            return ownerDefault == null || ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? owner.gameObject : ownerDefault.GameObject.Value;
        }
    }
}
