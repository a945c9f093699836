// Stand-in for Unity's AudioSource: settings and play state are kept; nothing is heard.
// A source counts as playing from Play until Stop or Pause (clip lengths are not timed: placeholder clips have none).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_MaxDistance = 500f;
        bool _playing;
        bool _paused;
        AudioClip _lastOneShot;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }

        public bool isPlaying { get { return _playing && !_paused; } }

        // Plays the clip from its start; with no clip there is nothing to play.
        public void Play()
        {
            _playing = m_Clip != null;
            _paused = false;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause() { if (_playing) _paused = true; }

        public void UnPause() { _paused = false; }

        // Plays a clip over whatever the source plays, without changing its clip or play state.
        public void PlayOneShot(AudioClip clip) { _lastOneShot = clip; }

        /// <summary>
        /// PlayOneShot only stores its clip here, each replacing the last; Unity plays them all.
        /// </summary>
        internal AudioClip LastOneShot { get { return _lastOneShot; } }
    }
}
