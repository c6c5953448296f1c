/*
 * Cutscene that gathers every worker not of type WORKER at this object and makes them vanish.
 * Input is disabled, and the coroutine waits until those workers are FREE. It queues each one to
 * exit home, walk to its own slot and mark itself FREE, and waits again for all to be FREE. Then
 * all of them are hidden in the same frame, each with fxFinished when set. The FSM gets
 * ON_RESOURCE_TASK_FINISHED, the cutscene is hidden, input returns after a second, and
 * TASK_FINISHED is published with the guid.
 */
using Game.Services;
using uFrame.Kernel;
using System.Linq;
using System.Collections;
using Game.Classes.CharacterActions;
using UnityEngine;

namespace Game.Classes
{

    public class Cutscene02 : ResourceMapEntity
    {
        public Cutscene02()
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
            Publish(new ShowCutsceneCmd());
            uFrameKernel.Container.Resolve<InputService>().enabled = false;

            // A one-time snapshot; destroyed entries become null and are skipped below.
            WorkerEntity[] workers = Object.FindObjectsOfType<WorkerEntity>().Where(x => x.workerType != WorkerEntity.eWorkerType.WORKER).ToArray();

            bool isAllFree = false;

            // The first wait lets workers finish their current jobs before they are reassigned.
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


            // Slot counter, so no two workers target the same spot here; the first gets slot 0.
            int i = 0;
            foreach (WorkerEntity worker in workers)
            {
                if (worker == null)
                {
                    continue;
                }

                worker.ResetBrain();
                // BUSY is set before queuing so the next wait holds until the trailing function
                // task frees the worker on arrival.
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
            // Passes once every surviving worker has run its function task, which means it has
            // reached its slot.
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


            PlayFXCmd cmd;
            // No delay between workers, unlike the other cutscene, so all of them disappear in one
            // frame.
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
                worker.spriteRenderer.enabled = false;
                // Hidden both by disabling the renderer and by zeroing its alpha.
                worker.spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
            }

            // Sent before the cutscene is hidden, while input is still disabled.
            fsm.SendEvent("ON_RESOURCE_TASK_FINISHED");



            Publish(new HideCutsceneCmd());
            // Input stays off for one more second after the cutscene UI is hidden.
            yield return new WaitForSeconds(1f);
            

            uFrameKernel.Container.Resolve<InputService>().enabled = true;

            GoalEventCmd ev = new GoalEventCmd();
            ev.ev = "TASK_FINISHED";
            ev.data = new object[] { guid };
            Publish(ev);
            yield return null;
        }


    }
}
