/*
 * A step entity whose progress decays over time. After each finished step that leaves a next
 * state, a countdown of "restoretime" starts and a bar shows it. If the countdown runs out while
 * no unfinished task targets this object, the level drops to 0, the config reloads and the bar
 * hides. Reaching the final level hides the bar instead.
 */
using Game.Services;
using UnityEngine;

namespace Game.Classes
{
	public class TimerEntity : ResourceStepEntity
	{
	    public float timeout = -1;
	    public float maxTimeout = -1;
		public override void Awake()
		{
			base.Awake();
			// Turns deactivateOnFinished off again after ResourceStepEntity turned it on.
			deactivateOnFinished = false;
		}

        public override void OnTaskFinished()
	    {
	        base.OnTaskFinished();

	        if (IsHaveNextState())
	        {
	            GetComponent<Animator>().SetTrigger("throw");
	            timeout = config.GetFloat("restoretime", 0);
	            maxTimeout = config.GetFloat("restoretime", 0);
	            Publish(new ShowSimplebarCmd() {target = this});
	            // The bar starts full, since timeout equals maxTimeout.
	            Publish(new ProgressSimplebarCmd() {target = this, progress = timeout/maxTimeout});
	        }
	        else
	        {
                GetComponent<Animator>().SetTrigger("throw");
                Publish(new HideSimplebarCmd() { target = this });
            }
	    }

	    protected override bool IsHaveNextState()
		{
			// Restores the rule from ResourceRepairable: the last child is the final level.
			return level < stateTransforms.Length - 1;
		}

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Counts down only above level 0, below the final level, and while no unfinished task
            // targets this object.
            if (IsHaveNextState() && !IsHaveTaskForTarget() && this.level > 0)
            {
                timeout -= Time.deltaTime;
                if (timeout < 0)
                {
                    level = 0;
                    SetState(level);
                    ResetConfig();
                    LoadConfig();
                    timeout = config.GetFloat("restoretime", 0);
                    maxTimeout = config.GetFloat("restoretime", 0);
                    Publish(new HideSimplebarCmd() { target = this });
                }
                else
                {
                    // For example, maxTimeout 20 and timeout 5 give progress 0.25.
                    Publish(new ProgressSimplebarCmd() { target = this, progress = timeout/maxTimeout });
                }
            }
        }

        public bool IsHaveTaskForTarget()
        {


            var cmd = new RequestTaskCmd() {taskTarget = this};

            Publish(cmd);
            // The published command is filled in by whoever handles it; a null result means there
            // is no task.
            return cmd.result != null && cmd.result.status != Task.eTaskStatus.FINISHED;
        }

    }
}
