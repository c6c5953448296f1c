/*
 * A window whose isLocked flag flips on each Toggle call.
 */
using UnityEngine;

namespace Game.Components
{
    public class LockedPanel : BaseWindow
    {
        public bool isLocked;

        public void Toggle()
        {
            this.isLocked = !this.isLocked;
        }
    }
}
