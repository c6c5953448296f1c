/*
 * Switches a slot between its "enabled" and "disabled" child looks and shows or hides the whole
 * slot. Awake caches both children, and ToggleEnabled looks them up again if the cache is empty,
 * so it also works before Awake.
 */
namespace Game.Components
{
    using UnityEngine;
    
    public class UIClipSlot : MonoBehaviour
    {
        private GameObject enabled;
        private GameObject disabled;
        

        public void Awake()
        {
            this.enabled = transform.FindChild("enabled").gameObject;
            this.disabled = transform.FindChild("disabled").gameObject;
        }

        public void ToggleVisible(bool flag)
        {
            this.gameObject.SetActive(flag);
        }

        public void ToggleEnabled(bool flag)
        {
            if (enabled == null || disabled == null)
            {
                this.enabled = transform.FindChild("enabled").gameObject;
                this.disabled = transform.FindChild("disabled").gameObject;            
            }

            // The two children always end up in opposite states.
            if (enabled != null && disabled != null)
            {
                this.enabled.SetActive(flag);
                this.disabled.SetActive(!flag);
            }            
        }
    }
}
