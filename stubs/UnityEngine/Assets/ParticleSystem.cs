// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer (the engine is not available here; nothing is drawn).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool playing;
        private bool emitting = true;

        public bool isPlaying { get { return playing; } }
        /// <summary>
        /// Always 0 here, unlike Unity, which counts the live particles.
        /// </summary>
        public int particleCount { get { return 0; } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled
            {
                get { return ps.emitting; }
                set { ps.emitting = value; }
            }
        }

        private void Each(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(ps);
            }
        }

        public void Play(bool withChildren = true)
        {
            Each(withChildren, ps => ps.playing = true);
        }

        public void Stop(bool withChildren = true)
        {
            Each(withChildren, ps => ps.playing = false);
        }

        public void Clear(bool withChildren = true)
        {
        }

        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            // Only stops playing, whereas Unity advances the system by t seconds and leaves it
            // paused.
            Each(withChildren, ps => ps.playing = false);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
