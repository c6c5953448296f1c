/*
 * Fills a tooltip with a sprite looked up by name and a translated text. Awake caches the Image
 * and Text from fixed child paths, so Setup must come after Awake.
 */
namespace Game.Components
{
    using UnityEngine;
    using UnityEngine.UI;

    using Game.Utils;

    public class UIDialogueTooltip : MonoBehaviour
    {
        private Image icon;
        private Text text;
        

        public void Awake()
        {
            icon = transform.FindChild("icon/Image").GetComponent<Image>();
            text = transform.FindChild("back/Text").GetComponent<Text>();
        }
        
        public void Setup(string icon, string text)
        {
            this.icon.sprite = SpriteDatabase.GetSprite(icon);
            this.text.text = TR._(text);
        }
    }
}
