/*
 * Feeds the screen aspect ratio, clamped to min..max, into an AspectRatioFitter whenever the
 * screen size changes, and disables itself without a fitter. Example: 2560×1080 gives 2.37, which
 * is clamped to 1.777, and 800×800 gives 1.0, which is raised to 1.25.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Components
{
    public class UIAspectRatioRange : MonoBehaviour
    {
        private AspectRatioFitter fitter;

        public float min = 1.25f;
        public float max = 1.777f;
        private int cachedWidth = 0;
        private int cachedHeight = 0;

        public void Awake()
        {
            fitter = GetComponent<AspectRatioFitter>();
            if (fitter == null)
            {
                enabled = false;
            }
        }

        public void Update()
        {
            if (cachedWidth != Screen.width || cachedHeight != Screen.height)
            {
                cachedWidth = Screen.width;
                cachedHeight = Screen.height;
                fitter.aspectRatio = Mathf.Clamp((float) cachedWidth/(float)cachedHeight, min, max);
            }
        }
    }
}
