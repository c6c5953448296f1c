/*
 * Base character that creates its Mover component and Brain in Awake and ticks the brain every
 * OnUpdate. It also handles a timed sticky slowdown that scales movement and animator speed, but
 * not interaction speed.
 */
namespace Game {
	public class CharacterEntity : MapEntity {
		public Mover mover;
		public Brain brain;

		protected bool stickyEffectActive = false;
		protected float stickyEffectTime = 0f;
		/// <summary>
		/// Base speed multiplier; nothing shown changes it from 1.
		/// </summary>
		private float speed = 1f;
		/// <summary>
		/// Sticky slowdown factor; it returns to 1 when the effect expires.
		/// </summary>
		protected float speedCoef = 1f;

		public CharacterEntity() {

		}

		/// <summary>
		/// Runs only the base class Awake, with no Mover or Brain created.
		/// </summary>
		public void BaseAwake() {
			base.Awake();
		}

		public override void Awake() {
			base.Awake();

			mover = gameObject.AddComponent<Mover>();
			brain = new Brain(this);
		}

		public override void KernelLoaded() {
			base.KernelLoaded();
		}

		public override void OnUpdate() {
			base.OnUpdate();
			// The brain is ticked before the sticky timer, so tasks this frame still see the
			// slowed speed.
			brain.Update();

			if (stickyEffectActive) {
				stickyEffectTime -= UnityEngine.Time.deltaTime;
				if (stickyEffectTime <= 0f) {
					speedCoef = 1f;
					stickyEffectActive = false;
				}
			}
		}

		public virtual float GetCurrentSpeed() {
			return speed * speedCoef;
		}

		public virtual float GetAnimatorSpeed() {
			return speed * speedCoef;
		}

		public virtual float GetInteractionSpeed() {
			return speed;
		}

		/// <summary>
		/// A new sticky replaces any current one instead of stacking. For example, SlowCoef 0.5 and
		/// Time 2 halve the current speed for 2 seconds.
		/// </summary>
		public void ApplySticky(StickyObstacle sticky) {
			stickyEffectActive = true;
			speedCoef = sticky.SlowCoef;
			stickyEffectTime = sticky.Time;
		}

		public virtual void TaskStarted(Task task) {

		}

		public virtual void TaskFinished(Task task) {

		}
	}
}
