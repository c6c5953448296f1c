/*
 * NPC that runs a short scene when tapped while enabled. If TaskService accepts it, the required
 * resources are popped, the hint is hidden, a task marker is shown and the NPC disables itself
 * before the scene coroutine starts. The scene takes two free WORKER-type workers, sends them to
 * the left and right cups, and waits until both arrive. Both then act facing their cups for
 * GetInteractCount seconds, and the cups are swapped for their thrown versions before the gold
 * appears. Input returns, a dialogue is shown, and once it closes the workers are freed and
 * TASK_FINISHED is published.
 */
using Game.Services;
using uFrame.Kernel;
using System.Collections;
using UnityEngine;
using Game.Classes.CharacterActions;
using Game.Classes;

namespace Game.Classes
{
    public class Cutscene03 : NPCCharacterEntity
    {
        public GameObject leftCup;
        public GameObject rightCup;
        public GameObject leftCupThrow;
        public GameObject rightCupThrow;
        public GameObject gold;


        public Cutscene03()
        {

        }
        public override void Awake()
        {
            base.Awake();
        }



        public override void OnInputDown()
        {
            // A disabled NPC only forwards the tap when eventOnDisabled is set.
            // DontRequireReceiver avoids an error if no component handles the message.
            if (isEnabled)
            {
                TaskService taskService = uFrameKernel.Container.Resolve<TaskService>();
                // Nothing happens unless TaskService accepts the push; resources are popped only
                // on success.
                if (taskService.TryPushTask(this, true))
                {
                    PopResourcesCmd cmd = new PopResourcesCmd();
                    cmd.resources = GetRequire();
                    Publish(cmd);
                    HideHintCmd hideHintCmd = new HideHintCmd();
                    hideHintCmd.target = this;
                    Publish(hideHintCmd);

                    ShowTaskMarkerCmd showMarkerCmd = new ShowTaskMarkerCmd();
                    showMarkerCmd.target = this;
                    Publish(showMarkerCmd);
                    // Cleared before the scene starts, so a second tap cannot start it again.
                    isEnabled = false;
                    StartCoroutine(_RunScene());
                }
            }
            else
            {
                if (eventOnDisabled)
                {
                    gameObject.SendMessage("OnInputDownDisabled", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public IEnumerator _RunScene()
        {
            // Input is turned off before waiting for workers, so the player cannot act while the
            // scene waits for free workers.
            uFrameKernel.Container.Resolve<InputService>().enabled = false;

            bool isLeftWorkerReachPosition = false;
            bool isRightWorkerReachPosition = false;
            WorkerEntity worker = uFrameKernel.Container.Resolve<Game.Services.WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            // Polls one frame at a time until WorkerManager returns a free worker; there is no
            // limit on the wait.
            while (worker == null)
            {
                yield return null;
                worker = uFrameKernel.Container.Resolve<Game.Services.WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            }
            worker.ResetBrain();
            worker.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
            worker.brain.PushTask(new CharacterTaskExitHome());
            worker.brain.PushTask(new CharacterTaskMoveTo(leftCup, 0));
            // The closure sets the local flag when this task runs, which is after the move has
            // finished.
            worker.brain.PushTask(new CharacterFunctionTask((character) =>
            {
                isLeftWorkerReachPosition = true;
            }));

            // Kept because the worker variable is reused for the second worker.
            WorkerEntity leftWorker = worker;

            worker = uFrameKernel.Container.Resolve<Game.Services.WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            while (worker == null)
            {
                yield return null;
                worker = uFrameKernel.Container.Resolve<Game.Services.WorkerManager>().GetFreeWorker(WorkerEntity.eWorkerType.WORKER);
            }
            worker.ResetBrain();
            worker.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
            worker.brain.PushTask(new CharacterTaskExitHome());
            worker.brain.PushTask(new CharacterTaskMoveTo(rightCup, 0));
            worker.brain.PushTask(new CharacterFunctionTask((character) =>
            {
                isRightWorkerReachPosition = true;
            }));
            WorkerEntity rightWorker = worker;

            // Both flags must be set, so the scene waits for the slower of the two workers.
            while (!isRightWorkerReachPosition || !isLeftWorkerReachPosition)
            {
                yield return null;
            }


            HideTaskMarkerCmd hideMarkerCmd = new HideTaskMarkerCmd();
            hideMarkerCmd.target = this;
            Publish(hideMarkerCmd);

            // Drives the same action parameters as CharacterInteractionTask, but directly on the
            // animator, with action index 2.
            leftWorker.GetComponent<Animator>().SetFloat("action_idx", 2);
            leftWorker.GetComponent<Animator>().SetBool("action", true);
            leftWorker.mover.LookAt(leftCup.GetComponent<ITaskTarget>().GetPosition());

            rightWorker.GetComponent<Animator>().SetFloat("action_idx", 2);
            rightWorker.GetComponent<Animator>().SetBool("action", true);
            rightWorker.mover.LookAt(rightCup.GetComponent<ITaskTarget>().GetPosition());

            // Waits GetInteractCount seconds of scaled time; for example, 3 gives 3 seconds. It is
            // not multiplied by interaction speed as in CharacterInteractionTask.
            yield return new WaitForSeconds(GetInteractCount());

            leftWorker.GetComponent<Animator>().SetBool("action", false);
            rightWorker.GetComponent<Animator>().SetBool("action", false);

            // Each cup is deactivated in the same step its thrown version is activated.
            leftCup.gameObject.SetActive(false);
            leftCupThrow.gameObject.SetActive(true);

            rightCup.gameObject.SetActive(false);
            rightCupThrow.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            gold.gameObject.SetActive(true);

            yield return new WaitForSeconds(1.5f);

            // Input is re-enabled before the dialogue opens. The loop below then waits until the
            // input service reports no current frame.
            uFrameKernel.Container.Resolve<InputService>().enabled = true;



            uFrameKernel.Container.Resolve<DialogueService>().ShowDialogue("level_20.odin_defeated", true, false);

            while (uFrameKernel.Container.Resolve<InputService>().GetCurrentFrame() != null)
            {
                yield return null;
            }
            // The workers stay BUSY through the dialogue and are freed only after it closes. Their
            // queues are already empty, so they remain at the cups.
            leftWorker.workerStatus = rightWorker.workerStatus = WorkerEntity.eWorkerStatus.FREE;


            GoalEventCmd ev = new GoalEventCmd();
            ev.ev = "TASK_FINISHED";
            ev.data = new object[] { guid };
            Publish(ev);
        }
    }
}
