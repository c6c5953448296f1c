/*
 * A resource hint slot caches its first child Image and Text in Awake, then lets UIHintResources
 * set the icon by sprite-database path, the text and the text colour. The setters need Awake to
 * have run first.
 */
namespace Game.Components
{
    using Game.Utils;
    using UnityEngine;
    using UnityEngine.UI;

    public class UIHintResourceSlot : MonoBehaviour
    {
        private UnityEngine.UI.Image icon;
        private UnityEngine.UI.Text text;

        public void Awake()
        {
            this.icon = base.GetComponentInChildren<UnityEngine.UI.Image>();
            this.text = base.GetComponentInChildren<UnityEngine.UI.Text>();
        }

        public void SetIcon(string path)
        {
            this.icon.sprite = SpriteDatabase.GetSprite(path);
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }

        public void SetTextColor(Color color)
        {
            this.text.color = color;
        }
    }
}
