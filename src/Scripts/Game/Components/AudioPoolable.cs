/*
 * Pool entry wrapping the object's AudioSource; its pool name is the GameObject name, and release
 * stops playback.
 */
using UnityEngine;

using Game.Classes.Pool;

namespace Game.Components {
public class AudioPoolable : MonoBehaviour, IPoolable
{
	private AudioSource source;

	public void Awake()
	{
		source = GetComponent<AudioSource>();
	}

	public AudioSource GetSource()
	{
		return source;
	}

	public string GetPoolName()
	{
		return name;
	}

	public void OnPoolFetch()
	{
	}

	public void OnPoolRelease()
	{
		source.Stop();
	}
}
}
