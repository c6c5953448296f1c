/*
 * Cutscene that gathers every worker not of type WORKER at this object and makes them vanish. The
 * coroutine shows the cutscene and disables input, then waits until those workers are FREE. It
 * queues each one to exit home, walk to its own slot here and mark itself FREE, and waits again
 * for all to be FREE. A big flash plays, then each worker's finish effect plays and the worker is
 * hidden, 0.5 seconds apart. Finally the cutscene is hidden, input returns after a second, and
 * TASK_FINISHED is published with this entity's guid.
 */
using Game.Services;
using uFrame.Kernel;
using System.Linq;
using System.Collections;
using Game.Classes.CharacterActions;
using UnityEngine;

namespace Game.Classes
{

    public class Cutscene01 : ResourceMapEntity
    {
        public Cutscene01()
        {
           
        }



        public override void Awake()
        {
            base.Awake();
        }

        public void StartScene()
        {
            StartCoroutine(_SceneCoroutine());
        }

        public IEnumerator _SceneCoroutine()
        {
            Publish(new Game.Services.ShowCutsceneCmd());
            uFrameKernel.Container.Resolve<InputService>().enabled = false;

            // The worker list is taken once. Workers destroyed later compare equal to null and are
            // skipped in every loop below.
            WorkerEntity[] workers = Object.FindObjectsOfType<WorkerEntity>().Where(x => x.workerType != WorkerEntity.eWorkerType.WORKER).ToArray();

            bool isAllFree = false;

            // The scan stops at the first busy worker. Each pass yields one frame, so this wait
            // lasts at least one frame even with no workers.
            while (!isAllFree)
            {
                isAllFree = true;
                foreach (WorkerEntity worker in workers)
                {
                    if (worker == null)
                    {
                        continue;
                    }

                    if (worker.workerStatus != WorkerEntity.eWorkerStatus.FREE)
                    {
                        isAllFree = false;
                        break;
                    }
                }
                yield return null;
            }


            // Gives each worker a separate slot: the first found gets 0, the next 1, and so on.
            int i = 0;
            foreach (WorkerEntity worker in workers)
            {
                if (worker == null)
                {
                    continue;
                }
                worker.ResetBrain();
                // Marked BUSY before its tasks are queued, so the second wait cannot pass before
                // the worker arrives. The final function task sets FREE only after the move
                // finishes.
                worker.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
                worker.brain.PushTask(new CharacterTaskExitHome());
                worker.brain.PushTask(new CharacterTaskMoveTo(gameObject, i));
                worker.brain.PushTask(new CharacterFunctionTask((character) =>
                {
                    (character as WorkerEntity).workerStatus = WorkerEntity.eWorkerStatus.FREE;
                }));
                i++;
            }

            isAllFree = false;
            while (!isAllFree)
            {
                isAllFree = true;
                foreach (WorkerEntity worker in workers)
                {
                    if (worker == null)
                    {
                        continue;
                    }
                    if (worker.workerStatus != WorkerEntity.eWorkerStatus.FREE)
                    {
                        isAllFree = false;
                        break;
                    }
                }

                yield return null;
            }

            PlayFXCmd cmd = new PlayFXCmd();
            cmd.fxName = "fx-flash-big";
            // The flash position comes from GetFXPosition, not from this object's transform.
            cmd.position = GetFXPosition();
            Publish(cmd);
            yield return new WaitForSeconds(0.5f);
            
            foreach (WorkerEntity worker in workers)
            {
                if (worker == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(fxFinished))
                {
                    cmd = new PlayFXCmd();
                    cmd.fxName = fxFinished;
                    cmd.position = worker.GetPosition();
                    cmd.owner = this;
                    Publish(cmd);
                }
                // The 0.5 second pause runs even when fxFinished is empty, so three workers take
                // 1.5 seconds.
                yield return new WaitForSeconds(0.5f);
                // The sprite is both disabled and made fully transparent.
                worker.spriteRenderer.enabled = false;
                worker.spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
            }
            Publish(new Game.Services.HideCutsceneCmd());
            yield return new WaitForSeconds(1f);
            
            uFrameKernel.Container.Resolve<InputService>().enabled = true;

            GoalEventCmd ev = new GoalEventCmd();
            ev.ev = "TASK_FINISHED";
            // The guid lets the goal logic tell which entity finished.
            ev.data = new object[] { guid };
            Publish(ev);
            yield return null;
        }
    }
}
