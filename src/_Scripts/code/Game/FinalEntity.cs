/*
 * On FinalLevelGame, an active instance plays its final effect. It pushes the finalanima input
 * frame, activates FxAnimate, optionally waits finalDuration, then pops the frame.
 */
using System;
using Game.Services;
using UnityEngine;
using UniRx;
using System.Collections;
using uFrame.Kernel;

namespace Game
{
    public class FinalEntity : Entity
    {
        public float finalDurationBeforeWin = 0;

        public float finalDuration = 0;

        public bool ownerDuration = false;

        public GameObject FxAnimate;

        public override void Awake()
        {
            // Outside play mode, base setup and its scene-load subscription are skipped.
            if (Application.isPlaying)
            {
                base.Awake();
            }
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
            inputService = uFrameKernel.Container.Resolve<InputService>();

            this.OnEvent<FinalLevelGame>()
            .Subscribe(x =>
            {
                // Only active instances start the sequence.
                if (this.gameObject.activeSelf)
                {
                    StartCoroutine(OnLevelWin());
                }
            });
        }

        public IEnumerator OnLevelWin()
        {
            inputService.Push("finalanima");

            SetActiveGameObject(FxAnimate);

            // Without ownerDuration, or with finalDuration 0, the frame is popped in the same
            // frame it was pushed.
            if (ownerDuration && finalDuration > 0)
            {
                yield return new WaitForSeconds(finalDuration);
            }

            inputService.Pop();

            yield return null;
            
        }

        void SetActiveGameObject(GameObject fx)
        {
            if (fx != null)
            {
                fx.SetActive(true);
            }
        }
      
    }
}
