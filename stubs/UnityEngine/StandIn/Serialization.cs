// Stand-in for Unity's serialization rules, shared by Instantiate and the prefab loader: which fields are
// serialized (public or [SerializeField], not [NonSerialized], not static/const/readonly, no delegates) and which
// values are copied by value. For the stand-in's own classes (the engine's built-in components) the state kept in
// auto-properties counts as serialized too, as Unity serializes its built-in components' properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.StandIn
{
    internal static class Serialization
    {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> s_PlainStruct = new ConcurrentDictionary<Type, bool>();
        private static readonly Assembly s_StandIn = typeof(Object).Assembly;

        internal static bool IsStandInType(Type t) { return t.Assembly == s_StandIn; }

        // Engine base classes whose state is handled by the stand-in itself, not copied field by field.
        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject)
                || t == typeof(object) || t == typeof(ValueType);
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            return s_Fields.GetOrAdd(type, t =>
            {
                List<FieldInfo> list = new List<FieldInfo>();
                Stack<Type> chain = new Stack<Type>();
                for (Type c = t; c != null && !IsEngineBase(c); c = c.BaseType) chain.Push(c);
                while (chain.Count > 0)
                {
                    Type c = chain.Pop();
                    foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerializedField(f)) list.Add(f);
                }
                return list.ToArray();
            });
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
            if (IsStandInType(f.DeclaringType)) return marked || f.Name.EndsWith(">k__BackingField", StringComparison.Ordinal);
            return marked && !f.IsInitOnly;
        }

        // A struct holding only numbers, enums and such structs: copied by plain assignment.
        internal static bool IsPlainStruct(Type t)
        {
            if (!t.IsValueType) return false;
            return s_PlainStruct.GetOrAdd(t, type =>
            {
                if (type.IsPrimitive || type.IsEnum) return true;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (ft == type) continue;
                    if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && IsPlainStruct(ft)))) return false;
                }
                return true;
            });
        }

        private static bool IsSystemAssembly(Assembly a)
        {
            string n = a.GetName().Name;
            return n == "mscorlib" || n == "netstandard" || n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal);
        }

        // A plain (non-Object) class whose instances are copied by value.
        internal static bool IsByValueClass(Type t)
        {
            if (t.IsValueType || t.IsAbstract || t.IsInterface || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (IsStandInType(t)) return true;
#pragma warning disable SYSLIB0050 // [Serializable] is what Unity's serializer looks for
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemAssembly(t.Assembly);
#pragma warning restore SYSLIB0050
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        internal static bool IsUnityEvent(Type t) { return typeof(UnityEventBase).IsAssignableFrom(t); }
    }
}
