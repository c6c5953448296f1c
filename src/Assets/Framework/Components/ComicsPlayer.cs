/*
 * Shows a slideshow of sprites with translated captions and loads nextScene through the preloader
 * after the last slide. Each slide stays up for its entry in delays. A click after half a second
 * skips to the next slide, and slides flagged in useScaleAnimation slowly grow. sprites, delays,
 * texts and useScaleAnimation are read by the same index, so each needs at least as many entries
 * as sprites.
 */
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Components
{
    public class ComicsPlayer : MonoBehaviour
    {
        public string nextScene;
        public Sprite[] sprites;
        public float[] delays;
        public string[] texts;
        public bool[] useScaleAnimation;
        public Image container;
        public Text text;

        public float timeout;
        public int currentIndex;
        private bool isPlaying = true;

        public void Awake()
        {
            TranslationsDataBase.InitTranslations();
            if(container != null && sprites != null && sprites.Length > 0)
            {
                container.sprite = sprites[0];
                text.text = TR._(texts[0]);
            }
            timeout = 0;
        }

        // Update is called once per frame
        public void Update()
        {
            if(!isPlaying)
            {
                return;
            }

            if(Input.GetMouseButtonDown(0) && timeout > 0.5f)
            {
                // Pushing the timer to 10 only skips the slide when that slide's delay is below
                // 10.
                timeout = 10;
            }
            if (timeout > delays[currentIndex])
            {
                Next();
            }

            if (useScaleAnimation[currentIndex])
            {
                // Lerp by deltaTime/5 creeps slowly toward 1.02 scale; Next resets the scale to
                // one for each new slide.
                container.transform.localScale = Vector3.Lerp(container.transform.localScale, Vector3.one*1.02f,
                    Time.deltaTime/5);
            }
            timeout += Time.deltaTime;
        }

        public void Next()
        {
            if (currentIndex < sprites.Length - 1)
            {
                currentIndex++;
                container.sprite = sprites[currentIndex];
                text.text = TR._(texts[currentIndex]);
                container.transform.localScale = Vector3.one;
                timeout = 0;
            }
            else
            {
                // Stops Update from ticking, so the scene load is requested only once.
                isPlaying = false;
                if (PreloaderService.instance != null)
                {
                    PreloaderService.instance.LoadScene(nextScene, true);
                }
            }
        }
    }
}
