/*
 * Holds inspector settings for a background sound and has no behaviour of its own.
 */
using UnityEngine;

namespace Game.Components {
	public class BackgroundAudio : MonoBehaviour
	{	
		public string audioName;
		public int interval;
		public int delayMin;
		public int delayMax;
		public bool loop;
		public float volume = 1.0f;
	}
}
