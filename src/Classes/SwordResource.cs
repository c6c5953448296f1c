/*
 * A ResourceRepairable that shows state 1 while its task runs. On finishing, it gives every
 * SMALLBROTHER worker skin index 1 before the usual level-up.
 */
using Game.Services;
using uFrame.Kernel;
using UnityEngine;

namespace Game.Classes
{
	public class SwordResource : ResourceRepairable
	{
		public SwordResource()
		{
		}
		public override void OnTaskStatus (Task.eTaskStatus taskStatus)
		{
			base.OnTaskStatus (taskStatus);
			if (taskStatus == Task.eTaskStatus.RUNNING) 
			{
				// State 1 is shown when the task starts running, whatever the current level.
				SetState(1);
			}
		}

        public override void OnTaskFinished()
	    {
            // Workers are resolved through the kernel container.
            var list = uFrameKernel.Container.Resolve<WorkerManager>().GetAllWorkers();
	        for (int i = 0; i < list.Count; i++)
	        {
	            if (list[i].workerType == WorkerEntity.eWorkerType.SMALLBROTHER)
	            {
	                list[i].SetSkinIndex(1);
	            }
	        }
	        base.OnTaskFinished();
	    }
	}
}
