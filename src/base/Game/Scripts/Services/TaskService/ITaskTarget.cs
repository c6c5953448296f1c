/*
 * Contract for a task target: its object, id and positions, the worker type and worker count it
 * needs, whether work is available, the resources it requires and produces, its interaction count,
 * action and sound, whether it is exempt from the bag limit, and callbacks for progress and
 * status.
 */
using Game.Classes;
using Game.Services;
using UnityEngine;

namespace Game
{
    public interface ITaskTarget
    {
        GameObject GetGameObject();
        Vector3 GetPosition();
        string GetGuid();
        WorkerEntity.eWorkerType GetWorkerType();
        int GetWorkerCount();
        bool IsWorkAvailable();
        Resource[] GetRequire();
        Resource[] GetProduce();
        Vector3 GetProgressBarPosition();
        Vector3 GetTaskMarkerPosition();
        float GetInteractCount();
        float GetInteractAction();
        string GetInteractSoundKey();
        eSoundMode GetInteractSoundMode();
        bool IgnoreBagLimit();
        void OnTaskProgress(float progress);
        void OnTaskStatus(Task.eTaskStatus taskStatus);
    }
}
