// Stand-in for Unity's script type lookup by name (prefab component types): a full name, or a simple name looked
// up among UnityEngine.Object types, the game's assemblies first, then the stand-in's own types.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class TypeResolver
    {
        private static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();
        private static Dictionary<string, Type> s_BySimpleName;
        private static int s_AssemblyCount;
        private static bool s_LoadedReferences;

        internal static Type Resolve(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type t;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(name, out t)) return t;
            }
            t = Lookup(name);
            if (t == null)
            {
                LoadReferencedAssemblies();
                t = Lookup(name);
            }
            if (t != null) lock (s_Cache) s_Cache[name] = t;
            return t;
        }

        private static Type Lookup(string name)
        {
            Assembly[] assemblies = Ordered();
            foreach (Assembly a in assemblies)
            {
                Type t = a.GetType(name, false);
                if (t != null) return t;
            }
            if (name.IndexOf('.') >= 0) return null;
            if (s_BySimpleName == null || s_AssemblyCount != assemblies.Length)
            {
                s_AssemblyCount = assemblies.Length;
                Dictionary<string, Type> map = new Dictionary<string, Type>();
                foreach (Assembly a in assemblies)
                {
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, x => x != null); }
                    foreach (Type t in types)
                    {
                        if (!typeof(Object).IsAssignableFrom(t)) continue;
                        Type known;
                        if (!map.TryGetValue(t.Name, out known) || (known.Assembly == t.Assembly && known.Namespace != null && t.Namespace == null))
                            map[t.Name] = t;
                    }
                }
                s_BySimpleName = map;
            }
            Type found;
            return s_BySimpleName.TryGetValue(name, out found) ? found : null;
        }

        // The game's assemblies (those referencing UnityEngine) first, then UnityEngine itself.
        private static Assembly[] Ordered()
        {
            Assembly engine = typeof(Object).Assembly;
            List<Assembly> game = new List<Assembly>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a == engine || a.IsDynamic) continue;
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                    if (r.Name == engine.GetName().Name) { game.Add(a); break; }
            }
            game.Add(engine);
            return game.ToArray();
        }

        private static void LoadReferencedAssemblies()
        {
            if (s_LoadedReferences) return;
            s_LoadedReferences = true;
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry == null) return;
            foreach (AssemblyName r in entry.GetReferencedAssemblies())
            {
                try { Assembly.Load(r); }
                catch (Exception) { }
            }
        }

        internal static void Reset()
        {
            lock (s_Cache) s_Cache.Clear();
            s_BySimpleName = null;
            s_AssemblyCount = 0;
        }
    }
}
