/*
 * Shows one BaseGoal as a UI row and forwards pointer hover and presses to that goal. UpdateState
 * refreshes the description and the Animator's isComplete bool, and publishes a target FX command
 * when the goal turns complete. Hovering sets isHighlight, and while it is set, Update calls the
 * goal's highlight tick whenever the timer's Tick returns true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game.Classes.Goals;
using Game.Services;
using uFrame.Kernel;

namespace Game.Components
{
    public class UIGoalEntity : Entity,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public BaseGoal goal;

        private Text header;
        private Image normal;
        private Image check;
        private Image mark;
        private bool isHighlight;
        /// <summary>
        /// Built with 1f; Update calls Tick only on highlighted frames.
        /// </summary>
        private Timer cTimer = new Timer(1f);
        private RectTransform rectTransform;
        /// <summary>
        /// Makes the FX play only on the change to complete; it is cleared when the goal is not
        /// complete, so the FX can play again after a later completion.
        /// </summary>
        private bool isAlreadyCompleted;


        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // These child paths must exist, since a missing child leaves FindChild returning null
            // and the GetComponent call throws.
            header = transform.FindChild("Text").GetComponent<Text>();
            normal = transform.FindChild("Image/normal").GetComponent<Image>();
            check = transform.FindChild("Image/checked").GetComponent<Image>();
            mark = transform.FindChild("Text/mark-image").GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();
        }


        /// <summary>
        /// Needs Awake to have run and goal to be assigned.
        /// </summary>
        public void UpdateState()
        {
            header.text = goal.GetDescription();

            if (goal.IsComplete())
            {
                var ani = GetComponent<Animator>();
                ani.SetBool("isComplete", true);

                if (!isAlreadyCompleted)
                {
                    var playFxCmd = new PlayFXCmd();
                    playFxCmd.fxName = "fx-level-target";
                    playFxCmd.position = normal.transform.position;
                    Publish(playFxCmd);
                }

                isAlreadyCompleted = true;
            }
            else
            {
                var ani = GetComponent<Animator>();
                ani.SetBool("isComplete", false);

                isAlreadyCompleted = false;
            }
        }

        /// <summary>
        /// Update is called once per frame.
        /// </summary>
        public void Update()
        {
            // Scale is forced back to one on every frame, overriding any other scale change.
            rectTransform.localScale = Vector3.one;

            if (isHighlight && cTimer.Tick())
                goal.OnHighlightTick();
        }

        /// <summary>
        /// OnPointerEnter is called when the Mouse goes over the GameObject.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            isHighlight = true;
            goal.OnHighlightStart();
        }
        /// <summary>
        /// OnPointerExit is called when the Mouse goes off the GameObject.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            isHighlight = false;
            goal.OnHighlightStop();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A press gives an extra tick only while the pointer is already over the row.
            if (isHighlight)
                goal.OnHighlightTick();
        }
    }
}
