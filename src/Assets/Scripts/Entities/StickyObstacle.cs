/*
 * Component that holds only settings: an on/off flag, a slow factor of 0.5 and a time of 1 by
 * default.
 */
using UnityEngine;

namespace Game
{
    public class StickyObstacle : MonoBehaviour
    {
        public bool Enabled = true;
        public float SlowCoef = 0.5f;
        public float Time = 1f;
    }
}
