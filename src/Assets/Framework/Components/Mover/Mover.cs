/*
 * Walks a character along a queue of targets. Each frame OnUpdate peeks at the front target, turns
 * the animator toward it, moves at the character's current speed and, once the target reports
 * completion, runs its Complete hook and dequeues it. MoveTo publishes a path request event and
 * enqueues one path target per returned walk point. After each completed point, if the next target
 * lies on a path, the path point at currentPathPoint is checked for an active sticky obstacle,
 * which is applied to the character. The AudioSource plays while moving and stops when idle or
 * paused.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Classes.Path;
using UnityEngine;
using System.Collections;

namespace Game
{
    public class Mover : BaseComponent
    {
        public Animator animator;
        /// <summary>
        /// First-in, first-out list of pending targets; only the front one is moved toward.
        /// </summary>
        protected Queue<MoverTarget> targetQueue = new Queue<MoverTarget>();
        public float speed = 2;

        protected CharacterEntity character;
        protected AudioSource soundClip;
        protected bool isPaused;
        /// <summary>
        /// Index into the current path's points; it is reset by MoveTo and advanced for each
        /// completed target.
        /// </summary>
        protected int currentPathPoint;

        public override void Awake()
        {
            base.Awake();
            this.animator = GetComponentInChildren<Animator>();
            this.character = GetComponentInChildren<CharacterEntity>();
            this.soundClip = GetComponent<AudioSource>();
        }

        public void CompletePathPoint(PathPoint p)
        {
            this.character.SetMapLayer(p.sortingLayerId);
        }

        public override void OnUpdate()
        {
            if (IsHaveTarget() && !this.isPaused)
            {
                if (this.soundClip != null && !this.soundClip.isPlaying)
                {
                    this.soundClip.Play();
                }
                MoverTarget t = this.targetQueue.Peek();
                // Orientation is recomputed from the current position each frame, so the animator
                // always faces the active target.
                this.SetOrientation(this.transform.position, t.GetPosition());
                this.UpdateSpeed();
                this.Move(t);
                if (t.IsComplete(this.transform.position))
                {
                    t.Complete(this);
                    targetQueue.Dequeue();
                    // Advanced after each completed target; the sticky check below reads
                    // path.points at this index.
                    currentPathPoint++;
                    if (targetQueue.Count > 0 && targetQueue.Peek() is MoverTargetPathPosition)
                    {
                        var path = (targetQueue.Peek() as MoverTargetPathPosition).path;

                        if (path.points.Length > currentPathPoint)
                        {
                          var pathPoint = path.points[currentPathPoint];

                            
                            // Takes the first linked object that is active both in itself and in
                            // the hierarchy and that has a StickyObstacle; an empty link array
                            // gives null.
                            var go = pathPoint.objectWeakLinks.Length > 0
                                ? pathPoint.objectWeakLinks.FirstOrDefault(x => x.activeSelf && x.activeInHierarchy && x.GetComponent<StickyObstacle>() != null) : null;

                            if (go != null)
                            {
                                this.character.ApplySticky(go.GetComponent<StickyObstacle>());
                            }
                        }
                    }
                }
            }
            else if (this.soundClip != null && this.soundClip.isPlaying)
            {
                this.soundClip.Stop();
            }
            // Runs with or without a target, so the animator's speed parameter drops to 0 as soon
            // as the queue empties or the mover pauses.
            this.SetSpeed();
            this.UpdateAnimatorSpeed();
        }

        public virtual void SetSpeed()
        {
            if (IsHaveTarget() && !this.isPaused)
            {
                animator.SetFloat("speed", this.speed);
            }
            else
            {
                animator.SetFloat("speed", 0);
            }
        }

        public virtual void SetOrientation(Vector3 from, Vector3 to)
        {
            // Only x and y count; a zero vector normalizes to zero, which sets both orientation
            // parameters to 0.
            Vector2 v = (Vector2)(to - from);
            v.Normalize();
            animator.SetFloat("v_orientation", v.y);
            animator.SetFloat("h_orientation", v.x);
        }

        public virtual void Move(MoverTarget target)
        {
				// The Vector2 casts drop z, so the new position has z = 0. The step is capped at
				// speed × deltaTime; for example, 2 units/s at 60 fps moves at most about 0.033.
				transform.position = Vector3.MoveTowards((Vector2)transform.position, (Vector2)target.GetPosition(), this.speed * Time.deltaTime);
        }
		
        public virtual void Push(MoverTarget target)
        {
            this.targetQueue.Enqueue(target);
        }

        public virtual void Push(MoverTarget[] targets)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                this.Push(targets[i]);
            }
        }

        public virtual void Clear()
        {
            this.targetQueue.Clear();
        }

        public virtual bool IsHaveTarget()
        {
            return this.targetQueue.Count > 0;
        }

        /// <summary>
        /// Moving means not paused and at least one target queued.
        /// </summary>
        public virtual bool IsMoving()
        {
            return !IsPaused() && IsHaveTarget();
        }

        public virtual void LookAt(Vector3 target)
        {
            Vector2 v = (Vector2)(target - transform.position);
            v.Normalize();
            animator.SetFloat("v_orientation", v.y);
            animator.SetFloat("h_orientation", v.x);
        }


        public void UpdateSpeed()
        {
            this.speed = character.GetCurrentSpeed();
        }

        public void UpdateAnimatorSpeed()
        {
            this.animator.speed = character.GetAnimatorSpeed();
        }


        public virtual void MoveTo(GameObject gameObject, int slotIdx = 0)
        {
            this.speed = character.GetCurrentSpeed();
            var evt = new PathAdvancedRequestEvent()
            {
                from = this.gameObject,
                to = gameObject,
                slot = slotIdx
            };
            // evt.result is read right after Publish, so it must be filled in by the time Publish
            // returns.
            this.Publish(evt);
            // An invalid result enqueues nothing. A valid one is appended behind any targets
            // already queued, which are not cleared.
            if (evt.result.IsValid())
            {
                for (int i = 0; i < evt.result.walkPoints.Length; i++)
                {
                    Debug.DrawLine(transform.position, evt.result.walkPoints[i],Color.black,2);
                    this.Push(new MoverTargetPathPosition(evt.result.walkPoints[i], evt.result));
                    
                    // Reset on every walk point, so counting starts again at 0 for the new route.
                    currentPathPoint = 0;
                }
            }
        }

        public virtual void MoveTo(Vector3 targetVec3, bool CutLast = true)
        {           
            this.speed = character.GetCurrentSpeed();
            var evt = new PathRequestEvent()
            {
                from = this.transform.position,
                to = targetVec3,
                CutLast = CutLast
            };
            this.Publish(evt);
            if (evt.result.IsValid())
            {
				for (int i = 0; i < evt.result.walkPoints.Length; i++) {
								
					this.Push (new MoverTargetPathPosition (evt.result.walkPoints [i], evt.result));
					currentPathPoint = 0;
				}
            }
        }

        public virtual void MoveToOnCustomPath(GameObject gameObject, PathData path)
        {
   
        }

        public virtual void MoveByCycleOnCustomPath(GameObject target, PathData path)
        {
   
        }

        public virtual MoverTarget GetNextPoint()
        {
            // ToArray copies the queue; index 1 is the target after the current one, and null is
            // returned when fewer than two are queued.
            var arr = targetQueue.ToArray();
            if (arr.Length > 1)
            {
                return arr[1];
            }
            return null;
        }

        public virtual bool NextPointIs(PathPoint p)
        {
            var arr = targetQueue.ToArray();
            // True when the second queued target lies within 0.01 of the point in x and y.
            if (arr.Length > 1 && Vector2.Distance(arr[1].GetPosition(), p.transform.position) < 0.01f)
            {
                return true;
            }
            return false;
        }

        public virtual void TogglePause(bool flag)
        {
            isPaused = flag;
        }

        public virtual void SkipPoint()
        {
            // Drops the front target without running its Complete hook; Queue.Dequeue throws on an
            // empty queue.
            targetQueue.Dequeue();
        }

        public virtual bool IsPaused()
        {
            return isPaused;
        }
    }
}
