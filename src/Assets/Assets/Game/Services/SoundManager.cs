/*
 * Plays pooled audio for the scene through one long-lived singleton that keeps a pool of clones of
 * a template AudioPoolable and hands them out for background music, sound effects and mixer test
 * sounds. PlaySound fetches a clone, sets its clip from _clips by name and starts it, recording
 * the clone in playingSounds and, when a timeout is given, in timeouts. Update is where music
 * tracks are picked and started and where sounds are retired: it chooses a random track when the
 * music source is idle, counts down timeouts, and passes stopped or expired clones to
 * poolManager.Remove. All of this waits while the pause, dialogue or tutorial service reports a
 * pause.
 */
using System;
using System.Collections.Generic;
using Game;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.Audio;

using System.Linq;
using Game.Classes;
using Game.Classes.Pool;
using Game.Components;

namespace Game.Services
{
/// <summary>
/// Класс контроллер звука.
/// </summary>
public class SoundManager : MonoBehaviour
    {
        #region Объявление переменных

        /// <summary>
        /// Clips that GetClipByName searches by clip name; playlist entries and names passed to
        /// PlaySound must match a clip name here.
        /// </summary>
        public AudioClip[] _clips;
        public AudioMixerGroup footStepsMixer;
        public AudioMixerGroup sfxMixer;
        public AudioMixerGroup musicMixer;
        public AudioMixerGroup testMixer;
        public AudioMixerGroup testSoundMixer;
        /// <summary>
        /// Single live manager, set by Awake of the first SoundManager to wake, and used both by
        /// GetInstance and by Awake to destroy later copies.
        /// </summary>
        private static SoundManager Instance;
        /// <summary>
        /// Template for the pool, registered with poolManager in Awake and then deactivated; every
        /// Fetch uses its name as the pool key.
        /// </summary>
        public AudioPoolable original;
        /// <summary>
        /// Clone reserved for background music, fetched on the first PlayMusic call and never added
        /// to playingSounds or timeouts, so Update's cleanup loops leave it alone.
        /// </summary>
        public AudioPoolable musicTrack;
        public PoolManager<AudioPoolable> poolManager;
        /// <summary>
        /// Current playlist; Update picks a random index into it whenever the music source is not
        /// playing.
        /// </summary>
        public string[] tracks = new string[] { }; //Пути до музыкальных файлов
        /// <summary>
        /// Per-track volumes matched to tracks by index; when non-empty it needs an entry for every
        /// index of tracks.
        /// </summary>
        public float[] volume = new float[] { }; //Значения громкости.

        /// <summary>
        /// Clones started by PlaySound; Update removes each one whose source is no longer playing.
        /// </summary>
        public List<AudioPoolable> playingSounds = new List<AudioPoolable>();
        /// <summary>
        /// Seconds left for clones started with a positive timeout; Update counts them down and
        /// stops the clone once the value drops below zero.
        /// </summary>
        public Dictionary<AudioPoolable, float> timeouts = new Dictionary<AudioPoolable, float>();
        #endregion

        /// <summary>
        /// Plays the clip named "test" on a pooled clone to preview a volume; mixerParameter
        /// chooses whether the current sfx or music volume is copied onto the test mixer and the
        /// clone routed through that group. Any other value, including the empty default, leaves
        /// the clone's previous mixer group. The clone is not tracked in playingSounds or timeouts.
        /// </summary>
        public void PlayTestSound(float volume, string mixerParameter = "")
        {
            AudioPoolable abstractAudioChild = poolManager.Fetch(original.name);
            AudioSource source = abstractAudioChild != null ? abstractAudioChild.GetSource() : null;

            if (source != null)
            {
                if (mixerParameter == "TestSoundVolume")
                {
                    // Reads the sfx group's exposed volume and writes it to the test parameter so
                    // the preview matches the current effects level.
                    testSoundMixer.audioMixer.SetFloat(mixerParameter, mixerVolume(sfxMixer));
                    source.outputAudioMixerGroup = sfxMixer;
                }
                else if (mixerParameter == "TestMusicVolume")
                {
                    testMixer.audioMixer.SetFloat(mixerParameter, mixerVolume(musicMixer));
                    source.outputAudioMixerGroup = musicMixer;
                }

                source.clip = GetClipByName("test");
                source.loop = false;
                source.volume = volume > -1 ? volume : source.volume;
                source.Play();
            }
        }

        /// <summary>
        /// Reads the exposed parameter named after the group plus "Volume", e.g. a group named
        /// Music reads "MusicVolume".
        /// </summary>
        private float mixerVolume(AudioMixerGroup mixer, float defaultValue = 0)
        {
            float tempValue;
            mixer.audioMixer.GetFloat(mixer.name + "Volume", out tempValue);
            return tempValue;
        }

        /// <summary>
        /// Returns the singleton, creating it on first use from the prefab at Resources path
        /// "Services/SoundManager".
        /// </summary>
        public static SoundManager GetInstance()
        {
            if (Instance == null)
            {
                Instance = (Instantiate(Resources.Load("Services/SoundManager")) as GameObject).GetComponent<SoundManager>();
            }

            return Instance;
        }

        /// <summary>
        /// Keeps one manager alive across scene loads: a later copy destroys its own GameObject,
        /// while the first builds the pool before any Play call can Fetch from it.
        /// </summary>
        public void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
                DontDestroyOnLoad(this);
                poolManager = new PoolManager<AudioPoolable>(PopulateFunction, DestroyFunction);
                poolManager.Create(original);

                // The template stays inactive so it never plays itself; PopulateFunction activates
                // each clone it makes.
                original.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Управляет запуском фоновой музыки.
        /// </summary>
        /// <param name="tracks">Массив путей до музыкальных файлов.</param>
        /// <param name="volume">Массив громкостей для каждого музыкального файла.</param>
        public void PlayMusic(string[] tracks, float[] volume)
        {
            // The first call only reserves and routes the music clone and plays nothing; Update
            // starts a track once it sees the source idle.
            if (musicTrack == null)
            {
                musicTrack = poolManager.Fetch(original.name);
                AudioSource source = musicTrack.GetSource();
                source.outputAudioMixerGroup = musicMixer;
            }
            else
            {
                // On later calls, if any requested track is missing from the current playlist the
                // music stops so the next Update picks from the new list; e.g. current {a,b} and
                // new {b,c} stops, while new {a} keeps the playing track.
                for (int i = 0; i < tracks.Length; i++)
                {
                    if (Array.IndexOf(this.tracks, tracks[i]) <= -1)
                    {
                        StopMusic();
                    }
                }
            }
            
            // The new lists replace the old ones even when music keeps playing, so the next random
            // pick uses them.
            this.tracks = tracks;
            this.volume = volume;
        }

        /// <summary>
        /// Stopping leaves the source idle, so when tracks is not empty Update starts another
        /// random track on the next unpaused frame.
        /// </summary>
        public void StopMusic()
        {
            if (musicTrack != null)
            {
                musicTrack.GetSource().Stop();
            }
        }

        /// <summary>
        /// Pauses and also mutes the music clone; UnPauseMusic reverses both.
        /// </summary>
        public void PauseMusic()
        {
            AudioSource source = musicTrack != null ? musicTrack.GetSource() : null;
            if (source != null)
            {
                source.Pause();
                source.mute = true;
            }
        }

        public void UnPauseMusic()
        {
            AudioSource source = musicTrack != null ? musicTrack.GetSource() : null;
            if (source != null)
            {
                source.UnPause();
                source.mute = false;
            }
        }

        /// <summary>
        /// Управляет запуском звуковых эффектов.
        /// </summary>
        /// <param name="position">Позиция источника звука в пространстве.</param>
        /// <param name="name">Имя звукового файла.</param>
        /// <param name="isLoop">Задает режим цикличности для звука.</param>
        public AudioPoolable PlaySound(Vector3 position, string name, bool isLoop = false, float timeout = -1, float volume = -1)
        {
            // Fetches a clone from the pool; if none comes back nothing is tracked or played and
            // null is returned. A timeout above zero registers the clone in timeouts, where Update
            // stops it after that many unpaused seconds.
            AudioPoolable abstractAudioChild = poolManager.Fetch(original.name);
         
            if (abstractAudioChild != null)
            {
                abstractAudioChild.transform.position = position;
                if (timeout > 0)
                {
                    timeouts.Add(abstractAudioChild, timeout);
                }
                playingSounds.Add(abstractAudioChild);
            }

            AudioSource source = abstractAudioChild != null ? abstractAudioChild.GetSource() : null;
            if (source != null)
            {
                source.clip = GetClipByName(name);
                source.outputAudioMixerGroup = sfxMixer;
                source.loop = isLoop;
                // A volume of -1 or less keeps whatever volume the pooled source already has; e.g.
                // -1 keeps it while 0.5 sets half volume.
                source.volume = volume > -1 ? volume : source.volume;
                source.Play();
            }
            
            return abstractAudioChild;
        }

        public AudioPoolable PlaySound(string name, bool isLoop = false, float timeout = -1, float volume = -1)
        {
            // Same as the positional overload, but the clone is placed at the world origin.
            AudioPoolable abstractAudioChild = poolManager.Fetch(original.name);

            if (abstractAudioChild != null)
            {
                abstractAudioChild.transform.position = Vector3.zero;
                if (timeout > 0)
                {
                    timeouts.Add(abstractAudioChild, timeout);
                }
                playingSounds.Add(abstractAudioChild);
            }

            AudioSource source = abstractAudioChild != null ? abstractAudioChild.GetSource() : null;
            if (source != null)
            {
                source.clip = GetClipByName(name);
                source.outputAudioMixerGroup = sfxMixer;
                source.loop = isLoop;
                source.volume = volume > -1 ? volume : source.volume;
                source.Play();
            }

            return abstractAudioChild;
        }

        public void PauseSound(AudioSource source)
        {
            source.Pause();
        }

        public void UnPauseSound(AudioSource source)
        {
            source.UnPause();
        }

        public void StopSound(string name)
        {
            // Stops every tracked clone whose current clip has the given name, not only the first;
            // after a removal i is stepped back so the element that shifted into slot i is still
            // checked.
            for (int i = 0; i < playingSounds.Count; i++)
            {
                AudioPoolable sound = playingSounds[i];
                AudioSource source =  sound.GetSource ();
                if(source != null && source.clip != null && source.clip.name == name)
                {
                    source.Stop();
                    if (playingSounds.Contains(sound))
                    {
                        playingSounds.Remove(sound);
                        i--;
                    }
                    poolManager.Remove(sound);
                }
            }
        }

        /// <summary>
        /// Linear search returning the first clip whose name matches exactly, or null; a null clip
        /// leaves the source with nothing to play.
        /// </summary>
        public AudioClip GetClipByName(string name)
        {
            for (int i = 0; i < _clips.Length; i++)
            {
                if (_clips[i].name == name)
                {
                    return _clips[i];
                }
            }
            return null;
        }
        #region Обновление состояний звуков

        public void Update()
        {
            // A pause from any of the three services freezes music selection, timeout countdown
            // and cleanup for this frame; a service resolved as null counts as not paused.
            PauseService pauseService = uFrameKernel.Container.Resolve<PauseService>();
            DialogueService dialogueService = uFrameKernel.Container.Resolve<DialogueService>();
            TutorialService tutorialService = uFrameKernel.Container.Resolve<TutorialService>();
            bool pause = (pauseService != null && pauseService.IsGamePaused()) || (dialogueService != null && dialogueService.InPause) || (tutorialService != null && tutorialService.InPause);
            AudioSource musicTrackSource = musicTrack != null ? musicTrack.GetSource() : null;
            if (tracks.Length > 0 && musicTrackSource != null && !musicTrackSource.isPlaying && !pause)
            {
                // Random.Range with int arguments excludes the upper bound, so for three tracks it
                // returns 0, 1 or 2, and the same index picks the volume.
                int random = UnityEngine.Random.Range(0, tracks.Length);
                musicTrackSource.clip = GetClipByName(tracks[random]);
                // A null or empty volume array falls back to full volume 1.
                musicTrackSource.volume = volume == null || volume.Length <= 0 ? 1 : volume[random];
                musicTrackSource.Play();
            }
            
            // Iterates over a copy of the keys because expired entries are removed from timeouts
            // inside the loop.
            List<AudioPoolable> keys = new List<AudioPoolable>(timeouts.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                AudioPoolable key = keys[i];
                var source = key.GetSource();
                if(!pause){
                    timeouts[key] = timeouts[key] -= Time.deltaTime;
                }
                // Expired clones are stopped and dropped from both collections; e.g. a 2-second
                // timeout at 60 frames per second goes below zero after about 121 unpaused frames.
                if (timeouts[key] < 0 && source != null && !pause)
                {
                    source.Stop();
                    timeouts.Remove(key);
                    if (playingSounds.Count > 0 && playingSounds.Contains(key))
                    {
                        playingSounds.Remove(key);
                    }
                    poolManager.Remove(key);
                }
            }

            // Retires clones whose source is no longer playing, such as non-looping clips that
            // reached their end; j is stepped back after each removal so the next element is not
            // skipped.
            for (int j = 0; j < playingSounds.Count; j++)
            {
                AudioPoolable key = playingSounds[j];
                AudioSource source = key != null ? key.GetSource() : null;

                if (source != null && source.isPlaying == false && !pause)
                {
                    source.Stop();
                    playingSounds.Remove(key);
                    j--;
                    //Пул перегенерации звука.
                    poolManager.Remove(key);
                }
            }
        }
        #endregion

        #region Методы класса

        #region PoolManager

        /// <summary>
        /// Destroy callback for poolManager: deletes the clone's whole GameObject.
        /// </summary>
        private void DestroyFunction(AudioPoolable entity)
        {
            Destroy(entity.gameObject);
        }

        /// <summary>
        /// Populate callback for poolManager: clones the template, activates the clone and gives it
        /// the template's name so Fetch(original.name) finds it. Clones go under the template's
        /// parent, or, for a template with no parent, under this manager's child of the same name;
        /// Transform.Find returns null when no such child exists, which leaves the clone at scene
        /// root.
        /// </summary>
        private AudioPoolable PopulateFunction(AudioPoolable original)
        {
            GameObject entityGameObject = Instantiate(original.gameObject);
            entityGameObject.SetActive(true);
            entityGameObject.name = original.name;
            entityGameObject.transform.SetParent(original.transform.parent == null ? transform.Find(entityGameObject.name) : original.transform.parent);
            return entityGameObject.GetComponent<AudioPoolable>();
        }
        #endregion
        #endregion
    }
}
