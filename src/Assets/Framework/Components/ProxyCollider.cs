/*
 * Holds a reference to another GameObject in parent and has no behavior of its own.
 */
using UnityEngine;

namespace Game.Components
{
    public class ProxyCollider : MonoBehaviour
    {
        public GameObject parent;
    }
}
