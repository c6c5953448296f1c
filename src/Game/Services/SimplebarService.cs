/*
 * Command messages asking for a simple bar on an IHintable target to be shown, hidden or given a
 * progress value.
 */
using UnityEngine;
using uFrame.Kernel;
using Game.Classes;

namespace Game.Services
{
	public class ShowSimplebarCmd{
		public IHintable target;
	}

	public class HideSimplebarCmd{
		public IHintable target;
	}

	public class ProgressSimplebarCmd{
		public IHintable target;
		public float progress;
	}
}
