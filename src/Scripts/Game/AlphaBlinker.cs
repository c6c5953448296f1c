/*
 * Pulses a sprite's alpha between MinAlpha and MaxAlpha with an iTween ping-pong that ignores time
 * scale. With randomStartAlpha, it first tweens from a random alpha, at least MinAlpha, up to
 * MaxAlpha and then starts the cycle through oncomplete.
 */
using System;
using System.Linq;

using UnityEngine;

public class AlphaBlinker : MonoBehaviour
{
	public bool randomStartAlpha;
	
	public float MinAlpha = 0.2f;
	public float MaxAlpha = 1f;
	public float CycleTime = 4f;

	private Color startColor;
	private SpriteRenderer sprite;
	private static System.Random rand = new System.Random();

	void Start()
	{
		sprite = GetComponent<SpriteRenderer>();

		if (sprite != null)
		{
			startColor = sprite.color;
		}

		if (randomStartAlpha)
		{
			float startAlpha = (float)rand.NextDouble() * MaxAlpha;
			startAlpha = Mathf.Max(startAlpha, MinAlpha);
			UpdateStartColor(startAlpha);
			// Scales the first leg so it rises at the cycle's rate: with Min 0.2, Max 1, a cycle
			// of 4 and a start of 0.6, it takes 0.4 / 0.8 * 4 = 2 seconds.
			float itweenTime = ((MaxAlpha - startAlpha) / (MaxAlpha - MinAlpha)) * CycleTime;
			iTween.ValueTo(gameObject, iTween.Hash("from", startAlpha, "to", MaxAlpha, "onupdate", "OnAlphaUpdate", "time", itweenTime, "ignoretimescale", true, "oncomplete", "StartAlphaCycle"));
		}
		else
		{
			StartAlphaCycle();
		}
	}

	void UpdateStartColor(float alpha)
	{
		startColor.a = alpha;
		if (sprite != null)
		{
			sprite.color = startColor;
		}
	}

	void OnAlphaUpdate(float alpha)
	{
		UpdateStartColor(alpha);
	}

	void StartAlphaCycle()
	{
		iTween.ValueTo(gameObject, iTween.Hash("from", MaxAlpha, "to", MinAlpha, "onupdate", "OnAlphaUpdate", "time", CycleTime, "loopType", "pingPong", "ignoretimescale", true));
	}
}
