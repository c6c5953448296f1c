/*
 * A mine that is worked count times before it switches to its other visual state; it stays in the
 * pathing and active after finishing. Its child transforms are the visual states, and SetState
 * shows one of them at a time. Input hooks pass to the base only while currentState is NONEMPTY.
 * GetStack scales the first produced resource by the remaining count.
 */
using Game.Components;
using Game.Services;
using UniRx;
using UnityEngine;

namespace Game.Classes
{
    /// <summary>
    /// Шахта
    /// </summary>
    public class MineBuilding : ResourceMapEntity
    {
        private enum eState
        {
            NONEMPTY,
            EMPTY
        }

        /// <summary>
        /// KernelLoaded shows a child but leaves currentState at its default, NONEMPTY, so the mine
        /// accepts input from the start.
        /// </summary>
        private Transform[] stateTransforms;
        private eState currentState;

        public bool isInvisibleInteract = true;
        public int count = 2;

        public override void Awake()
        {
            base.Awake();
            removeFromPathOnFinished = false;
            deactivateOnFinished = false;
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();

            
            InitializeStates();
            SetState((int)eState.EMPTY);
        }

        public virtual void SetState(int idx)
        {
        
            // Activates only the child whose index equals idx; an idx past the child count hides
            // them all.
            for (int i = 0; i < stateTransforms.Length; i++)
            {
                stateTransforms[i].gameObject.SetActive(i == idx);
            }
        }

        public virtual void InitializeStates()
        {
            stateTransforms = new Transform[transform.childCount];

            for (int i = 0; i < stateTransforms.Length; i++)
            {
                stateTransforms[i] = transform.GetChild(i);

                stateTransforms[i].gameObject.SetActive(false);
            }
        }
        public override void OnInputEnter()
        {
            if (currentState == eState.NONEMPTY)
            {
                base.OnInputEnter();
            }
        }

        public override void OnInputExit()
        {
            if (currentState == eState.NONEMPTY)
            {
                base.OnInputExit();
            }
        }

        public override void OnInputDown()
        {
            if (currentState == eState.NONEMPTY)
            {
                base.OnInputDown();
            }
        }

        public override Resource[] GetStack()
        {
            if (produce.Length > 0)
            {
                // Example: produce[0].Count = 3 with count = 2 gives a stack of 6; after one
                // finished task count is 1 and the stack drops to 3.
                return new[] { new Resource(produce[0].Type, produce[0].Count * count, string.Empty)};                     
            }
                 
            return base.GetStack();
        }


        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            OnTaskStatusBuilding(taskStatus);
        }


        public override void OnTaskFinished()
        {
            // The base finish logic runs only when the last use is spent. Earlier finishes only
            // decrement count, and the mine stays interactive.
            count--;
            if (count == 0)
            {
                currentState = eState.EMPTY;

                SetState((int)eState.NONEMPTY);
                base.OnTaskFinished();
                gameObject.SendMessage("DisableHighlighting", SendMessageOptions.DontRequireReceiver);
            }
        }

        public override bool IgnoreBagLimit()
        {
            return true;
        }
    }

}
