// Stand-in for Unity's UI graphics (Graphic, Image, Text), the engine is not available here.
using System;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        // Target alpha of the last CrossFadeAlpha, applied at once (nothing is drawn here).
        public float crossFadeAlpha { get; private set; } = 1f;

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            crossFadeAlpha = alpha;
        }
    }

    public class Image : Graphic
    {
        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        float fill = 1f;

        public Sprite sprite;
        public FillMethod fillMethod = FillMethod.Radial360;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;

        // Estimate: lines (explicit, and wrapped at about half a font size per character) times the font size.
        public float preferredHeight
        {
            get
            {
                if (string.IsNullOrEmpty(text))
                {
                    return 0f;
                }
                var rt = rectTransform;
                float width = rt != null ? rt.rect.width : 0f;
                int perLine = width > 0f ? Math.Max(1, (int)(width / (fontSize * 0.5f))) : int.MaxValue;
                int lines = 0;
                foreach (var line in text.Split('\n'))
                {
                    lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
                }
                return lines * fontSize;
            }
        }
    }
}
