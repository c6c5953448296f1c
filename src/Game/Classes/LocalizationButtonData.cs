/*
 * Sprite set for one language; LocalizateButton picks the entry whose Language matches the system
 * language.
 */
using UnityEngine;

namespace Game.Classes {
    [System.Serializable]
    public class LocalizationButtonData : MonoBehaviour
    {
        public SystemLanguage Language;
        public Sprite HighlightedSprite;
        public Sprite PressedSprite;
        public Sprite DisabledSprite;
        public Sprite DefaultSprite;
    }
}
