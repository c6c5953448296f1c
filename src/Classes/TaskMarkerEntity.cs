/*
 * A pooled marker that replays its "start" animation with no fade on each fetch and drops its
 * target on release.
 */
using UnityEngine;

namespace Game.Classes
{
	public class TaskMarkerEntity : Entity
	{
		public ITaskTarget target;
		public override void OnPoolFetch()
		{
			base.OnPoolFetch();
			GetComponent<Animator>().CrossFadeInFixedTime("start", 0f);
		}

		public override void OnPoolRelease()
		{
			base.OnPoolRelease();
			target = null;
		}
	}
}
