/*
 * Button that swaps its sprites for the system language on Awake. The first non-null Datas entry
 * whose Language matches TranslationsDataBase.GetSystemLang supplies the highlighted, disabled and
 * pressed sprites, plus the sprite of the button's Image.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Classes
{
    [Serializable]
    public class LocalizateButton : Button
    {
        public LocalizationButtonData[] Datas;
        // Use this for initialization
        protected override void Awake ()
        {
            base.Awake();
            var localizationButtonData = Datas.FirstOrDefault(d => d != null && d.Language == TranslationsDataBase.GetSystemLang());

            // Without a matching entry, each sprite keeps its current value.
            spriteState = new SpriteState
            {
                highlightedSprite = localizationButtonData == null ? spriteState.highlightedSprite : localizationButtonData.HighlightedSprite,
                disabledSprite = localizationButtonData == null ? spriteState.disabledSprite : localizationButtonData.DisabledSprite,
                pressedSprite = localizationButtonData == null ? spriteState.pressedSprite : localizationButtonData.PressedSprite
            };

            var image = GetComponent<Image>();
            // Buttons without an Image component get only the state sprites.
            if (image != null)
            {
                image.sprite = localizationButtonData == null ? image.sprite : localizationButtonData.DefaultSprite;
            }

        }
    }
}
