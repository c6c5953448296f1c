/*
 * Shows a hint sprite for an IOutlineHintable target. SetTarget stores the target and picks one of
 * the six assigned sprites from the target's hint size and whether its outline is available.
 * UpdateSprite is public, so callers can refresh the sprite when that availability changes.
 */
using Game.Services;
using UnityEngine;

namespace Game.Classes
{
    public class OutlineHintEntity : Entity
    {
        public IOutlineHintable target;

        public Sprite smallNormal;
        public Sprite smallUnavailable;
        public Sprite mediumNormal;
        public Sprite mediumUnavailable;
        public Sprite bigNormal;
        public Sprite bigUnavailable;
        public SpriteRenderer spriteRenderer;

        public override void Awake()
        {
            base.Awake();
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        public void SetTarget(IOutlineHintable target)
        {
            this.target = target;
            UpdateSprite();
        }

        /// <summary>
        /// Needs a target set and the spriteRenderer found in Awake. A hint type other than SMALL,
        /// MEDIUM or BIG leaves the current sprite unchanged. Example: MEDIUM with the outline
        /// unavailable shows mediumUnavailable.
        /// </summary>
        public void UpdateSprite()
        {
            switch (target.GetHintType())
            {
                case eHintType.SMALL:
                    spriteRenderer.sprite = target.IsOutlineAvailable() ? smallNormal : smallUnavailable;
                    break;
                case eHintType.MEDIUM:
                    spriteRenderer.sprite = target.IsOutlineAvailable() ? mediumNormal : mediumUnavailable;
                    break;
                case eHintType.BIG:
                    spriteRenderer.sprite = target.IsOutlineAvailable() ? bigNormal : bigUnavailable;
                    break;
            }
        }
    }
}
