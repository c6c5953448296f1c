/*
 * Worker-type hero that records its spawn position, flattened to z 0, as StandPoint. It shows a
 * child battle effect while its current task targets an object with a BaseEnemy component, and
 * hides the effect again when that task finishes.
 */
using UnityEngine;
using Game.Classes.CharacterActions;
using Game.Classes;
using Game.Services;
using uFrame.Kernel;

namespace Game.Classes
{
	public class EpicHeroEntity : WorkerEntity
	{
		public Vector3 StandPoint;

        private GameObject FightingAnimation;

        private void InitData()
        {
            StandPoint = transform.position;
            StandPoint.z = 0.0f;
        }

        public override void Awake()
        {
            base.Awake();

            // The effect child is optional; when it is missing, every toggle below is skipped.
            var fightingChild = transform.FindChild("battle_emot_effect");
            FightingAnimation = fightingChild != null ? fightingChild.gameObject : null;
            if (FightingAnimation != null)
            {
                FightingAnimation.SetActive(false);
            }
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();

            InitData();

            int currentLevelIdx = uFrameKernel.Container.Resolve<LevelSettingsService>().currentLevel;
        }

        /// <summary>
        /// Empty override, so the base home lookup does not run for this hero.
        /// </summary>
        public override void FindHome() 
        {
        }
         
		
		public override void TaskStarted(Task task)
		{
			base.TaskStarted(task);

            if (task.target.GetGameObject().GetComponent<BaseEnemy>() != null && 
                FightingAnimation != null)
            {
                FightingAnimation.SetActive(true);
            }
		}
		
		public override void TaskFinished(Task task)
		{
            // A null task or target leaves the effect as it is. The effect is switched off before
            // the base handling runs.
            GameObject target = task == null || task.target == null ? null : task.target.GetGameObject();
            if (target != null &&
                 target.GetComponent<BaseEnemy>() != null && 
                 FightingAnimation != null)
            {
                FightingAnimation.SetActive(false);
            }
			
			base.TaskFinished(task);
		}
	}
 
}
