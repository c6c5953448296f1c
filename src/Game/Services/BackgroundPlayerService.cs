/*
 * Schedules and plays ambient clips described by the BackgroundAudio components found in the
 * scene. Setup gives each component a waiting entry with a random first delay. Every frame a
 * coroutine advances those entries and pauses or resumes their sources while the pause, dialogue
 * or tutorial service reports a pause. Once a clip has stopped, it is replayed after its interval.
 * Losing a level or reaching the final level stops all clips and empties the list.
 */
namespace Game.Services {
    using Game.Components;
    using System;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;
    using uFrame.IOC;
    using uFrame.Kernel;

    public class BackgroundPlayerService : SystemServiceMonoBehavior {
        private BackgroundAudio[] clips;
        private bool soundPaused;

        /// <summary>
        /// One entry per BackgroundAudio: its index into clips, the seconds left before the next
        /// play, and the pooled sound last started for it.
        /// </summary>
        private class WaitingClip {
            public int index;
            public float time;
            public AudioPoolable currentPlaying;
        }

        private List<WaitingClip> waitingClips = new List<WaitingClip>();

        public void Awake() {
            this.OnEvent<LevelGameLose>().Subscribe(e => {
                this.StopSounds();
            });

            this.OnEvent<FinalLevelGame>().Subscribe(e => {
                this.StopSounds();
            });
        }

        public void ButtonSounds() {
            SoundManager.GetInstance().PlaySound("assign", false);
        }

        public override void Setup() {
            base.Setup();
            InitSounds();
        }

        private void InitSounds() {
            this.clips = GameObject.FindObjectsOfType<BackgroundAudio>();
            for (int i = 0; i < this.clips.Length; i++) {
                var clip = this.clips[i];

                // Random.Range with int arguments excludes the maximum. The delays are
                // milliseconds, so delayMin 2000 and delayMax 5000 give a first wait from 2
                // seconds up to just under 5.
                this.EnqueueClip(i, UnityEngine.Random.Range(clip.delayMin, clip.delayMax));
            }
        }

        private void EnqueueClip(int index, int time) {
            // Stored in seconds so it can be counted down with Time.deltaTime.
            this.waitingClips.Add(new WaitingClip { index = index, time = time / 1000f });
        }

        private void StopSounds() {
            // Walks backwards because entries are removed during the loop; afterwards UpdateClips
            // has nothing left to play.
            for (int i = this.waitingClips.Count - 1; i >= 0; i--) {
                var waitingClip = this.waitingClips[i];
                var baseClip = this.clips[waitingClip.index];
                this.waitingClips.Remove(waitingClip);
                if (baseClip != null) {
                    SoundManager.GetInstance().StopSound(baseClip.audioName);
                }
            }
        }

        public void Update() {
            this.StartCoroutine(this.UpdateClips());
        }

        private System.Collections.IEnumerator UpdateClips() {
            // Waits one frame, then reads the pause state of three services; any service that
            // resolves to null counts as not paused.
            yield return null;
            var pause = uFrameKernel.Container.Resolve<PauseService>();
            var dialogue = uFrameKernel.Container.Resolve<DialogueService>();
            var tutorial = uFrameKernel.Container.Resolve<TutorialService>();
            var inPause = (pause != null && pause.IsGamePaused()) || (dialogue != null && dialogue.InPause) || (tutorial != null && tutorial.InPause);
            // resume is true only on the first frame after a pause ends, because soundPaused is
            // still set from the paused frames.
            var resume = !inPause && soundPaused;
            for (int i = 0; i < this.waitingClips.Count; i++) {
                var clip = this.waitingClips[i];
                var baseClip = this.clips[clip.index];
                // The source is used only while the pooled sound is still in the manager's playing
                // list, so a finished or recycled sound gives null.
                var audioSource = clip.currentPlaying != null && SoundManager.GetInstance().playingSounds.Contains(clip.currentPlaying) ? clip.currentPlaying.GetSource() : null;
                var soundVolume = Mathf.Clamp01(baseClip.volume);
                if (resume) {
                    if (audioSource != null) {
                        audioSource.UnPause();
                    }
                    this.soundPaused = false;
                }
                else if (inPause) {
                    if (audioSource != null) {
                        audioSource.Pause();
                    }
                    this.soundPaused = inPause;
                }
                else {
                    if (audioSource != null) {
                        if (!audioSource.loop) {
                            // Looping can be switched on from the clip settings here but is never
                            // switched off.
                            audioSource.loop = baseClip.loop;
                        }
                        if (audioSource.isPlaying) {
                            audioSource.volume = soundVolume;
                            // A clip that is still playing only gets its volume refreshed, and its
                            // countdown is left as it is.
                            continue;
                        }
                    }
                    else if (clip.time <= 0f) {
                        // Once a clip has left the playing list with its countdown at zero, the
                        // wait restarts from interval, given in milliseconds. An interval of 30000
                        // waits 30 seconds before the replay, while zero or less replays on this
                        // same frame.
                        clip.currentPlaying = null;
                        clip.time = (baseClip != null && baseClip.interval > 0 ? baseClip.interval / 1000f : 0);
                    }

                    clip.time = clip.time > 0 ? clip.time - Time.deltaTime : 0;
                    if (clip.time <= 0f) {
                        var soundManager = SoundManager.GetInstance();

                        if (audioSource != null) {
                            // A source that is still held but no longer playing is stopped by clip
                            // name before the next start.
                            soundManager.StopSound(audioSource.clip.name);
                        }

                        clip.currentPlaying = soundManager.PlaySound(baseClip.audioName, false, -1f, soundVolume);
                    }
                }
            }
        }

    }
}
