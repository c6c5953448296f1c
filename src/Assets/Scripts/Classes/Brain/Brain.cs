/*
 * Runs a character's tasks in first-in, first-out order. The front task is started the first time
 * it is seen, is updated every frame, and is dequeued and stopped once its Update returns true.
 * Several tasks can finish in one Update call if each completes at once, for example an exit-home
 * task followed by a function task. Reset empties the queue and stops only tasks that were
 * started. Events reach only the front task.
 */
using System.Collections.Generic;

namespace Game
{
    public class Brain
    {
        /// <summary>
        /// Owning character, handed to every pushed task through SetOwner.
        /// </summary>
        protected CharacterEntity character;
        protected Queue<BrainTask> queue = new Queue<BrainTask>();

        public Brain(CharacterEntity entity)
        {
            character = entity;
        }

        public BrainTask GetCurrentTask()
        {
            if (queue.Count > 0)
            {
                return queue.Peek();
            }

            return null;
        }

        public void Update()
        {
            bool go = true;
            // The loop repeats only after a task finishes, so it moves on to the next task in the
            // same frame. A task that returns false ends the loop until the next frame.
            while (go)
            {
                go = false;
                if (queue.Count > 0)
                {
                    BrainTask task = queue.Peek();
                    if (!task.IsStarted())
                    {
                        task.Start();
                    }

                    if (task.Update())
                    {
                        // The task is dequeued before Stop runs, so it is no longer current while
                        // it stops.
                        queue.Dequeue();
                        task.Stop();
                        go = true;
                    }
                }
            }
        }

        public void Reset()
        {
            while (queue.Count > 0)
            {
                BrainTask brainTask = queue.Dequeue();
                // Queued tasks that never reached the front were never started and are dropped
                // without a Stop call.
                if (brainTask.IsStarted())
                {
                    brainTask.Stop();
                }
            }
        }

        public void PushTask(BrainTask task)
        {
            // The owner is set before the task is queued, so the character is available by the
            // time Start or Update first runs.
            task.SetOwner(character);
            queue.Enqueue(task);
        }

        public void SendEvent(string ev)
        {
            BrainTask current = GetCurrentTask();
            if (current != null)
            {
                current.SendEvent(ev);
            }
        }

        public int GetTaskCount()
        {
            return queue.Count;
        }
    }
}
