/*
 * Drives tutorial screen locks and hint images from kernel events. Lock events set flags and the
 * current guid. Update pauses non-music audio while a lock is active, and closes fake and type-2
 * locks on a left click. CloseTutorial resets the flags and time scale, republishes enable and
 * arrow events for the guid, and fades out any hint arrow. It then publishes SkipTutorial, whose
 * handler broadcasts skip events to the parent PlayMaker FSM. Hints fade with coroutines, and
 * mCoroutine tracks the backdrop fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Classes;
using Game;
using Game.Classes;
using Game.Components;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UniRx;
using uFrame.IOC;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Services
{
    public class TutorialService : SystemServiceMonoBehavior
    {
        public PauseService pauseService;

        public bool isTutorLockType1 = false;
        public bool isTutorLockType2 = false;
        public bool isLockScreenFake = false;
        public bool isWaitForRightMouse = false;
        public bool isMouseEnter = false;
        /// <summary>
        /// This is the guid from the latest lock event. CloseTutorial sends it back in
        /// SetEnableEvent and, when it is non-empty, in SetArrowEvent.
        /// </summary>
        private string currentGuid;

        [Inject] HelperService helperService;

        /// <summary>
        /// This tracks the backdrop fade in progress. A new show request, or a close without a
        /// guid, stops it before starting another fade on backImage.
        /// </summary>
        Coroutine mCoroutine;
        public Image backImage;
        public Image arrow1;
        public Image arrow2;
        public Image arrow3;
        public Image arrow4;

        /// <summary>
        /// This is set once audio has been paused for an active lock, so Update does not pause
        /// again every frame. CloseTutorial clears it.
        /// </summary>
        public bool InPause = false;

        public override void Setup()
        {
            base.Setup();
            OnEvent<LockScreenType1Event>().Subscribe(mEvent =>
            {
                isTutorLockType1 = mEvent.tutorLockEnabled;
                isWaitForRightMouse = mEvent.rightMouse;
                isMouseEnter = mEvent.mouseEnter;

                currentGuid = mEvent.guid;
            });

            OnEvent<LockScreenType2Event>().Subscribe(mEvent =>
            {
                isTutorLockType2 = mEvent.tutorLockEnabled;
                currentGuid = mEvent.guid;               
            });

            // The fake lock only sets its flag. It is not counted by TutorialActive, so it does
            // not pause audio.
            OnEvent<LockScreenFake>().Subscribe(mEvent =>
            {
                isLockScreenFake = true;
                currentGuid = mEvent.guid;   
            });

            OnEvent<SkipTutorial>().Subscribe(mEvent =>
            {
                // This looks up an FSM on this object or its parents. Without one, the skip
                // request is ignored.
                PlayMakerFSM stepFSM = GetComponentInParent<PlayMakerFSM>();
                if(stepFSM)
                {
                   stepFSM.Fsm.BroadcastEvent("SKIP_TUTORIAL");
                   stepFSM.Fsm.BroadcastEvent("RESADD_FOOD");
                   stepFSM.Fsm.BroadcastEvent("RESADD_SPECIALSWORD");
                   stepFSM.Fsm.BroadcastEvent("FINISHED");
                }         
            });

            OnEvent<ShowUITutorial>().Subscribe(mEvent =>
            {
                if(mCoroutine!=null)
                {
                    StopCoroutine(mCoroutine);
                }
                // Types 0, 1, 2 and 4 fade in the backdrop with arrows 1 to 4. Any other type only
                // stops the previous backdrop fade.
                switch(mEvent.type)
                {
                    case 0:
                    {
                            deactivateArrows();
                            mCoroutine = StartCoroutine(_Show(backImage));
                            StartCoroutine(_Show(arrow1));
                        }
                        break;
                    case 1:
                        {
                            deactivateArrows();
                            mCoroutine = StartCoroutine(_Show(backImage));
                            StartCoroutine(_Show(arrow2));
                        }
                        break;
                    case 2:
                        {
                            deactivateArrows();
                            mCoroutine = StartCoroutine(_Show(backImage));
                            StartCoroutine(_Show(arrow3));
                        }
                        break;
                    case 4:
                        {
                            deactivateArrows();
                            mCoroutine = StartCoroutine(_Show(backImage));
                            StartCoroutine(_Show(arrow4));
                        }
                        break;
                }
            });
            // Hint images start hidden until a ShowUITutorial event arrives.
            backImage.enabled = false;
            deactivateArrows();
        }
        /// <summary>
        /// UpdateSounds
        /// </summary>

        private void UpdateSounds(bool playing)
        {
            // Only sources whose state must change are selected. Those on the music mixer are
            // skipped, so music keeps playing while other sounds are paused.
            var audioSources = FindObjectsOfType<AudioSource>()
                .Where(a => a != null &&
                            a.outputAudioMixerGroup != SoundManager.GetInstance().musicMixer &&
                            a.isPlaying != playing).ToList();

            foreach (AudioSource source in audioSources)
            {
                if (playing)
                {
                    source.UnPause();
                }
                else
                {
                    source.Pause();
                }
            }
        }

        private void deactivateArrows()
        {
            arrow1.enabled = false;
            arrow2.enabled = false;
            arrow3.enabled = false;
            arrow4.enabled = false;
        }

        public void Update()
        {
            // The InPause check makes this run once per lock: on the first frame a lock is active
            // while the game is unpaused.
            if(TutorialActive() && !pauseService.IsGamePaused() && InPause == false)
            {
                UpdateSounds(false);
                InPause = true;                
            }

            // A left click closes the fake lock only when the pointer is not over a UI object.
            if (isLockScreenFake && !pauseService.IsGamePaused() && (Input.GetMouseButtonDown(0)) && !EventSystem.current.IsPointerOverGameObject())
            {
                CloseTutorial();
            }

            // A type-2 lock closes on any left click, even over UI, as long as the game is not
            // paused.
            if (isTutorLockType2 && !pauseService.IsGamePaused() && (Input.GetMouseButtonDown(0)))
            {
                CloseTutorial();
            }
        }

        /// <summary>
        /// CloseTutorial
        /// </summary>
        public void CloseTutorial()
        {
            HideBlackScreen();

            Time.timeScale = 1;
            isTutorLockType1 = false;
            isTutorLockType2 = false;
            isLockScreenFake = false;

            Publish(new HideDialogueCmd());

            SetEnableEvent _enable = new SetEnableEvent();
            _enable.guid = currentGuid;
            _enable.enabled = true;
            Publish(_enable);

            UpdateSounds(true);

            InPause = false;

            // With a guid, the arrow is restored through SetArrowEvent. Without one, the backdrop
            // and the first enabled arrow, checked in order 1 to 4, fade out here.
            if (!string.IsNullOrEmpty(currentGuid))
            {
                SetArrowEvent _arrow = new SetArrowEvent();
                _arrow.guid = currentGuid;
                _arrow.enabled = true;
                Publish(_arrow);
            }
            else
            {
                if (mCoroutine != null)
                {
                    StopCoroutine(mCoroutine);
                }

                if (arrow1.enabled)
                {
                    mCoroutine = StartCoroutine(_Hide(backImage));
                    StartCoroutine(_Hide(arrow1));
                }
                else if (arrow2.enabled)
                {
                    mCoroutine = StartCoroutine(_Hide(backImage));
                    StartCoroutine(_Hide(arrow2));
                }
                else if (arrow3.enabled)
                {
                    mCoroutine = StartCoroutine(_Hide(backImage));
                    StartCoroutine(_Hide(arrow3));
                }
                else if (arrow4.enabled)
                {
                    mCoroutine = StartCoroutine(_Hide(backImage));
                    StartCoroutine(_Hide(arrow4));
                }
            }
            // This is published last, so the Setup handler broadcasts SKIP_TUTORIAL, the resource
            // events and FINISHED after the flags and time scale are reset.
            Publish(new SkipTutorial());
        }

        /// <summary>
        /// Fades a CanvasGroup from 0 to 1 at 2 per second, about half a second. At 60 fps each
        /// frame adds about 0.033, so the fade takes roughly 30 frames. If the alpha is already 1,
        /// the image is only enabled.
        /// </summary>
        public IEnumerator _Show(Image image)
        {
            CanvasGroup cg = image.GetComponent<CanvasGroup>();
            image.enabled = true;
            float alpha = 0.0f;
            while (cg.alpha < 1.0f)
            {
                alpha = Mathf.Clamp01(alpha + (Time.deltaTime * 2.0f));
                cg.alpha = alpha;
                yield return new WaitForEndOfFrame();
            }
            mCoroutine = null;
        }

        /// <summary>
        /// Mirrors _Show, fading from 1 down to 0 and disabling the image once the alpha reaches
        /// zero. It does not clear mCoroutine.
        /// </summary>
        public IEnumerator _Hide(Image image)
        {
            CanvasGroup cg = image.GetComponent<CanvasGroup>();
            float alpha = 1.0f;
            while (cg.alpha > 0.0f)
            {
                alpha = Mathf.Clamp01(alpha - (Time.deltaTime * 2.0f));
                cg.alpha = alpha;
                yield return new WaitForEndOfFrame();
            }
            image.enabled = false;
        }

        /// <summary>
        /// This targets every TutorialBlackScreen, while ShowBlackScreen affects only the first one
        /// found.
        /// </summary>
        public static void HideBlackScreen()
        {
            var list = FindObjectsOfType<TutorialBlackScreen>();
            if (list != null)
            {
                foreach (var item in list)
                {
                    item.TargetAlpha = 0f;
                }
            }
        }

        public static void ShowBlackScreen()
        {
            var blackScreen = FindObjectOfType<TutorialBlackScreen>();
            if (blackScreen != null)
            {
                blackScreen.TargetAlpha = 1f;
            }
        }

        /// <summary>
        /// Only the confirm callback closes the tutorial and stores TUTORIAL_SKIPPED in the current
        /// profile under its mode prefix before saving. Declining does nothing.
        /// </summary>
        public void CancelTutorial()
        {
            UIPromptWindow.instance.ShowPromptInGame(TR._("ui.messages.skip_tutor_message"),
            () =>
            {
                 CloseTutorial();
                UserProfile profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
                profile.storage[profile.MODE_PREFIX("TUTORIAL_SKIPPED")] = true;
                UserProfileManager.GetInstance().Save();
             },
             () => { }
             );
        }

        public bool TutorialActive()
        {
            return isTutorLockType1 || isTutorLockType2;
        }
    }
}
