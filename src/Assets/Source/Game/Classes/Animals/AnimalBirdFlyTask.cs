/*
 * Makes a character fly straight across the screen at intervals. It waits a random idle time
 * parked far off-screen, then jumps just past one side edge and is sent to a point past the
 * opposite edge. Update counts the idle timer down and calls SetMove when it runs out, then goes
 * back to SetIdle once the mover has no target left. Update always returns false, so the task
 * keeps cycling.
 */
using Game.Classes.Animals;
using UnityEngine;

namespace Game.Classes.AnimalActions
{ 
    public class AnimalBirdFlyTask : BrainTask
    {
       protected enum eState
        { 
            IDLE,
            WALKING
        }
        protected eState currentState;
        float idleTimeout;
        float idleTimeoutMin;
        float idleTimeoutMax;
        public AnimalBirdFlyTask(float idleMin, float idleMax)
        {
            idleTimeoutMin = idleMin;
            idleTimeoutMax = idleMax;

            SetIdle();
        }
        public virtual void SetIdle()
        {
            currentState = eState.IDLE;
            idleTimeout = Random.Range(idleTimeoutMin, idleTimeoutMax);

            // The constructor calls this before a character is attached, so the null check skips
            // parking then; Start parks the character instead.
            if (character != null)
                character.transform.position = Vector3.left * 10000f;
        }

        public override void Start()
        {
            base.Start();
            character.transform.position = Vector3.left * 10000f;
        }

        public virtual void SetMove()
        {
            currentState = eState.WALKING;

            // Start is a tenth of the screen width past the left edge and end the same past the
            // right edge, each at a random integer screen row; z is then flattened to 0.
            var p = Camera.main.ScreenToWorldPoint(new Vector3(-Screen.width * 0.1f, Random.Range(0, Screen.height)));
            var e = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 1.1f, Random.Range(0, Screen.height)));

            p.z = 0;
            e.z = 0;

            // Half of the flights swap the two points, so the bird crosses from right to left
            // instead.
            if (Random.Range(0f, 1f) < 0.5f)
            {
                var t = p;
                p = e;
                e = t;
            }

            character.transform.position = p;
            character.mover.Push(new MoverTargetPosition(e));
        }

        public override bool Update()
        {
            if (currentState == eState.IDLE)
            {
                idleTimeout -= Time.deltaTime;
                if (idleTimeout < 0f)
                    SetMove();
            }
            else if (currentState == eState.WALKING && !character.mover.IsHaveTarget())
            {
                SetIdle();
            }

            return false;
        }

        public override void SendEvent(string ev)
        {
            base.SendEvent(ev);
        }
    }
}
