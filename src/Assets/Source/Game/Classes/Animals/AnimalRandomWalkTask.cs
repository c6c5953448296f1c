/*
 * Makes a character wander inside a fixed rectangle: it waits a random idle time, walks to a
 * random point in the rectangle, and starts a new wait once the mover reports no target. A tap
 * cuts the current wait short.
 */
using UnityEngine;

namespace Game.Classes.AnimalActions {


    public class AnimalRandomWalkTask : BrainTask
    {
        Rect rect;

        enum eState 
        {
            IDLE,
            WALKING
        }


        eState currentState;
        float idleTimeout;
        float idleTimeoutMin;
        float idleTimeoutMax;
 
        public AnimalRandomWalkTask(Rect rect, float idleMin, float idleMax)
        {
            this.rect = rect;

            idleTimeoutMin = idleMin;
            idleTimeoutMax = idleMax;
            SetIdle();
        }

      

        public void SetIdle() {
            currentState = eState.IDLE;
            idleTimeout = Random.Range(idleTimeoutMin, idleTimeoutMax);
            
        }

        public void SetMove() {
            currentState = eState.WALKING;
            float x = Random.Range(rect.xMin, rect.xMax);
            float y = Random.Range(rect.yMin, rect.yMax);
            character.mover.Push(new MoverTargetPosition(new Vector3(x, y,0)));            
        }

        public override void SendEvent(string ev)
        {
            base.SendEvent(ev);

            // Zeroing the timer makes the next idle Update move at once; a tap while walking has
            // no lasting effect, because SetIdle draws a fresh timer when the walk ends.
            if(ev == "OnInputDown") {
                idleTimeout = 0;
            }
        }

        public override bool Update()
        {
            if (currentState == eState.IDLE) {
                idleTimeout -= Time.deltaTime;
                if(idleTimeout<0)
                    SetMove();
            }
            else if(currentState == eState.WALKING) {
                if (!character.mover.IsHaveTarget()) {
                    SetIdle();               
                }
            }



            // Always false, so the task never ends on its own.
            return false;
        }

    }
}
