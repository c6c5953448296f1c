/*
 * Brain task that starts the character moving along its PathData toward a target, picking the
 * mover's cycling or one-way path method by path.Cycle, and reports true once the mover has no
 * target left.
 */
using Game.Classes.Path;
using UnityEngine;

namespace Game.Classes.CharacterActions
{
    public class EnemyPatrolTask : BrainTask
    {
        private GameObject target;
        private PathData path;

        public EnemyPatrolTask(GameObject target, PathData custom)
        {
            this.target = target;
            this.path = custom;
        }

        public override void Start()
        {
            base.Start();

            if (path.Cycle == false)
                character.mover.MoveToOnCustomPath(target, path);
            else
                character.mover.MoveByCycleOnCustomPath(target, path);
        }

        public override bool Update()
        {
            return !character.mover.IsHaveTarget();
        }
    }
}
