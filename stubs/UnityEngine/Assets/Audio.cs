// Stand-in for Unity's AudioClip, AudioSource and AudioListener (the engine is not available here; nothing is heard).
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>
        /// The stream argument is ignored here, whereas Unity uses it to choose whether the clip's
        /// data is streamed.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        private float[] pcm;

        /// <summary>
        /// Samples past the clip end stay zero here; Unity wraps the read round to the start of the
        /// clip.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            System.Array.Clear(data, 0, data.Length);
            int from = offsetSamples * channels;
            if (pcm != null && from < pcm.Length)
            {
                System.Array.Copy(pcm, from, data, 0, System.Math.Min(data.Length, pcm.Length - from));
            }
            return true;
        }

        /// <summary>
        /// Data that runs past the clip end is dropped here; Unity wraps the write round to the
        /// start of the clip.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            pcm = pcm ?? new float[samples * channels];
            int from = offsetSamples * channels;
            System.Array.Copy(data, 0, pcm, from, System.Math.Max(0, System.Math.Min(data.Length, pcm.Length - from)));
            return true;
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float played;
        private float clock;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool mute;
        public AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying
        {
            get
            {
                Advance();
                return playing && !paused;
            }
        }

        // Playback runs on unscaled time, held while paused or while AudioListener.pause is set.
        private void Advance()
        {
            float now = Time.realtimeSinceStartup;
            if (playing && !paused && !AudioListener.pause)
            {
                played += now - clock;
                if (!loop && (clip == null || played >= clip.length))
                {
                    playing = false;
                }
            }
            clock = now;
        }

        public void Play()
        {
            Advance();
            playing = clip != null;
            paused = false;
            played = 0f;
            Log("play", playing);
        }

        public void Stop()
        {
            Advance();
            Log("stop", playing);
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            Advance();
            Log("pause", playing && !paused);
            paused = true;
        }

        public void UnPause()
        {
            Advance();
            Log("unpause", playing && paused);
            paused = false;
        }

        // Stand-in only: what would be heard, one line per change.
        private void Log(string what, bool changed)
        {
            if (changed)
            {
                Debug.Log("audio " + what + " " + (clip != null ? clip.name : "null") + (what == "play" ? " volume=" + volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + (loop ? " loop" : "") + (outputAudioMixerGroup != null ? " " + outputAudioMixerGroup.name : "") : ""));
            }
        }
    }
}
