/*
 * Moves workers across a two-point crossing: it carries each worker between the two path points
 * announced for it. Once the kernel is loaded and PathService is ready, `_Init` fetches the two
 * points, starts at the nearer one and pairs each point with a dock position. `OnPathCompleted`
 * pauses any mover whose next point is across the crossing and queues it. `OnUpdate` starts one
 * ride at a time from that queue. A ride docks at the worker's side, parents the worker to the
 * transport, moves across, sets the worker down on the far point and resumes its mover.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game.Utils; 

namespace Game.Classes
{
    public class TransportEntity: MapEntity
    {        
        public float speed = 2.0f;

        /// <summary>
        /// Indices 0 and 1 are read directly, so this needs exactly two entries; anchorPositions
        /// uses the same indices.
        /// </summary>
        PathPoint[] attachedPoints;
        public PathPoint currentPoint;
        Vector3[] anchorPositions;
        /// <summary>
        /// Defaults to WAITING, the enum's first value. OnUpdate starts a ride only in that state,
        /// so rides never overlap.
        /// </summary>
        eState currentState;       
        
        public enum eState
        {
            WAITING,
            MOVING
        }
        
        public struct sWaitingData
        {
            public WorkerEntity worker;
            public PathPoint point;
        }

        Queue<sWaitingData> queue = new Queue<sWaitingData>();
        
        public override void Awake()
        {
            base.Awake();
        }

        public override void OnSceneLoaded()
        {
            base.OnSceneLoaded();
        }                
     
        public override void KernelLoaded()
        {
            base.KernelLoaded();        
            StartCoroutine(_Init());
        }
        
        IEnumerator _Init()
        {
            PathService pathService = uFrame.Kernel.uFrameKernel.Container.Resolve<PathService>();
            
            while (!pathService.IsReady())
            {
                yield return null;
            }

            var cmd = new RequestAnnouncedPointsCmd() { target = gameObject }; 
            Publish(cmd);

            attachedPoints = cmd.result;
            
            // Picks whichever point is nearer in XY as the starting point; Vector2.Distance on
            // Vector3 values ignores z.
            if (Vector2.Distance(attachedPoints[0].transform.position, transform.position)
                < Vector2.Distance(attachedPoints[1].transform.position, transform.position))
            {
                currentPoint = attachedPoints[0];    
            }
            else
            {
                currentPoint = attachedPoints[1];
            }

            // Entry point 0 is paired with the attached point it is closer to, so
            // anchorPositions[i] is the dock position for attachedPoints[i].
            if (Vector2.Distance(GetEntryPoint(0), attachedPoints[0].transform.position)
                < Vector2.Distance(GetEntryPoint(0), attachedPoints[1].transform.position))
            {
                anchorPositions = new Vector3[]{GetEntryPoint(0), GetEntryPoint(1)};
            }
            else
            {
                anchorPositions = new Vector3[]{GetEntryPoint(1), GetEntryPoint(0)};
            }

            AlignAnchor();
        }

        public void AlignAnchor()
        {
            transform.position = GetPositionForPoint(currentPoint);
        }

        public Vector3 GetPositionForPoint(PathPoint point)
        {
            // The point must be one of the two attached points, because its array index selects
            // the matching anchor.
            return anchorPositions[System.Array.IndexOf(attachedPoints, point)];
        }
        
        public PathPoint GetOppositePoint(PathPoint point)
        {
            // Any point other than attachedPoints[0] returns attachedPoints[0].
            if (attachedPoints[0] == point)
            {
                return attachedPoints[1];
            }

            return attachedPoints[0];
        }

        public void OnPathCompleted(Hashtable data)
        {
            Mover mover = data["mover"] as Mover;
            PathPoint point = data["point"] as PathPoint;
      
            // Only a mover whose next stop is across the crossing is held. SkipPoint passes over
            // that stop because the ride delivers the worker there.
            if (mover.NextPointIs(GetOppositePoint(point)))
            {
                mover.TogglePause(true);
                mover.SkipPoint();

                queue.Enqueue( new sWaitingData()
                              {
                                  worker = mover.GetComponent<WorkerEntity>(),
                                  point = point
                              });
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (currentState == eState.WAITING && queue.Count > 0)
            {
                currentState = eState.MOVING;
                StartCoroutine(_Transport(queue.Dequeue()));
            }
        }

        IEnumerator _Transport(sWaitingData waitingData)
        {
            // First travels empty to the side where the worker waits, which may already be the
            // current side.
            yield return StartCoroutine(_MoveTo(GetPositionForPoint(waitingData.point)));

            Transform defaultTransform = waitingData.worker.transform.parent;

            // Parenting at the local origin makes the worker ride along with the transport; the
            // old parent is restored on arrival.
            waitingData.worker.transform.SetParent(transform);
            waitingData.worker.transform.localPosition = Vector3.zero;
            
            yield return StartCoroutine(_MoveTo(GetPositionForPoint(GetOppositePoint(waitingData.point))));
            
            waitingData.worker.transform.SetParent(defaultTransform);
            // The worker is placed on the far path point itself, not on the dock anchor, before
            // its mover is unpaused.
            waitingData.worker.transform.position = GetOppositePoint(waitingData.point).transform.position;
            
            waitingData.worker.mover.TogglePause(false);

            currentState = eState.WAITING;
        }

        IEnumerator _MoveTo(Vector3 position)
        {
            // Stops within 0.01 units in XY. At speed 2 and a 0.02 s frame, each step covers 0.04
            // units.
            while (Vector2.Distance(transform.position, position) > 0.01f)
            {
                transform.position = Vector3.MoveTowards(transform.position, position, speed * Time.deltaTime);
                yield return null;
            }
        }
    }
}
