/*
 * A repairable object whose path and child objects start invisible and fade to a 60% preview while
 * hovered, as long as a next state exists and no task is being prepared. When the repair task
 * finishes, it reveals either the parts object or the full path, fades the children in, and
 * re-enables their resource entities only after that fade completes.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Services;

namespace Game.Classes
{
    public class RainbowPath : ResourceRepairable
    {
        public GameObject Objects;
        public GameObject PathObject;
        public GameObject PartsObject;

        /// <summary>
        /// Set on PREPARING and cleared on CANCELLED, so hovering leaves the fade alone while a
        /// task is being prepared; other statuses leave it unchanged.
        /// </summary>
        private bool blockFading = false;

        public override void Awake()
        {
            base.Awake();
            if (PartsObject != null)
                PartsObject.SetActive(false);
            foreach (var obj in Objects.GetComponentsInChildren<ResourceMapEntity>())
            {
                obj.isEnabled = false;
            }
            // Zero alpha over zero time hides both objects at once.
            iTween.FadeTo(PathObject, 0, 0);
            iTween.FadeTo(Objects, 0, 0);
        }

        public override void OnTaskStatus(Task.eTaskStatus taskStatus)
        {
            base.OnTaskStatus(taskStatus);
            if (taskStatus == Task.eTaskStatus.PREPARING)
                blockFading = true;
            else if (taskStatus == Task.eTaskStatus.CANCELLED)
                blockFading = false;
        }

        public override void OnInputEnter()
        {
            base.OnInputEnter();
            if (IsHaveNextState() && !blockFading)
            {                    
                iTween.FadeTo(PathObject, 0.6f, 2);
                iTween.FadeTo(Objects, 0.6f, 2);
            }
            
        }

        public override void OnInputExit()
        {
            base.OnInputExit();
            if (IsHaveNextState() && !blockFading)
            {
                iTween.FadeTo(PathObject, 0f, 1);
                iTween.FadeTo(Objects, 0f, 1);
            }
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();
            if (PartsObject != null)
            {
                PartsObject.SetActive(true);
                PathObject.SetActive(false);
            }
            else
                iTween.FadeTo(PathObject, iTween.Hash("alpha", 1, "time", 1));
            // Objects is snapped to transparent first, so the one-second fade always starts from
            // zero.
            iTween.FadeTo(Objects, 0, 0);
            iTween.FadeTo(Objects, iTween.Hash("alpha", 1, "time", 1, "oncompletetarget", this.gameObject, "oncomplete", "CompleteOfFading"));
        }

        /// <summary>
        /// Called by name from the fade's oncomplete, which is why the children stay disabled until
        /// the fade ends.
        /// </summary>
        public void CompleteOfFading()
        {
            foreach (var obj in Objects.GetComponentsInChildren<ResourceMapEntity>())
            {
                obj.isEnabled = true;
            }
        }
    }
}
