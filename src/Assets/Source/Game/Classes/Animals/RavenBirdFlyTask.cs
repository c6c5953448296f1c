/*
 * Single raven flight between two points, where a zero point is replaced by a random one just
 * off-screen: past the right edge for the start, past the left edge for the end. Start shows only
 * the fly animator and launches the flight at once. Update returns true once the mover has no
 * target left, and Stop hides every child.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using Game.Classes.Animals;

namespace Game.Classes.AnimalActions {
    public class RavenBirdFlyTask : AnimalBirdFlyTask
    {
        bool started;

        Vector3 startPoint;
        Vector3 endPoint;

        /// <summary>
        /// The base idle range is zero and SetIdle is overridden, so there is no waiting and no
        /// off-screen parking around the flight.
        /// </summary>
        public RavenBirdFlyTask([Optional] Vector3 startPoint, [Optional] Vector3 endPoint) : base(0, 0){
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }


        public override void Start()
        {
            base.Start();

            HideAllStates();

            (character as RavenBird).flyAnimator.gameObject.SetActive(true);
            character.transform.position = Vector3.left * 10000f;

            SetMove();

            started = true;
        }

        void HideAllStates() {
            for (int i = 0; i < character.transform.childCount; i++) {
                character.transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        public override void Stop()
        {
            base.Stop();

            HideAllStates();

            started = false;
        }

        public override bool Update()
        {
            base.Update();

            // base.Update switches to IDLE when the mover runs out of target; the started flag
            // keeps this false before Start and after Stop.
            return started && currentState == eState.IDLE;
        }

        public override void SetMove()
        {
            currentState = eState.WALKING;

            // A squared length under 0.001 (length under about 0.03) counts as unset.
            endPoint = Mathf.Abs(endPoint.sqrMagnitude) < 0.001f
                ? Camera.main.ScreenToWorldPoint(new Vector3(-Screen.width * 0.1f, Random.Range(0, Screen.height)))
                : endPoint;

            endPoint.z = 0;

            startPoint = Mathf.Abs(startPoint.sqrMagnitude) < 0.001f
                ? Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 1.1f, Random.Range(0, Screen.height)))
                : startPoint;
            startPoint.z = 0;

            character.transform.position = startPoint;
            character.mover.Push(new MoverTargetPosition(endPoint));
        }

        public override void SetIdle()
        {
            currentState = eState.IDLE;
        }
    }
}
