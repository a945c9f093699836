// Stand-in for Unity's AudioClip: no sound data; art placeholders (Resources) last 0 seconds.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length = 0f;

        internal AudioClip() { }

        // Length in seconds.
        public float length { get { return m_Length; } }
    }
}
