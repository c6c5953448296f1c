/*
 * Starts the character's mover toward a target object and slot, and finishes on the first update
 * after the mover no longer has a target.
 */
using UnityEngine;

namespace Game.Classes.CharacterActions
{
    public class CharacterTaskMoveTo : BrainTask
    {
        private GameObject target;
        /// <summary>
        /// Slot index passed to the mover; 0 by default.
        /// </summary>
        private int slotIdx;

        public CharacterTaskMoveTo(GameObject target, int slotIdx = 0)
        {
            this.target = target;
            this.slotIdx = slotIdx;
        }

        public override void Start()
        {
            base.Start();
            character.mover.MoveTo(target, slotIdx);
        }

        public override bool Update()
        {
            return !character.mover.IsHaveTarget();
        }
    }
}
