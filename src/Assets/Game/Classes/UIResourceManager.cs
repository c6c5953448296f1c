/*
 * Drives the resource bar. Each child becomes a UIResourceSlot, and resource events are routed to
 * the slot whose index equals the resource type's integer value. Limit events flash that slot red.
 * The FX event plays every slot's particles for three seconds.
 */
using System.Collections;
using UniRx;
using UnityEngine;

namespace Game
{
    public class UIResourceManagerShowFXEvent
    {
        
    }

    public class UIResourceManager : UIEntity
    {
        UIResourceSlot[] uiSlots;

        public override void Awake()
        {
            uiSlots = new UIResourceSlot[transform.childCount];
            for (int i = 0; i < uiSlots.Length; i++)
            {
                // AddComponent runs the slot's Awake at once, so each child needs Image, Text and
                // fx-stars-bonus children. The child order must match the order of the type
                // values.
                uiSlots[i] = transform.GetChild(i).gameObject.AddComponent<UIResourceSlot>();
            }

			this.OnEvent<EventResourcesChanged>().Subscribe(OnResourceChanged);
			this.OnEvent<EventMaxResourcesReached>().Subscribe(OnResourcesMaxReached);
			this.OnEvent<UIResourceManagerShowFXEvent>().Subscribe(x => ShowFx());
		}

        public void OnResourcesMaxReached(EventMaxResourcesReached e)
        {
            if (e.type == Resource.eType.SPECIAL)
            {
                return;
            }
            // The cast to int is the slot index. SPECIAL has no slot and is skipped.
            uiSlots[(int)e.type].PunchColor(Color.red);
        }

        public void OnResourceChanged(EventResourcesChanged e)
        {
            if (e.Type == Resource.eType.SPECIAL)
            {
                return;
            }            
            // A change event without a type has no slot to update.
            if (!e.Type.HasValue)
            {
                return;
            }
            uiSlots[(int)e.Type.Value].SetText(e.Count.ToString());
        }

        public void ShowFx()
        {
            StartCoroutine(FXPlaying());
        }

        IEnumerator FXPlaying()
        {            
            for (int i = 0; i < uiSlots.Length; i++)
            {
                uiSlots[i].StartEmission();
            }
            yield return new WaitForSeconds(3);
            for (int i = 0; i < uiSlots.Length; i++)
            {
                uiSlots[i].StopEmission();    
            }

        }
    }
}
