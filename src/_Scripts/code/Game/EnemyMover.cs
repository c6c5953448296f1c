/*
 * Enemy mover that turns a PathData search result into queued path positions, either closed into a
 * loop or extended with a back path. It shows zero animator speed while paused.
 */
using UnityEngine;
using Game.Classes.Path;

namespace Game
{
    public class EnemyMover : Mover
    {
        public override void Awake()
        {
            base.Awake();
        }

        

        public override void MoveByCycleOnCustomPath(GameObject target, PathData path)
        {
            // Speed is taken from the character at call time.
            speed = character.GetCurrentSpeed();
            var pos = gameObject.transform.position;
            // Only the cycling route flattens the start to z 0 before the search.
            pos.z = 0;

            var t = target.transform.position;
            var p = path.SearchPath(pos, t, false);
            p.MakeCycle();

            // An invalid result queues nothing and leaves currentPathPoint untouched. Otherwise
            // every walk point is pushed in order, and following restarts at index 0.
            if (p.IsValid())
            {
                for (int i = 0; i < p.walkPoints.Length; i++)
                {
                    this.Push(new MoverTargetPathPosition(p.walkPoints[i], p));
                }

                currentPathPoint = 0;
            }
        }

        public override void MoveToOnCustomPath(GameObject target, PathData path)
        {
            speed = character.GetCurrentSpeed();
            var pos = gameObject.transform.position;

            var t = target.transform.position;
            var p = path.SearchPath(pos, t, false);
            p.AddBackPath();

            if (p.IsValid())
            {
                for (int i = 0; i < p.walkPoints.Length; i++)
                {
                    this.Push(new MoverTargetPathPosition(p.walkPoints[i], p));
                }

                currentPathPoint = 0;
            }
        }
        
        public override void SetSpeed()
        {
            if (isPaused)
            {
                animator.SetFloat("speed", 0);
            }
            else
            {
                animator.SetFloat("speed", speed);
            }
        } 
    }
}
