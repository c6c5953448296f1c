/*
 * Relays animation event names to the parent's SendAnimationEvent; it does nothing when no parent
 * is set.
 */
using UnityEngine;

namespace Game.Classes.AnimalActions {
    public class RavenAnimationHandler : MonoBehaviour
    {
        public GameObject parent;

        public void SendAnimEvent(string name){
            if(parent){
                parent.SendMessage("SendAnimationEvent",name, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
