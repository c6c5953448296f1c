/*
 * Shows in-game dialogues read from the "dialogues" config section, one tooltip window at a time,
 * while freezing time and pausing non-music audio. A ShowDialogueCmd starts a dialogue at once, or
 * waits in dialogsToShow if a panel is already visible. Each dialogue's nodes are parsed into
 * showQueue, which NextDialogue drains line by line before it starts the next waiting command and
 * finally restores the saved time scale and the audio. While a tooltip shows, an input frame named
 * "dialogue" sits on InputService; Update uses it to pause sounds and to let Space skip the rest.
 */
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using Game.Classes;
using System.Linq;
using Game.Components;
using Game.Services;

namespace Game.Services
{
    /// <summary>
    /// Event requesting a named dialogue; onlyRMB is copied into RightButtonLock, which makes
    /// isClicked react to the right mouse button instead of the left.
    /// </summary>
    public class ShowDialogueCmd
    {
        /// <summary>
        /// Имя диалога
        /// </summary>
        public string name;
        public bool onlyRMB;
        public bool addInputLayer = true;
        public ShowDialogueCmd()
        {
        }
    }

    public class HideDialogueCmd
    {
        public HideDialogueCmd()
        {
        }
    }

    /// <summary>
    /// Этот сервис настраивает внутриигровые диалоги
    /// </summary>
    [uFrameService]
    public class DialogueService : SystemServiceMonoBehavior
    {
        [Inject]
        public InputService inputService;

        /// <summary>
        /// One parsed dialogue line: icon name, display text and the index of the window in windows
        /// that shows it.
        /// </summary>
        private struct sDialogue
        {
            public string icon;
            public string text;
            public int windowIdx;
        }

        /// <summary>
        /// Lines of the current dialogue still waiting to be shown; index 0 is shown next.
        /// </summary>
        private List<sDialogue> showQueue = new List<sDialogue>();
        /// <summary>
        /// Commands that arrived while a dialogue was visible, started in arrival order by
        /// NextDialogue.
        /// </summary>
        private Queue<ShowDialogueCmd> dialogsToShow = new Queue<ShowDialogueCmd>();

        private Transform panelTransform;
        private UIDialogueTooltip[] windows;

        /// <summary>
        /// True while this service holds the audio paused; Update checks it so the pause is applied
        /// once per freeze and not every frame.
        /// </summary>
        public bool InPause;
        private bool RightButtonLock;
        /// <summary>
        /// The one saved time scale restored when a dialogue ends or is skipped.
        /// </summary>
        private float prevTimeScale;

        public override void Setup()
        {
            base.Setup();
            // Setup needs a scene object named "dialogues-panel". Its windows are collected before
            // the panel is deactivated, because GetComponentsInChildren without includeInactive
            // skips inactive objects.
            panelTransform = GameObject.Find("dialogues-panel").transform;
            windows = panelTransform.gameObject.GetComponentsInChildren<UIDialogueTooltip>();
            panelTransform.gameObject.SetActive(false);
            this.OnEvent<ShowDialogueCmd>().Subscribe(x =>
            {
                if (!IsDialogShow())
                {
                    ShowDialogue(x.name, x.addInputLayer, x.onlyRMB);
                }
                else
                {
                    dialogsToShow.Enqueue(x);
                }
            });

            this.OnEvent<HideDialogueCmd>().Subscribe(x =>
            {
                HideTooltip();
            });
        }


        /// <summary>
        /// Pauses or resumes every AudioSource in the scene except those routed to the music mixer
        /// group, so music keeps playing through dialogues.
        /// </summary>
        private void UpdateSounds(bool playing)
        {
            InPause = !playing;
            List<AudioSource> audioSources = FindObjectsOfType<AudioSource>().Where(a => a != null && a.outputAudioMixerGroup != SoundManager.GetInstance().musicMixer).ToList();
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

        public void ShowDialogue(string name, bool addInputLayer = true,bool RMB_lock = false)
        {
            // Each "node" string with exactly three colon-separated parts, "icon:text:window",
            // becomes a line; any other node sets the prefix for the lines after it. Example:
            // nodes "intro" then "hero:hi:0" give icon "hero", text "intro.hi" and window 0.
            // Before any prefix node the text starts with ".". int.Parse throws if the third part
            // is not an integer, and text containing ':' splits into more parts and counts as a
            // prefix node.
            string[] nodes = ConfigDatabase.instance.GetSection("dialogues", name).GetStringArray("node");
            string prevIcon = string.Empty;

            prevTimeScale = Time.timeScale;
            Time.timeScale = 0;

            foreach (var node in nodes)
            {
                string[] parts = node.Split(':');
                if (parts.Length == 3)
                {
                    showQueue.Add(new sDialogue {icon = parts[0], text = prevIcon + "."+ parts[1], windowIdx=int.Parse(parts[2])});
                }else{
                    prevIcon = parts[0];
                }
            }

            // Only the first line is shown here; the rest wait in showQueue for NextDialogue.
            if (showQueue.Count > 0)
            {
                ShowTooltip(showQueue[0].icon, showQueue[0].text, showQueue[0].windowIdx, addInputLayer);
                showQueue.RemoveAt(0);
            }

            RightButtonLock = RMB_lock;
        }

        public void ShowTooltip(string icon, string text, int windowIdx, bool addInputLayer=true)
        {
            panelTransform.gameObject.SetActive(true);

            // Every window receives the icon and text, but only the one at windowIdx stays active;
            // an index outside the array leaves all windows hidden.
            for (int i = 0; i < windows.Length; i++)
            {
                windows[i].gameObject.SetActive(i == windowIdx);
                windows[i].Setup("Icons/Dialogues/"+icon, text);
            }

            if (addInputLayer)
            {
                inputService.Push("dialogue");
            }
        }

        public void HideTooltip()
        {
            panelTransform.gameObject.SetActive(false);
            //someone has already moved on to a new dialog, we should not pop that
            if (inputService.GetCurrentFrame() == "dialogue")
            {
                inputService.Pop();
            }
        }

        /// <summary>
        /// True on the frame the configured mouse button goes down, unless the selected UI object
        /// is the pause-menu button or any Button, or PauseService reports the game as paused.
        /// </summary>
        private bool isClicked()
        {
            GameObject current = EventSystem.current.currentSelectedGameObject;
            bool isPauseButton = (current != null && current.name == "ui-menu-button");
            bool isButton = (current != null && current.GetComponent<Button>() != null);

            PauseService pauseService = uFrameKernel.Container.Resolve<PauseService>();
            bool isPaused = pauseService != null && pauseService.IsGamePaused();

            return (RightButtonLock ? Input.GetMouseButtonDown(1) : Input.GetMouseButtonDown(0)) && !isPauseButton && !isPaused && !isButton;
        }

        public void HideAll()
        {
            HideTooltip();
            //поскольку все диалоги в колонке - мы их просто удаляем
            showQueue.RemoveAll(x => x.windowIdx >= 0);
            // Restores the saved time scale and resumes audio; waiting commands in dialogsToShow
            // are not started here.
            Time.timeScale = prevTimeScale;
            UpdateSounds(true);
        }

        private bool skipAll()
        {
            return Input.GetKeyDown(KeyCode.Space);
        }

        /// <summary>
        /// Does nothing while a tutorial is active. Otherwise it hides the current tooltip and
        /// shows the next queued line. When no lines are left, it starts the next waiting dialogue,
        /// or restores time and sound if none is waiting.
        /// </summary>
        public void NextDialogue()
        {
            TutorialService tutorialService = uFrameKernel.Container.Resolve<TutorialService>();
            if (tutorialService != null && tutorialService.TutorialActive())
                return;

            HideTooltip();

            if (showQueue.Count > 0)
            {
                // addInputLayer is left at its default of true, so a fresh "dialogue" frame is
                // pushed after HideTooltip popped the previous one.
                ShowTooltip(showQueue[0].icon, showQueue[0].text, showQueue[0].windowIdx);
                showQueue.RemoveAt(0);
            }else{

                if (dialogsToShow.Count > 0)
                {
                    ShowDialogueCmd key = dialogsToShow.Dequeue();
                    // The time scale is restored before ShowDialogue so that ShowDialogue saves
                    // the real scale and not the 0 set by the finishing dialogue.
                    Time.timeScale = prevTimeScale;
                    ShowDialogue(key.name, key.addInputLayer, key.onlyRMB);
                }else
                {
                    Time.timeScale = prevTimeScale;
                    UpdateSounds(true);
                }
            }
           
        }

        public void Update()
        {
            if (uFrameKernel.IsKernelLoaded && panelTransform != null && panelTransform.gameObject != null && panelTransform.gameObject.activeSelf)
            {
                // Audio is paused only once time has actually been frozen and the dialogue frame
                // is on top; InPause keeps this to one call.
                if (inputService.GetCurrentFrame() == "dialogue" && Time.timeScale <= 0 && !InPause)
                {
                    UpdateSounds(false);
                }

                // Space skips all remaining lines of the current dialogue, but not while a
                // tutorial is active.
                if (skipAll() && inputService.GetCurrentFrame() == "dialogue")
                {
                    TutorialService tutorialService = uFrameKernel.Container.Resolve<TutorialService>();
                    if (tutorialService != null && tutorialService.TutorialActive())
                        return;
                    HideAll();
                }
            }
        }

        public bool IsDialogShow()
        {
            return this.panelTransform != null && panelTransform.gameObject != null && panelTransform.gameObject.activeSelf;
        }
    }
}
