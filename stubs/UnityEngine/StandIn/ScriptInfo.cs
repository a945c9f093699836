// Stand-in for Unity's script message lookup: per script type, the life-cycle methods (private or public,
// declared on the type or its bases) found once by reflection and bound as fast delegates.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class ScriptInfo
    {
        private static readonly ConcurrentDictionary<Type, ScriptInfo> s_Cache = new ConcurrentDictionary<Type, ScriptInfo>();

        public Action<object> Awake;
        public Action<object> OnEnable;
        public Func<object, object> Start;
        public Action<object> Update;
        public Action<object> LateUpdate;
        public Action<object> OnDisable;
        public Action<object> OnDestroy;
        public Action<object> OnRectTransformDimensionsChange;
        public Action<object> OnApplicationQuit;
        public Action<object, bool> OnApplicationFocus;

        public static ScriptInfo Get(Type type) { return s_Cache.GetOrAdd(type, Build); }

        private static ScriptInfo Build(Type type)
        {
            Type stop = typeof(MonoBehaviour).IsAssignableFrom(type) ? typeof(MonoBehaviour)
                : typeof(ScriptableObject).IsAssignableFrom(type) ? typeof(ScriptableObject) : typeof(Object);
            ScriptInfo info = new ScriptInfo();
            info.Awake = Action(type, stop, "Awake");
            info.OnEnable = Action(type, stop, "OnEnable");
            info.Update = Action(type, stop, "Update");
            info.LateUpdate = Action(type, stop, "LateUpdate");
            info.OnDisable = Action(type, stop, "OnDisable");
            info.OnDestroy = Action(type, stop, "OnDestroy");
            info.OnRectTransformDimensionsChange = Action(type, stop, "OnRectTransformDimensionsChange");
            info.OnApplicationQuit = Action(type, stop, "OnApplicationQuit");
            MethodInfo start = Find(type, stop, "Start", Type.EmptyTypes);
            if (start != null)
                info.Start = (Func<object, object>)typeof(ScriptInfo).GetMethod(start.ReturnType == typeof(void) ? "WrapStartVoid" : "WrapStartValue", BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(start.DeclaringType).Invoke(null, new object[] { start });
            MethodInfo focus = Find(type, stop, "OnApplicationFocus", new[] { typeof(bool) });
            if (focus != null)
                info.OnApplicationFocus = (Action<object, bool>)typeof(ScriptInfo).GetMethod("WrapBool", BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(focus.DeclaringType).Invoke(null, new object[] { focus });
            return info;
        }

        private static MethodInfo Find(Type type, Type stop, string name, Type[] parameters)
        {
            for (Type t = type; t != null && t != stop; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        private static Action<object> Action(Type type, Type stop, string name)
        {
            MethodInfo m = Find(type, stop, name, Type.EmptyTypes);
            if (m == null) return null;
            string wrapper = m.ReturnType == typeof(void) ? "WrapVoid" : "WrapValue";
            return (Action<object>)typeof(ScriptInfo).GetMethod(wrapper, BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(m.DeclaringType).Invoke(null, new object[] { m });
        }

        private static Action<object> WrapVoid<T>(MethodInfo m)
        {
            Action<T> d = (Action<T>)m.CreateDelegate(typeof(Action<T>));
            return o => d((T)o);
        }

        private static Action<object> WrapValue<T>(MethodInfo m)
        {
            return o => m.Invoke(o, null);
        }

        private static Func<object, object> WrapStartVoid<T>(MethodInfo m)
        {
            Action<T> d = (Action<T>)m.CreateDelegate(typeof(Action<T>));
            return o => { d((T)o); return null; };
        }

        private static Func<object, object> WrapStartValue<T>(MethodInfo m)
        {
            return o => m.Invoke(o, null);
        }

        private static Action<object, bool> WrapBool<T>(MethodInfo m)
        {
            if (m.ReturnType != typeof(void)) return (o, b) => m.Invoke(o, new object[] { b });
            Action<T, bool> d = (Action<T, bool>)m.CreateDelegate(typeof(Action<T, bool>));
            return (o, b) => d((T)o, b);
        }
    }
}
