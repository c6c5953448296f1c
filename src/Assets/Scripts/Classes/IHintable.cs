/*
 * Contract for an object that supplies a hint: header and description texts, a hint position and a
 * progress-bar position, a worker type, and four resource lists that are each also given as a
 * string.
 */
using UnityEngine;

namespace Game.Classes
{
    public interface IHintable
    {
        string GetHeader();
        string GetDescription();
        Vector3 GetHintPosition();
        Vector3 GetProgressBarPosition();
        WorkerEntity.eWorkerType GetWorkerType();
        Resource[] GetRequire();
        Resource[] GetProduce();
        Resource[] GetWillProduce();
        Resource[] GetStack();
        string GetRequireString();
        string GetProduceString();
        string GetWillProduceString();
        string GetStackString();
    }
}
