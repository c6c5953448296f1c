/*
 * Caches the sibling Entity in Awake and calls OnUpdate each frame only while that entity reports
 * it needs updating.
 */
using UnityEngine;

using uFrame.Kernel;

namespace Game {
public class BaseComponent : uFrameComponent
{
	protected Entity entity;

	public BaseComponent() {
	}

	public virtual void Awake()
	{
		entity = GetComponent<Entity>(); 
	}

	public virtual void Update()
	{
		if (entity.IsNeedUpdate())
		{
			OnUpdate();
		}
	}

	public virtual void OnUpdate()
	{
	}
}
}
