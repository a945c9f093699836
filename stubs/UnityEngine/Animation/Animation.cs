// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip: clips by name and the state of each
// (playing, speed, weight, wrap mode, layer, mixing transforms) are kept; nothing moves and play time does not advance.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length = 0f;
        [SerializeField] WrapMode m_WrapMode = WrapMode.Default;

        // Art placeholders (Resources) last 0 seconds.
        internal AnimationClip() { }

        internal float LengthInternal { get { return m_Length; } }
        internal WrapMode WrapModeInternal { get { return m_WrapMode; } }
    }

    public sealed class AnimationState
    {
        readonly AnimationClip _clip;
        readonly string _name;
        readonly List<Transform> _mixingTransforms = new List<Transform>();
        float _time;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            _clip = clip;
            _name = name;
            speed = 1f;
            wrapMode = clip.WrapModeInternal != WrapMode.Default ? clip.WrapModeInternal : owner.WrapModeInternal;
        }

        internal string Name { get { return _name; } }
        internal AnimationClip Clip { get { return _clip; } }
        internal IList<Transform> MixingTransforms { get { return _mixingTransforms; } }

        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }

        // Length of the clip in seconds.
        public float length { get { return _clip.LengthInternal; } }

        internal float time { get { return _time; } set { _time = value; } }

        // Play time as a fraction of the clip's length.
        public float normalizedTime
        {
            get { return length > 0f ? _time / length : 0f; }
            set { _time = value * length; }
        }

        // Animates this transform (and its children) with this state only.
        public void AddMixingTransform(Transform mix)
        {
            if (!_mixingTransforms.Contains(mix)) _mixingTransforms.Add(mix);
        }

        public void RemoveMixingTransform(Transform mix) { _mixingTransforms.Remove(mix); }
    }

    public sealed class Animation : Behaviour
    {
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] WrapMode m_WrapMode = WrapMode.Default;
        readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        internal WrapMode WrapModeInternal { get { return m_WrapMode; } }

        // The state of the clip of that name, or null when the component has no such clip.
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (_states.TryGetValue(name, out state)) return state;
                foreach (AnimationClip clip in m_Animations)
                {
                    if (clip != null && clip.name == name)
                    {
                        state = new AnimationState(this, clip, name);
                        _states[name] = state;
                        return state;
                    }
                }
                return null;
            }
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = this[name];
            return state != null ? state.Clip : null;
        }

        public int GetClipCount()
        {
            int count = 0;
            foreach (AnimationClip clip in m_Animations) if (clip != null) count++;
            return count;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in _states.Values) if (state.enabled) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state;
            return _states.TryGetValue(name, out state) && state.enabled;
        }

        // Plays the clip at full weight and stops the others of its layer; false when there is no such clip.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            StartState(state);
            return true;
        }

        // Fading takes no time here: the clip plays at full weight at once and the others of its layer stop.
        public void CrossFade(string animation, float fadeLength)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return;
            }
            StartState(state);
        }

        public void Stop()
        {
            foreach (AnimationState state in _states.Values) StopState(state);
        }

        public void Stop(string name)
        {
            AnimationState state;
            if (_states.TryGetValue(name, out state)) StopState(state);
        }

        void StartState(AnimationState state)
        {
            foreach (AnimationState other in _states.Values)
                if (other != state && other.layer == state.layer && other.enabled) StopState(other);
            if (!state.enabled) state.time = 0f;
            state.enabled = true;
            state.weight = 1f;
        }

        static void StopState(AnimationState state)
        {
            state.enabled = false;
            state.time = 0f;
        }
    }
}
