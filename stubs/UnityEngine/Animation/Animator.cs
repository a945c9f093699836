// Stand-in for Unity's Animator: the parameters and triggers the scripts set are kept. No clip is played; of the
// animator controller only what scripts rely on is kept (m_States in the prefab): states entered when a bool parameter
// takes a value, whose clip lasts Length seconds (unscaled time, as UI animators run) and ends with an animation event
// (a method of the components on the animator's object, called by name as Unity's animation events are).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // One state of the controller: entered when Parameter becomes Value; Event (may be empty) at the end of its clip.
        [Serializable]
        internal class StateStandIn
        {
            public string Parameter;
            public bool Value;
            public float Length;
            public string Event;
        }

        [SerializeField] List<StateStandIn> m_States = new List<StateStandIn>();

        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly HashSet<string> _triggers = new HashSet<string>();

        public void SetBool(string name, bool value)
        {
            bool old;
            bool changed = !_bools.TryGetValue(name, out old) || old != value;
            _bools[name] = value;
            if (!changed) return;
            foreach (StateStandIn state in m_States)
            {
                if (state.Parameter != name || state.Value != value || string.IsNullOrEmpty(state.Event)) continue;
                StateStandIn entered = state;
                Runtime.ScheduleUnscaled(this, () => EndOfClip(entered), state.Length);
            }
        }

        // The clip of a state ran out: its event fires if the animator is still in that state.
        void EndOfClip(StateStandIn state)
        {
            bool current;
            if (!_bools.TryGetValue(state.Parameter, out current) || current != state.Value) return;
            foreach (Component c in gameObject.GetComponents<Component>())
            {
                if (!(c is MonoBehaviour)) continue;
                MethodInfo method = c.GetType().GetMethod(state.Event, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method != null) method.Invoke(c, null);
            }
        }

        // Also tells whether a trigger of that name is set, as Unity's GetBool does for trigger parameters.
        public bool GetBool(string name)
        {
            bool value;
            if (_bools.TryGetValue(name, out value)) return value;
            return _triggers.Contains(name);
        }

        // With no state machine to consume it, a trigger stays set until ResetTrigger.
        public void SetTrigger(string name) { _triggers.Add(name); }

        public void ResetTrigger(string name) { _triggers.Remove(name); }
    }
}
