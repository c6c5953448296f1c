/*
 * Defines the targets that Mover queues. A base target has no position and is complete at once,
 * and a position target completes within 0.1 units in x and y. A path target also reports its
 * matching path point to the mover and sends OnPathCompleted to every object linked to that point.
 */
using Game;
using Game.Classes.Path;
using UnityEngine;

namespace Game
{
    public class MoverTarget
    {
        public virtual bool IsComplete(Vector3 position)
        {
            return true;
        }

        public virtual Vector3 GetPosition()
        {
            return Vector3.zero;
        }

        public virtual void Complete(Mover mover)
        {
        }
    }

    public class MoverTargetPosition : MoverTarget
    {
        protected Vector3 position;

        public MoverTargetPosition(Vector3 position)
        {
            this.position = position;
        }

        public override bool IsComplete(Vector3 targetPosition)
        {
            // The Vector2 conversion ignores z, so height differences never block completion.
            return Vector2.Distance(position, targetPosition) < 0.1f;
        }

        public override Vector3 GetPosition()
        {
            return position;
        }
    }

    public class MoverTargetPathPosition : MoverTargetPosition
    {
        public Path path;

        public MoverTargetPathPosition(Vector3 position, Path path) : base(position)
        {
            this.path = path;
        }

        public override void Complete(Mover mover)
        {
            base.Complete(mover);
            PathPoint p = path.GetPoint(position);
            // When the path returns no point for this position, nothing further runs.
            if (p != null)
            {
                mover.CompletePathPoint(p);
                for (int i = 0; i < p.objectWeakLinks.Length; i++)
                {
                    p.objectWeakLinks[i].SendMessage("OnPathCompleted",
                        iTween.Hash("point", p, "mover", mover),
                        SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
