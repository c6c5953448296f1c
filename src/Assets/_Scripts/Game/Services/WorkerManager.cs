/*
 * Keeps a registry of workers, filled by register and unregister commands, and answers queries
 * over it. It reports whether a worker of a type exists, whether one is free, and how many are
 * free. It also returns the first free worker, the nearest in a straight line, or the nearest by
 * path. A worker counts as free only when its type matches, canWorkerWork is set and IsFree
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Classes;
using uFrame.Kernel;
using UnityEngine;
using UniRx;
using uFrame.IOC;

namespace Game.Services
{
    public class RegisterWorkerCmd
    {
        public WorkerEntity worker;
    }

    public class UnRegisterWorkerCmd
    {
        public WorkerEntity worker;
    }

    public class WorkerManager : SystemServiceMonoBehavior
    {
        private List<WorkerEntity> workerEntities = new List<WorkerEntity>();

        public override void Setup()
        {
            base.Setup();
            // The list allows duplicates: registering a worker twice adds two entries, and Remove
            // drops only one.
            OnEvent<UnRegisterWorkerCmd>().Subscribe(x => { workerEntities.Remove(x.worker); });
            OnEvent<RegisterWorkerCmd>().Subscribe(x => { workerEntities.Add(x.worker); });
        }

        public bool IsHaveFreeWorker(WorkerEntity.eWorkerType workerType)
        {
            for (int i = 0; i < workerEntities.Count; i++)
            {
                if (workerEntities[i].workerType == workerType && workerEntities[i].canWorkerWork &&
                    workerEntities[i].IsFree())
                {
                    return true;
                }
            }

            return false;
        }

        public int GetFreeWorkerCount(WorkerEntity.eWorkerType workerType)
        {
            int count = 0;
            for (int i = 0; i < workerEntities.Count; i++)
            {
                if (workerEntities[i].workerType == workerType && workerEntities[i].canWorkerWork &&
                    workerEntities[i].IsFree())
                {
                    count += 1;
                }
            }

            return count;
        }

        public bool IsHaveWorker(WorkerEntity.eWorkerType workerType)
        {
            for (int i = 0; i < workerEntities.Count; i++)
            {
                if (workerEntities[i].workerType == workerType)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Decrements count for each worker of the type and returns true when it reaches exactly
        /// zero, meaning at least count such workers exist. With count 2 and three matches, it
        /// returns at the second match. A count of zero or less never hits zero, so the result is
        /// false.
        /// </summary>
        public bool IsHaveWorkers(WorkerEntity.eWorkerType workerType, int count)
        {
            for (int i = 0; i < workerEntities.Count; i++)
            {
                if (workerEntities[i].workerType == workerType)
                {
                    count--;
                    if (count == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This returns the live list, so a caller that changes it changes the registry.
        /// </summary>
        public List<WorkerEntity> GetAllWorkers()
        {
            return workerEntities;
        }

        public WorkerEntity GetWorker(WorkerEntity.eWorkerType workerType)
        {
            return workerEntities.Where(x => x.workerType == workerType).FirstOrDefault();
        }

        public WorkerEntity GetFreeWorker(WorkerEntity.eWorkerType workerType)
        {
            return
                workerEntities.Where(x => x.IsFree() && x.canWorkerWork && x.workerType == workerType)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Distance here is straight-line. Ties keep the earlier registered worker, since OrderBy
        /// is stable.
        /// </summary>
        public WorkerEntity GetNearestFreeWorker(WorkerEntity.eWorkerType workerType, Vector3 position)
        {
            return
                 workerEntities.Where(x => x.IsFree() && x.canWorkerWork && x.workerType == workerType)
                    .OrderBy(x => Vector3.Distance(x.transform.position, position)).FirstOrDefault();
                    
        }

        public WorkerEntity GetNearestByPathFreeWorker(WorkerEntity.eWorkerType workerType, Vector3 position)
        {
            var array = workerEntities.Where(x => x.IsFree() && x.canWorkerWork && x.workerType == workerType).ToArray();
            WorkerEntity nearest = null;
            float distance = float.MaxValue;
            for (int i = 0; i < array.Length; i++)
            {
                var request = new PathRequestEvent
                {
                    from = array[i].GetPosition(),
                    to = position
                };
                // request.result is read right after Publish, so a path handler must fill it
                // during this call. The shortest length wins and equal lengths keep the earlier
                // worker. With no eligible worker, the result is null.
                Publish(request);
                float pathLength = request.result.GetLength();
                if (pathLength < distance)
                {
                    distance = pathLength;
                    nearest = array[i];
                }               
            }

            return nearest;

        }

        public WorkerEntity[] GetWorkersForTask(Task task)
        {
            return workerEntities.Where(x => x.GetCurrentTask() == task).ToArray();
        }

        public WorkerEntity[] GetWorkersForTaskTarget(ITaskTarget taskTarget)
        {
            // Workers without a task are skipped before targets are compared.
            return
                workerEntities.Where(x => x.GetCurrentTask() != null && x.GetCurrentTask().target == taskTarget)
                    .ToArray();
        }
    }
}
