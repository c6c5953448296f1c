/*
 * Shows pooled resource counters over map entities. Setup registers the template with the pool. A
 * CreateNewResourceCounter command fetches a copy, places it at the target's position and hands it
 * to the target, and a HideResourceCounter command returns the given counter to the pool.
 */
using Game.Classes;
using UnityEngine;
using UniRx;

namespace Game.Services
{
    public class ResourceCounterService : uFrame.Kernel.SystemServiceMonoBehavior
    {
        [uFrame.IOC.Inject] public PoolService poolService;
        public ResourceCounterEntity template;

        public override void Setup()
        {
            base.Setup();

            poolService.Register(template);
            this.OnEvent<CreateNewResourceCounter>().Subscribe(OnShowNewCounter);
            this.OnEvent<HideResourceCounter>().Subscribe(HideCounter);
        }

        public void OnShowNewCounter(CreateNewResourceCounter cmd)
        {
            // Only the first entry of the target's produce list decides this.
            if (cmd.target.produce[0].Count == 0)
            {
                // skip zero resources
                return;
            }

            var e = template != null && poolService != null ? poolService.Fetch(template.name) as ResourceCounterEntity : null;
            if (e != null && cmd != null)
            {
                var pos = cmd.target.transform.position;
                // Setting z to 0 puts the counter on the z=0 plane whatever the target's depth.
                pos.z = 0;
                e.GetComponent<RectTransform>().position = pos;
                e.transform.localScale = Vector3.one;
                cmd.target.SetCounter(e);
            }
        }

        public void HideCounter(HideResourceCounter cmd)
        {
            poolService.Release(cmd.target);
        }
    }

    public class CreateNewResourceCounter
    {
        public ResourceMapEntity target;
    }

    public class HideResourceCounter
    {
        public ResourceCounterEntity target;
    }
}
