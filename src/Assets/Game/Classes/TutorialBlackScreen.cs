/*
 * Fades this object's sprite from fully transparent toward TargetAlpha at 3 alpha per second of
 * unscaled time, so it still fades while the game is paused, and only after the kernel has loaded.
 */
using UnityEngine;

namespace Assets.Game.Classes 
{
	public class TutorialBlackScreen : MonoBehaviour 
	{
		const float show_speed_c = 3.0f;

		SpriteRenderer spriteRenderer;

		float targetAlpha;

		Color mColor;

		public float TargetAlpha
		{
			private get
			{
				return targetAlpha;
			}
			set
			{
				targetAlpha = value;
			}
		}

		public void Awake()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
			mColor = spriteRenderer.color;
			targetAlpha = 0f;
			mColor.a = targetAlpha;
			spriteRenderer.color = mColor;
		}

		public void Update()
		{
			if (uFrame.Kernel.uFrameKernel.IsKernelLoaded && mColor.a != TargetAlpha)
			{
				// Steps toward the target without overshooting. Going from 0 to 1 takes about a
				// third of a second.
				if (mColor.a > TargetAlpha)
                    mColor.a = Mathf.Max(mColor.a - Time.unscaledDeltaTime * show_speed_c, TargetAlpha);
                else
                    mColor.a = Mathf.Min(mColor.a + Time.unscaledDeltaTime * show_speed_c, TargetAlpha);
                mColor.a = Mathf.Clamp01(mColor.a);

                spriteRenderer.color = mColor;
            }
		}
	}
}
