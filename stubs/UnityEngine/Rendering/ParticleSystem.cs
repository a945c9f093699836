// Stand-in for Unity's ParticleSystem: whether it plays and whether it emits are kept; no particles are simulated or drawn.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] bool m_EmissionEnabled = true;
        bool _playing;

        // A view of the system's emission settings: changing a copy changes the system, as in Unity.
        public struct EmissionModule
        {
            readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) { _system = system; }

            public bool enabled
            {
                get { return _system.m_EmissionEnabled; }
                set { _system.m_EmissionEnabled = value; }
            }
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPlaying { get { return _playing; } }

        // Play, Stop and Clear act on the child particle systems too unless told otherwise, as in Unity.
        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps._playing = true;
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in Systems(true)) ps._playing = false;
        }

        // Removes the live particles: none are simulated here, so there is nothing to remove.
        public void Clear() { }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
        }
    }
}
