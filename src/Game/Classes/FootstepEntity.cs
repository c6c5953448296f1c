/*
 * Map footprint sprite that stays invisible for a delay, fades in, holds, then fades out, all
 * driven by one coroutine started from Animate.
 */
using Game.Utils;
using System.Collections;
using UnityEngine;

namespace Game.Classes
{
    public class FootstepEntity : MapEntity
    {
        private SpriteRenderer renderer;

        public override void Awake()
        {
            base.Awake();
            renderer = GetComponent<SpriteRenderer>();
        }

        public void Animate(float delay)
        {
            StartCoroutine(_Animate(delay));
        }

        public IEnumerator _Animate(float delay)
        {
            // Made transparent first, so nothing shows during the delay.
            renderer.color = new Color(1, 1, 1, 0);

            // The delay is counted down in frame time; a delay of zero or less skips the wait.
            while(delay > 0)
            {
                delay -= Time.deltaTime;
                yield return null;
            }

            var alpha = 0f;
            while(alpha < 1)
            {
                // At a rate of 8 per second, full opacity takes about 0.125 seconds; the clamp
                // makes alpha end at exactly 1.
                alpha += Time.deltaTime * 8f;
                if (alpha > 1)
                    alpha = 1;
                renderer.color = new Color(1, 1, 1, alpha);
                yield return null;
            }

            yield return new WaitForSeconds(0.6f);

            alpha = 1;
            while (alpha > 0)
            {
                // At a rate of 4 per second, the fade-out takes about 0.25 seconds and ends at
                // alpha 0, with the object still active.
                alpha -= Time.deltaTime * 4f;
                if (alpha < 0)
                    alpha = 0;
                renderer.color = new Color(1, 1, 1, alpha);
                yield return null;
            }
        } 
    }
}
