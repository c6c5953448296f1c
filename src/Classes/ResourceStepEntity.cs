/*
 * A ResourceRepairable that turns deactivateOnFinished back on and treats every child, including
 * the last, as a further level.
 */
using UnityEngine;

namespace Game.Classes
{
    public class ResourceStepEntity : ResourceRepairable
    {
        public override void Awake()
        {
            base.Awake();
            deactivateOnFinished = true;
        }

        protected override bool IsHaveNextState()
        {
            return level < stateTransforms.Length;
        }
    }
}
