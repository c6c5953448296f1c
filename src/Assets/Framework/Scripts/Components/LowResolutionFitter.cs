/*
 * Picks the CanvasScaler mode by screen size. Below 1024 wide or 768 high, it scales against a
 * 1024×768 reference while matching height; otherwise it keeps a constant pixel size. Without a
 * CanvasScaler the component disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Components
{
    public class LowResolutionFitter : MonoBehaviour
    {
        private CanvasScaler canvasScaler;
        private int cachedWidth;
        private int cachedHeight;

        public void Awake()
        {
            canvasScaler = GetComponent<CanvasScaler>();
            if (canvasScaler == null)
            {
                enabled = false;
            }
        }

        public void Update()
        {
            // The cached sizes start at 0, so the first Update always applies a mode, and later
            // frames apply it only when the size changes.
            if(cachedWidth != Screen.width || cachedHeight != Screen.height)
            {
                cachedWidth = Screen.width;
                cachedHeight = Screen.height;
                UpdateScaleMode();
            }
        }

        public void UpdateScaleMode()
        {
            if (cachedWidth < 1024 || cachedHeight < 768)
            {
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                canvasScaler.referenceResolution = new Vector2(1024, 768);
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                canvasScaler.matchWidthOrHeight = 1;
            }
            else
            {
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            }
        }
    }
}
