/*
 * Runs the in-game pause menu. Show pushes a "pause" input frame, opens the panel, pauses
 * non-music audio, and saves the time scale before setting it to zero; Hide undoes each step.
 * Escape, the menu button and loss of application focus open it, except while the win panel frame
 * is on top. The restart, map and menu buttons first block reopening and cancel any tutorial, then
 * ask for confirmation. Confirming resets time to normal and loads a scene, and declining re-locks
 * the game through CanLockGame.
 */
using System.Linq;
using Game.Components;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Services
{
    public class PauseService : SystemServiceMonoBehavior
    {
        [Inject]
        public InputService inputService;

        private Transform panelTransform;

        public Button btnContinue;
        public Button btnOptions;
        public Button btnRestart;
        public Button btnMap;
        public Button btnMenu;

        /// <summary>
        /// Time scale restored by Hide; CanLockGame keeps it at least as large as the current
        /// scale.
        /// </summary>
        private float SavedTimeScale = 1.0f;

        /// <summary>
        /// False while a confirmation prompt from the restart, map or menu button is open, so Show
        /// does nothing then.
        /// </summary>
        private bool CanShow = true;

        private void Show()
        {
            if (CanShow)
            {
                inputService.Push("pause");
                panelTransform.gameObject.SetActive(true);
                UpdateSounds(false);
                // The scale is saved before zeroing it, so Hide can restore whatever scale was
                // running.
                SavedTimeScale = Time.timeScale;
                Time.timeScale = 0.0f;
            }
        }

        private void Hide()
        {
            inputService.Pop();
            panelTransform.gameObject.SetActive(false);

            var dialogueService = uFrameKernel.Container.Resolve<DialogueService>();

            // Sound resumes only if no dialogue holds its own pause; a DialogueService that does
            // not resolve counts as not paused.
            if (dialogueService == null || (dialogueService != null && !dialogueService.InPause))
            {
                UpdateSounds(true);
            }

            Time.timeScale = SavedTimeScale;
        }

        public void UpdateSounds(bool playing)
        {
            // Sources routed to the music mixer group are left alone, so music keeps playing under
            // the pause.
            var audioSources = Object.FindObjectsOfType<AudioSource>().Where(a => a != null && a.outputAudioMixerGroup != SoundManager.GetInstance().musicMixer).ToList();

            foreach (var a in audioSources)
            {
                if (playing)
                {
                    a.UnPause();
                }
                else
                {
                    a.Pause();
                }
            }
        }

        public override void Setup()
        {
            base.Setup();
            // GameObject.Find only returns active objects, so the panel is found here while still
            // active and is hidden only after the buttons are wired.
            panelTransform = GameObject.Find("ui-pause-panel").transform;

            btnContinue.onClick.AddListener(OnButtonContinue);
            btnOptions.onClick.AddListener(OnButtonOptions);
            btnRestart.onClick.AddListener(OnButtonRestart);
            btnMap.onClick.AddListener(OnButtonMap);
            btnMenu.onClick.AddListener(OnButtonMenu);

            panelTransform.gameObject.SetActive(false);
            // The in-game menu button opens the pause panel through the same Show path as Escape.
            var b = GameObject.Find("ui-menu-button").GetComponent<Button>();
            b.onClick.AddListener(() => { Show(); });

        }

        public void Update()
        {
            if (uFrameKernel.IsKernelLoaded && Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape closes the panel only while "pause" is the top input frame. It opens the
                // panel only when the panel is closed and the win panel frame is not on top.
                if (panelTransform.gameObject.activeSelf && inputService.GetCurrentFrame() == "pause")
                {
                    Hide();
                }
                else if (!panelTransform.gameObject.activeSelf && inputService.GetCurrentFrame() != "ui-win-panel")
                {
                    Show();
                }
            }
        }

        public bool IsGamePaused()
        {
            // Paused means the panel is showing; this is false before Setup has found the panel.
            return panelTransform != null && panelTransform.gameObject.activeSelf;
        }
        public void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus opens the pause and mutes all audio through AudioListener.pause. Any
            // other call, including a focus loss while already paused, clears AudioListener.pause.
            if (!hasFocus && panelTransform && !panelTransform.gameObject.activeSelf && inputService.GetCurrentFrame() != "ui-win-panel")
            {
                Show();
                AudioListener.pause = true;
            }
            else
            {
                AudioListener.pause = false;
            }
        }

        private void UnlockGame()
        {
            // Blocks Show while a confirmation prompt is up, and cancels a running tutorial when
            // one is registered.
            CanShow = false;
            var tutorialService = uFrameKernel.Container.Resolve<TutorialService>();
            if (tutorialService != null)
            {
                tutorialService.CancelTutorial();
            }
        }

        private void CanLockGame()
        {
            CanShow = true;
            // Keeps the larger of the saved and current scale, so a zero current scale does not
            // overwrite the value Hide restores. With saved 1 and current 0, 1 is kept.
            SavedTimeScale = Mathf.Max(SavedTimeScale, Time.timeScale);
            Time.timeScale = 0.0f;
            if (inputService != null)
            {
                inputService.Pop();
            }
        }

        public void OnButtonContinue()
        {
            SoundManager.GetInstance().PlaySound("assign");
            Hide();
        }

        public void OnButtonOptions()
        {
            SoundManager.GetInstance().PlaySound("assign");
            // Options open over the pause panel without closing it or changing the time scale.
            UIOptionsWindow.instance.ShowInGame();
        }

        public void OnButtonRestart()
        {
            UnlockGame();
            SoundManager.GetInstance().PlaySound("assign");

            UIPromptWindow.instance.ShowPromptInGame(TR._("ui.messages.surerestart"),
            () =>
            {
                // Time is restored to normal before loading, since Time.timeScale carries over
                // into the next scene.
                Time.timeScale = 1.0f;
                if (PreloaderService.instance != null)
                    PreloaderService.instance.LoadScene(UnityEngine.SceneManagement.SceneManager
                        .GetActiveScene().name, true);
            }, () => { CanLockGame(); });
        }

        public void OnButtonMap()
        {
            UnlockGame();
            SoundManager.GetInstance().PlaySound("assign");

            UIPromptWindow.instance.ShowPromptInGame(TR._("ui.messages.sureexitmap"),
            () =>
            {
                Time.timeScale = 1.0f;
                if (PreloaderService.instance != null)
                    PreloaderService.instance.LoadScene(UiSelectChapter.instance.mapName, true);
            }, () => { CanLockGame(); });
        }

        public void OnButtonMenu()
        {
            UnlockGame();
            SoundManager.GetInstance().PlaySound("assign");

            UIPromptWindow.instance.ShowPromptInGame(TR._("ui.messages.sureexitmenu"),
            () =>
            {
                Time.timeScale = 1.0f;
                if (PreloaderService.instance != null)
                    PreloaderService.instance.LoadScene("mainmenu", true);
            }, () => { CanLockGame(); });
        }
    }
}
