/*
 * Drives a _Flash shader value on every child sprite renderer not named hint, easing the shown
 * value toward a target. Pointer enter sets the target to 0.2 and exit sets it to 0, while
 * PunchHighlight jumps the shown value to 0.2 so that Update eases it back. An extra offset is
 * added before the value is clamped to 0..1.
 */
using Game.Classes;
using UnityEngine;
using System.Linq;

namespace Game.Components
{
    public class Highlighter : BaseComponent
    {
        private SpriteRenderer[] renderers;
        /// <summary>
        /// Target value that realValue eases toward in Update.
        /// </summary>
        private float currentValue;
        /// <summary>
        /// Shown value before the additional offset is added.
        /// </summary>
        private float realValue;
        private float additionalValue;
        private ResourceMapEntity resourceMapEntity;
        private bool isEnabled = true;

        // Use this for initialization
        public void Awake()
        {
            this.renderers =
                this.GetComponentsInChildren<SpriteRenderer>().Where(x => x.name != "hint").ToArray();
            resourceMapEntity = GetComponent<ResourceMapEntity>();
        }

        public void SetHighlight(float val)
        {
            for (int i = 0; i < this.renderers.Length; i++)
            {
                this.renderers[i].material.SetFloat("_Flash", Mathf.Clamp01(val + additionalValue));
            }
            realValue = val;
        }

        public void DisableHighlighting()
        {
            // Only zeroes the target and blocks input; Update still eases the shown value down to
            // zero.
            currentValue = 0;
            isEnabled = false;
        }

        public void SetHighlightAdditionalValue(float val)
        {
            additionalValue = val;
            SetHighlight(realValue);
        }


        public void OnInputEnter()
        {
            if(isEnabled)
            {
                // Highlights when there is no resource entity, when it is enabled, or when it is
                // disabled but set to react anyway.
                if (resourceMapEntity == null || resourceMapEntity.isEnabled || (!resourceMapEntity.isEnabled && resourceMapEntity.eventOnDisabled))
                {
                    currentValue = 0.2f;
                }
            }
        }

        public void OnInputExit()
        {
            if (isEnabled)
            {
                currentValue = 0f;
            }
        }

        public void PunchHighlight()
        {
            if (isEnabled)
            {
                SetHighlight(0.2f);
            }
        }



        public void Update()
        {
            if (currentValue != realValue)
            {
                // Closes about 2×deltaTime of the gap per frame; from 0 toward 0.2 at 60 fps the
                // first step is about 0.0067.
                realValue = Mathf.Lerp(realValue, currentValue, Time.deltaTime * 2f);
                SetHighlight(realValue);
            }
        }

    }
}
