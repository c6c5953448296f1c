/*
 * A countdown that Tick advances by a frame delta (Time.deltaTime by default), returning true on
 * each expiry and refilling from the initial timeout; a negative count repeats forever.
 */
using UnityEngine;

namespace Game
{
    public class Timer
    {
        public Timer(float timeout, int count = 1)
        {
            this.timeout = timeout;
            this.count = count;
            maxTimeout = timeout;
        }

        private float timeout = 0;
        private float maxTimeout = 0;
        private int count = 0;

        public bool Tick(float dt = -1)
        {
            bool _result = false;
            if (dt < 0) dt = Time.deltaTime;
            if (count != 0)
            {
                timeout -= dt;
                if (timeout <= 0)
                {
                    // Overshoot carries into the next period: with a timeout of 1 and a dt of 1.3,
                    // the new timeout is 0.7. Once count reaches zero, every Tick returns true.
                    timeout = maxTimeout + timeout;
                    if (count > 0) count--;
                    _result = true;
                }
            }
            else
            {
                _result = true;
            }
            return _result;
        }

        public float GetProgress()
        {
            return timeout / maxTimeout;
        }
    }
}
