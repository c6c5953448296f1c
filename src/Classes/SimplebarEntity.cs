/*
 * A UI progress bar tied to an IHintable target. The fill is clamped, and the position is read
 * from the target both on SetTarget and whenever the fullscreen setting changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
    public class SimplebarEntity : Entity
    {
        private Image fill;
        public IHintable target;
        public override void Awake()
        {
            base.Awake();
            fill = transform.FindChild("fill").GetComponent<Image>();
            // Subscribes to a static event, which OnDestroy releases so a destroyed bar is not
            // called.
            OptionsManager.FullscreenChanged += UpdatePos;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OptionsManager.FullscreenChanged -= UpdatePos;
        }

        private void UpdatePos(bool fullscreen)
        {
            // With no target yet, the bar keeps its current position.
            if (target != null)
                transform.GetComponent<RectTransform>().position = target.GetProgressBarPosition();
        }

        public void UpdateProgress(float progress)
        {
            fill.fillAmount = Mathf.Clamp01(progress);
        }

        public void SetTarget(IHintable target)
        {
            this.target = target;
            var r = GetComponent<RectTransform>();
            r.localScale = Vector3.one;
            UpdatePos(OptionsManager.Fullscreen);
        }
    }
}
