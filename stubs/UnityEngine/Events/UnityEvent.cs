// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners and the
// persistent calls wired in prefabs (XML <call> entries; copied by Instantiate, not removed by RemoveAllListeners).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // One call wired in a prefab: a method (by name) on a target object, with an optional fixed argument.
    internal sealed class PersistentCall
    {
        public Object Target;
        public string MethodName;
        public string Argument;          // null: no fixed argument (the event's own argument is passed, if any)

        private Type _boundType;
        private MethodInfo _method;
        private object[] _fixedArgs;
        private bool _dynamic;

        public PersistentCall Clone() { return new PersistentCall { Target = Target, MethodName = MethodName, Argument = Argument }; }

        public void Invoke(object[] eventArgs)
        {
            if (Target == null) return;
            Type type = Target.GetType();
            if (_boundType != type && !Bind(type, eventArgs)) return;
            object[] args = _dynamic ? eventArgs : _fixedArgs;
            try
            {
                _method.Invoke(Target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private bool Bind(Type type, object[] eventArgs)
        {
            MethodInfo zero = null, fixedOne = null, dynamicOne = null;
            object fixedValue = null;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != MethodName || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) { if (zero == null) zero = m; continue; }
                    if (ps.Length != 1) continue;
                    Type pt = ps[0].ParameterType;
                    if (Argument == null && eventArgs.Length == 1 && dynamicOne == null
                        && (eventArgs[0] == null ? !pt.IsValueType : pt.IsInstanceOfType(eventArgs[0])))
                    {
                        dynamicOne = m;
                        continue;
                    }
                    if (fixedOne == null && TryConvert(pt, out fixedValue)) fixedOne = m;
                }
            }
            _boundType = type;
            bool wantsArgument = !string.IsNullOrEmpty(Argument);
            if (wantsArgument && fixedOne != null) { _method = fixedOne; _fixedArgs = new[] { fixedValue }; _dynamic = false; }
            else if (zero != null) { _method = zero; _fixedArgs = new object[0]; _dynamic = false; }
            else if (dynamicOne != null) { _method = dynamicOne; _dynamic = true; }
            else if (fixedOne != null) { _method = fixedOne; _fixedArgs = new[] { fixedValue }; _dynamic = false; }
            else
            {
                _boundType = null;
                Debug.LogError("UnityEvent persistent call: no method '" + MethodName + "' on " + type.FullName + " fitting the call");
                return false;
            }
            return true;
        }

        private bool TryConvert(Type pt, out object value)
        {
            value = null;
            string s = Argument ?? "";
            if (pt == typeof(string)) { value = s; return true; }
            if (pt == typeof(Object) || typeof(Object).IsAssignableFrom(pt)) { value = null; return s.Length == 0; }
            try
            {
                if (pt == typeof(bool)) { value = s.Length == 0 ? false : bool.Parse(s.Trim()); return true; }
                if (pt.IsEnum) { value = s.Length == 0 ? Enum.ToObject(pt, 0) : Enum.Parse(pt, s.Trim()); return true; }
                if (pt == typeof(int) || pt == typeof(float) || pt == typeof(double) || pt == typeof(long))
                {
                    value = Convert.ChangeType(s.Length == 0 ? "0" : s.Trim(), pt, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (FormatException) { }
            catch (ArgumentException) { }
            catch (OverflowException) { }
            return false;
        }
    }

    public abstract class UnityEventBase
    {
        internal readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(PersistentCall call) { m_PersistentCalls.Add(call); }

        internal void CopyPersistentCallsFrom(UnityEventBase source, Func<Object, Object> remap)
        {
            m_PersistentCalls.Clear();
            foreach (PersistentCall c in source.m_PersistentCalls)
            {
                PersistentCall copy = c.Clone();
                copy.Target = remap(c.Target);
                m_PersistentCalls.Add(copy);
            }
        }

        internal void InvokePersistent(object[] args)
        {
            if (m_PersistentCalls.Count == 0) return;
            foreach (PersistentCall c in m_PersistentCalls.ToArray()) c.Invoke(args);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private static readonly object[] s_NoArgs = new object[0];
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistent(s_NoArgs);
            foreach (UnityAction call in _listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in _listeners.ToArray()) call(arg0);
        }
    }
}
