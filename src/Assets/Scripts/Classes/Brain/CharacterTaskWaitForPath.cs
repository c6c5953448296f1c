/*
 * Polls once per second for a path from the character to slot 0 of a target, and finishes once the
 * result is valid and not blocked.
 */
using UnityEngine;

namespace Game.Classes.CharacterActions
{
    public class CharacterTaskWaitForPath : BrainTask
    {
        private float timeout;
        private GameObject pathTarget;
        private float checkTimeout = 1f;

        public CharacterTaskWaitForPath(GameObject pathTarget)
        {
            // Starts at a full interval, so the first check happens about one second after the
            // task begins.
            timeout = checkTimeout;
            this.pathTarget = pathTarget;
        }

        public override bool Update()
        {
            timeout -= Time.deltaTime;

            if (timeout < 0)
            {
                // The timer is reset before the request, so a failed check waits another full
                // second.
                timeout = checkTimeout;

                PathAdvancedRequestEvent e = new PathAdvancedRequestEvent();
                e.from = character.gameObject;
                e.to = pathTarget;
                e.slot = 0;

                character.Publish(e);
                // The result is read right after Publish in the same call, so it depends on the
                // handler filling it during Publish.
                if (e.result.IsValid() && !e.result.IsBlocked())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
