/*
 * Finishes once TaskService reports that everyone on the target of the worker's current Task is
 * waiting or running. The service is resolved when the task is built.
 */
using Game.Services;
using uFrame.Kernel;

namespace Game.Classes.CharacterActions
{
    public class CharacterWaitOthersTask : BrainTask
    {
        private TaskService taskService;

        public CharacterWaitOthersTask()
        {
            taskService = uFrameKernel.Container.Resolve<TaskService>();
        }

        public override bool Update()
        {
            return taskService.IsAllWaitingOrRunning((character as WorkerEntity).GetCurrentTask().target);
        }
    }
}
