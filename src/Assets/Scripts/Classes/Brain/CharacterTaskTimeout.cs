/*
 * Waits a number of seconds of frame time, counted from its first update. A timeout of zero or
 * less finishes on that first update.
 */
using UnityEngine;

namespace Game.Classes.CharacterActions
{
    public class CharacterTaskTimeout : BrainTask
    {
        private float timeout;

        public CharacterTaskTimeout(float timeout)
        {
            this.timeout = timeout;
        }

        public override bool Update()
        {
            timeout -= Time.deltaTime;

            return timeout <= 0;
        }
    }
}
