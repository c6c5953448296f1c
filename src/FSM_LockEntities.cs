/*
 * PlayMaker tutorial step that locks or unlocks the entities identified by a guid. Unless the
 * profile marks the tutorial as skipped, it pauses the game and shows or hides a named dialogue.
 * It then shows the black screen, publishes enable, arrow and lock-screen events through the
 * uFrame kernel, and hides the floating resource visuals. A skipped tutorial only publishes
 * LockScreenFake.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Game;
using Game.Classes;
using Game.Services;

namespace HutongGames.PlayMaker.Actions
{
    [UIHint(UIHint.Variable)]
    [Tooltip("Custom actions")]
    public class FSM_LockEntities : FsmStateAction
    {
        public FsmString guid = new FsmString();
        public FsmString dialogName = new FsmString();
        public FsmBool isEnabled = new FsmBool();
        public FsmBool RightMouseButton = new FsmBool();
        public FsmBool MouseEnter = new FsmBool() { Value = false };

        public override void OnEnter()
        {
            UserProfile userProfile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            // The skipped flag is read under the profile's mode-prefixed key.
            if (userProfile.GetStorageBool(userProfile.MODE_PREFIX("TUTORIAL_SKIPPED")))
            {
                Finish();
                uFrame.Kernel.uFrameKernel.Instance.Publish(new LockScreenFake());

                return;
            }



            Time.timeScale = 0;
            if (!string.IsNullOrEmpty(this.dialogName.Value))
            {
                // When locking (isEnabled false), the named dialogue is shown, optionally
                // answering only to the right mouse button; when unlocking, it is hidden. An empty
                // name skips both.
                if (!this.isEnabled.Value)
                {
                    uFrame.Kernel.uFrameKernel.Instance.Publish(new ShowDialogueCmd()
                    {
                        name = this.dialogName.Value,
                        addInputLayer = false,
                        onlyRMB = this.RightMouseButton.Value
                    });
                }
                else
                {
                    uFrame.Kernel.uFrameKernel.Instance.Publish(new HideDialogueCmd());
                }
            }
            TutorialService.ShowBlackScreen();
            uFrame.Kernel.uFrameKernel.Instance.Publish(new SetEnableEvent()
            {
                guid = this.guid.Value,
                enabled = this.isEnabled.Value
            });
            uFrame.Kernel.uFrameKernel.Instance.Publish(new SetArrowEvent()
            {
                guid = this.guid.Value,
                enabled = this.isEnabled.Value
            });
            // The tutorial lock is the inverse of isEnabled, so disabling entities turns the lock
            // on.
            uFrame.Kernel.uFrameKernel.Instance.Publish(new LockScreenType1Event()
            {
                guid = this.guid.Value,
                tutorLockEnabled = !this.isEnabled.Value,
                rightMouse = this.RightMouseButton.Value,
                mouseEnter = this.MouseEnter.Value
            });

            uFrame.Kernel.uFrameKernel.Container.Resolve<FloatResourceVisualizer>().HideAll();


            Finish();
        }
    }
}
