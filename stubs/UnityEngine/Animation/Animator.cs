// Stand-in for Unity's Animator: the parameters and triggers the scripts set are kept; no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly HashSet<string> _triggers = new HashSet<string>();

        public void SetBool(string name, bool value) { _bools[name] = value; }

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
