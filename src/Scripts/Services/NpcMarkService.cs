/*
 * Places a pooled marker at an NPC's progress bar when a CreateNewNPCMarker message arrives, and
 * returns it to the pool on HideNPCMarker. The template is registered with PoolService during
 * Setup. Markers are stored by NPC guid, while a set of NPCs holds each one to a single marker.
 */
using System.Collections.Generic;
using Game.Classes;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace Game.Services
{
    public class CreateNewNPCMarker
    {
        public NPCCharacterEntity target;
    }


    public class HideNPCMarker
    {
        public NPCCharacterEntity target;
    }

    public class NpcMarkService : SystemServiceMonoBehavior
    {
        [Inject] public PoolService poolService;

        public NpcMarkEntity template;

        Dictionary<string, NpcMarkEntity> marks = new Dictionary<string, NpcMarkEntity>();
        HashSet<NPCCharacterEntity> currentNPC = new HashSet<NPCCharacterEntity>();

        public override void Setup()
        {
            base.Setup();
            poolService.Register(template);


            this.OnEvent<CreateNewNPCMarker>().Subscribe(OnShowNewMarker);

            this.OnEvent<HideNPCMarker>().Subscribe(OnHideMarker);

        }


        void OnShowNewMarker(CreateNewNPCMarker cmd)
        {
            // An NPC that already has a marker is ignored, so repeated messages do not fetch extra
            // markers.
            if (currentNPC.Contains(cmd.target))
            {
                return;
            }
            currentNPC.Add(cmd.target);
            // Fetching by the template's name relies on the pool entry registered in Setup.
            var entity = poolService.Fetch(template.name) as NpcMarkEntity;

            var position = cmd.target.GetProgressBarPosition();
            // Depth is fixed at -1 whatever the progress bar's own z is, and scale is reset on
            // every fetch.
            position.z = -1;
            entity.GetComponent<RectTransform>().position = position;
            entity.transform.localScale = Vector3.one;

            marks[cmd.target.guid] = entity;
        }

        void OnHideMarker(HideNPCMarker cmd)
        {
            NpcMarkEntity mark;
            // Both collections are cleared only when a live mark is found for the guid.
            if (marks.TryGetValue(cmd.target.guid, out mark) && mark != null)
            {
                poolService.Release(mark);
                marks.Remove(cmd.target.guid);
                currentNPC.Remove(cmd.target);
            }
        }

    }
}
