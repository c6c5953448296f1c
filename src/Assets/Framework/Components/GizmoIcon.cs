/*
 * Draws the editor gizmo icon named by gizmoIcon at this object's position; a null or empty name
 * draws nothing.
 */
using UnityEngine;
using Game;
using Game.Classes;

namespace Game.Components
{
    public class GizmoIcon : MonoBehaviour
    {
        public string gizmoIcon;
        public void OnDrawGizmos()
        {
            if (!string.IsNullOrEmpty(gizmoIcon))
            {
                Gizmos.DrawIcon(transform.position, gizmoIcon);
            }
        }
    }
}
