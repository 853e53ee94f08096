// Stand-in for UnityEngine.ParticleSystem: holds the module settings written through its modules; no particles are simulated.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public int burstCount { get { return system.burstCount; } set { system.burstCount = value; } }
        }

        private MinMaxGradient startColor = Color.white;
        private int burstCount;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        /// <summary>
        /// Changes only through Play and Stop here; in Unity, particles are emitted and a finished
        /// system stops playing by itself.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
