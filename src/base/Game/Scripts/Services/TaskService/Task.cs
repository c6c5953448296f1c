/*
 * Holds one task's lifecycle state for a target. Each state method stores the new status and, only
 * when slotIndex is 0, reports it through target.OnTaskStatus. The constructor ends in Pending, so
 * every new task starts as PENDING.
 */
using UnityEngine;

namespace Game
{
    public class Task
    {
    
        public enum eTaskStatus
        {
            PENDING,
            PREPARING,
            WAITING_OTHERS,
            RUNNING,
            FINISHED,
            CANCELLED,
            INTERRUPTED
        }

        public eTaskStatus status;
        public ITaskTarget target;
        /// <summary>
        /// Only slot 0 reports status changes; a task with any other index updates status without
        /// telling its target.
        /// </summary>
        public int slotIndex = 0;
        /// <summary>
        /// Stays null when the constructor gets no array.
        /// </summary>
        public Resource[] lockedResources;

        /// <summary>
        /// For slot 0, target must be non-null here, because Pending calls it before the
        /// constructor returns.
        /// </summary>
        public Task(ITaskTarget target, int slotIndex = 0, Resource[] lockedResources = null)
        {
            this.lockedResources = lockedResources;
            this.target = target;
            this.slotIndex = slotIndex;

            Pending();
        }

        public void Pending()
        {
            status = eTaskStatus.PENDING;

            if (slotIndex == 0) target.OnTaskStatus(status);
        }

        public void Running()
        {
            status = eTaskStatus.RUNNING;

            if (slotIndex == 0) target.OnTaskStatus(status);
        }

        public void Complete()
        {
            status = eTaskStatus.FINISHED;
            
            if (slotIndex == 0) target.OnTaskStatus(status);
        }
        
        public void Preparing()
        {
            status = eTaskStatus.PREPARING;
            
            if (slotIndex == 0) target.OnTaskStatus(status);
        }

        public void Cancelled()
        {
            status = eTaskStatus.CANCELLED;
            
            if (slotIndex == 0) target.OnTaskStatus(status);
        }

        public void Interrupt()
        {
            status = eTaskStatus.INTERRUPTED;
            
            if (slotIndex == 0) target.OnTaskStatus(status);
        }
        
        public void WaitingOthers()
        {
            status = eTaskStatus.WAITING_OTHERS;
            
            if (slotIndex == 0) target.OnTaskStatus(status);
        }
    }
}
