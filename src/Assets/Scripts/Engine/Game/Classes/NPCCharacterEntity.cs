/*
 * Turns an enemy-derived entity into an NPC that you talk to. On wake it adds a CharacterEntity,
 * stays active and on its path when finished, and drops the Highlighter. On finishing its task it
 * can disable itself, then publishes a HideNPCMarker targeting itself.
 */
using System;
using Game.Components;
using Game.Services;
using UnityEngine;

namespace Game.Classes
{
    public class NPCCharacterEntity : BaseEnemy
    {
        public bool disableOnInteract = true;

        public override void Awake()
        {
            base.Awake();
            gameObject.AddComponent<CharacterEntity>();
            punchScaleOnClick = false;
            deactivateOnFinished = false;
            removeFromPathOnFinished = false;
            // Unity's Destroy takes effect at the end of the frame, so the Highlighter component
            // still exists for the rest of this Awake.
            UnityEngine.Object.Destroy(GetComponent<Highlighter>());
        }


        public override void OnTaskFinished()
        {
            base.OnTaskFinished();
            if (disableOnInteract)
                isEnabled = false;

            HideNPCMarker marker = new HideNPCMarker();
            marker.target = this;
            Publish(marker);
        }
    }
}
