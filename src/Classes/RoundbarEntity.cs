/*
 * A UI progress ring whose child Image "fill" shows the clamped progress. It is placed once, at
 * the target's progress bar position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
    public class RoundbarEntity : Entity
    {
        private Image fill;
        public ITaskTarget target;
        public override void Awake()
        {
            base.Awake();
            fill = transform.FindChild("fill").GetComponent<Image>();
        }

        public void UpdateProgress(float progress)
        {
            // For example, a progress of 1.3 fills as 1.
            fill.fillAmount = Mathf.Clamp01(progress);
        }

        public void SetTarget(ITaskTarget target)
        {
            this.target = target;
            var r = GetComponent<RectTransform>();
            r.localScale = Vector3.one;
            // Position is set only here, so the ring does not follow a moving target.
            transform.GetComponent<RectTransform>().position = target.GetProgressBarPosition();
        }
    }
}
