using UnityEngine;

namespace Game.Classes.AnimalActions {
    public class RavenAnimationHandler : MonoBehaviour
    {
        public GameObject parrent;

        public void SendAnimEvent(string name){
            if(parrent){
                parrent.SendMessage("SendAnimationEvent",name, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
