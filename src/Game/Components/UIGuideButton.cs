/*
 * A Button that keeps a selected state for guide entries by swapping sprites: Select shows the
 * pressed sprite and also uses it as the hover sprite, while DeSelect shows the disabled sprite
 * and restores the hover sprite saved in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.Components
{
    public class UIGuideButton : Button
    {
        public string TextInfo;
        public Sprite ImageInfo;
        public string LevelName;
        private bool selected = false;

        private Sprite defaultHighlightedSprite = null;

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        public void Awake()
        {
            // Saved before any Select call replaces the highlighted sprite, so DeSelect can
            // restore it.
            defaultHighlightedSprite = spriteState.highlightedSprite;
        }

        public override void Select()
        {
            image.sprite = spriteState.pressedSprite;
            selected = true;
            UpdateHighlightedSprite(spriteState.pressedSprite);
        }

        public void DeSelect()
        {
            image.sprite = spriteState.disabledSprite;
            selected = false;
            UpdateHighlightedSprite(defaultHighlightedSprite);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            // Reapplied on every hover, so a selected button keeps its pressed look while hovered.
            UpdateHighlightedSprite(selected == false ? defaultHighlightedSprite : spriteState.pressedSprite);
        }

        /// <summary>
        /// SpriteState is a struct, so it is rebuilt whole; the pressed and disabled sprites are
        /// copied from the current state and only the highlighted one changes.
        /// </summary>
        private void UpdateHighlightedSprite(Sprite highlightedSprite)
        {
            spriteState = new SpriteState()
            {
                highlightedSprite = highlightedSprite,
                pressedSprite = spriteState.pressedSprite,
                disabledSprite = spriteState.disabledSprite
            };
        }
    }
}
