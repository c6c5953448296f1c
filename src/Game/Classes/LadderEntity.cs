/*
 * Moves workers between the two path points attached to a ladder. OnPathLoaded asks, through a
 * published command, for the points announced for this object. OnPathCompleted then checks whether
 * a worker that reached one end is heading to the other end; if so, it pauses the worker's mover
 * and runs _MoveOnLadder. That coroutine plays a climb animation when the worker's animator has
 * one, or otherwise waits and teleports the worker. It then resumes the mover and applies any
 * scare that was deferred during the climb.
 */
using Game.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Classes
{
    public class LadderEntity : ResourceRepairable
    {
        private PathPoint[] attachedPoints;
        public GameObject downGameObject;
        public GameObject upGameObject;

        public override void OnPathLoaded()
        {
            base.OnPathLoaded();

            RequestAnnouncedPointsCmd cmd = null;
            Publish(cmd = new RequestAnnouncedPointsCmd()
            {
                target = gameObject
            });
            // The result is read right after Publish, so the command must be answered during the
            // call; GetOppositePoint expects two points here.
            attachedPoints = cmd.result;
        }

        public PathPoint GetOppositePoint(PathPoint point)
        {
            // Any point other than the first yields the first.
            return attachedPoints[0] == point ? attachedPoints[1] : attachedPoints[0];
        }

        public void OnPathCompleted(Hashtable data)
        {
            var mover = data["mover"] as Mover;
            var point = data["point"] as PathPoint;

            var target = GetOppositePoint(point);

            // Workers that reach this end without heading to the other end are left alone.
            if (mover.NextPointIs(target))
            {
                mover.TogglePause(true);
                // The far end is skipped in the path because the coroutine itself places the
                // worker there.
                mover.SkipPoint();
                StartCoroutine(_MoveOnLadder(mover.GetComponent<WorkerEntity>(), target));
            }
        }

        IEnumerator _MoveOnLadder(WorkerEntity worker, PathPoint point)
        {
            worker.isOnLadder = true;

            //move character on ladder
            worker.miscShadow.enabled = false;

            var currentLayer = 0;
            var weight = float.MinValue;
            // Picks the layer with the highest weight; because of <=, ties go to the later layer.
            for (int i = 0; i < worker.mover.animator.layerCount; i++)
            {
                if (weight <= worker.mover.animator.GetLayerWeight(i))
                {
                    weight = worker.mover.animator.GetLayerWeight(i);
                    currentLayer = i;
                }
            }

            if (worker.mover.animator.HasState(currentLayer, Animator.StringToHash("LadderUp"))
                && worker.mover.animator.HasState(currentLayer, Animator.StringToHash("LadderDown")))
            {
                var haveBag = worker.mover.animator.GetFloat("have_bag") > 0.01f;

                var direction = point.transform.position - worker.GetPosition();
                direction.Normalize();
                // A positive dot means the target lies above the worker, so an up animation is
                // chosen.
                var dot = Vector3.Dot(direction, Vector3.up);

                // A negative x scale selects the plain clips and a positive one the Flip variants.
                // The Bag variants are used while have_bag is above 0.01.
                if (transform.localScale.x < 0)
                {
                    if (dot > 0)
                    {
                        if (haveBag)
                            worker.mover.animator.CrossFade("LadderBagUp", 0f, currentLayer);
                        else
                            worker.mover.animator.CrossFade("LadderUp", 0f, currentLayer);
                    }
                    else
                    {
                        if (haveBag)
                            worker.mover.animator.CrossFade("LadderBagDown", 0f, currentLayer);
                        else
                            worker.mover.animator.CrossFade("LadderDown", 0f, currentLayer);
                    }
                }
                else
                {
                    if (dot > 0)
                    {
                        if (haveBag)
                            worker.mover.animator.CrossFade("LadderBagUpFlip", 0f, currentLayer);
                        else
                            worker.mover.animator.CrossFade("LadderUpFlip", 0f, currentLayer);
                    }
                    else
                    {
                        if (haveBag)
                            worker.mover.animator.CrossFade("LadderBagDownFlip", 0f, currentLayer);
                        else
                            worker.mover.animator.CrossFade("LadderDownFlip", 0f, currentLayer);
                    }
                }

                // Waits a frame so the cross-fade has taken effect before the state's
                // normalizedTime is read.
                yield return new WaitForEndOfFrame();

                var needStop = true;
                while (needStop)
                {
                    // Polls once per frame until the clip has played through once.
                    if (worker.mover.animator.GetCurrentAnimatorStateInfo(currentLayer).normalizedTime >= 1f)
                    {
                        worker.mover.animator.CrossFade("Idle", 0f, currentLayer);
                        // When climbing up, the worker is placed at downGameObject; otherwise it
                        // is placed at upGameObject.
                        worker.transform.position = dot > 0 ? this.downGameObject.transform.position : this.upGameObject.transform.position;
                        worker.mover.TogglePause(false);
                        needStop = false;
                        yield return new WaitForEndOfFrame();
                        worker.GetComponent<SpriteRenderer>().enabled = true;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                // Animators without the ladder states get a fixed 1.5-second pause and a jump
                // straight to the target point.
                yield return new WaitForSeconds(1.5f);
                worker.transform.position = point.transform.position;
                worker.mover.TogglePause(false);
            }
            worker.miscShadow.enabled = true;

            worker.isOnLadder = false;

            // A scare requested while isOnLadder was true is applied only now.
            if (worker.DelayedScare)
            {
                worker.ScareWorker();
            }

        }
    }
}
