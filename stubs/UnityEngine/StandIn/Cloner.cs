// Stand-in for Unity's Instantiate: clones a GameObject tree with every component and its serialized fields,
// references into the cloned tree remapped to the clones; then places it and runs Awake/OnEnable if it is live.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.StandIn
{
    internal sealed class Cloner
    {
        private static readonly object NoCopy = new object();

        private readonly Dictionary<Object, Object> _objects = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<object, object> _plain = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        private readonly List<KeyValuePair<Component, Component>> _components = new List<KeyValuePair<Component, Component>>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Cloner cloner = new Cloner();
            GameObject srcGO = original as GameObject;
            if (srcGO == null && original is Component) srcGO = ((Component)original).m_GameObject;
            if (srcGO != null)
            {
                GameObject clone = cloner.CloneTree(srcGO, parent, worldPositionStays, hasPose, position, rotation);
                return ReferenceEquals(original, srcGO) ? clone : cloner.Remap((Component)original);
            }
            ScriptableObject so = original as ScriptableObject;
            if (so != null)
            {
                ScriptableObject copy = Runtime.CreateScriptableObject(so.GetType());
                cloner._objects[so] = copy;
                cloner.CopyFields(so, copy, so.GetType());
                copy.m_Name = so.m_Name + "(Clone)";
                Runtime.AwakeScriptableObject(copy);
                return copy;
            }
            return CloneArt(original);
        }

        // Other objects (materials, meshes, textures...): their copy constructor if they have one, else a field copy
        // with their own collections duplicated.
        private static Object CloneArt(Object original)
        {
            Type t = original.GetType();
            ConstructorInfo copyCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { t }, null);
            Object clone;
            if (copyCtor != null)
            {
                clone = (Object)copyCtor.Invoke(new object[] { original });
            }
            else
            {
                clone = original.ShallowClone();
                clone.RenewInstanceID();
                clone.m_DestroyQueued = false;
                for (Type c = t; c != null && c != typeof(Object); c = c.BaseType)
                {
                    foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(clone);
                        if (v == null || v is string) continue;
                        Array a = v as Array;
                        if (a != null) { f.SetValue(clone, a.Clone()); continue; }
                        Type vt = v.GetType();
                        if ((v is IList || v is IDictionary || (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(HashSet<>))) && vt.IsGenericType)
                        {
                            try { f.SetValue(clone, Activator.CreateInstance(vt, v)); }
                            catch (MissingMethodException) { }
                        }
                    }
                }
            }
            clone.m_Name = original.m_Name + "(Clone)";
            return clone;
        }

        private GameObject CloneTree(GameObject src, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            GameObject clone = CloneStructure(src);
            clone.m_Name = src.m_Name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in _components)
                CopyFields(pair.Key, pair.Value, pair.Key.GetType());

            Transform ct = clone.m_Transform, st = src.m_Transform;
            if (parent == null)
            {
                Transform.SetSceneRecursive(ct, Runtime.ActiveScene);
                Runtime.AddRoot(clone);
                if (hasPose) { ct.rotation = rotation; ct.position = position; }
                else if (st.m_Parent != null) { ct.rotation = st.rotation; ct.position = st.position; }
            }
            else
            {
                ct.AttachTo(parent);
                if (hasPose)
                {
                    ct.rotation = rotation;
                    ct.position = position;
                }
                else if (worldPositionStays)
                {
                    ct.rotation = st.rotation;
                    ct.position = st.position;
                    Vector3 ws = st.lossyScale, ps = parent.lossyScale;
                    ct.m_LocalScale = new Vector3(ps.x == 0f ? 0f : ws.x / ps.x, ps.y == 0f ? 0f : ws.y / ps.y, ps.z == 0f ? 0f : ws.z / ps.z);
                }
            }
            if (clone.IsLive) Runtime.ActivateTree(clone);
            return clone;
        }

        private GameObject CloneStructure(GameObject src)
        {
            GameObject dst = GameObject.CreateDetached(src.m_Name);
            dst.m_Layer = src.m_Layer;
            dst.m_Tag = src.m_Tag;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            _objects[src] = dst;

            Transform st = src.m_Transform;
            RectTransform srt = st as RectTransform;
            if (srt != null)
            {
                RectTransform drt = Runtime.EnsureRectTransform(dst);
                drt.m_AnchorMin = srt.m_AnchorMin;
                drt.m_AnchorMax = srt.m_AnchorMax;
                drt.m_AnchoredPosition = srt.m_AnchoredPosition;
                drt.m_SizeDelta = srt.m_SizeDelta;
                drt.m_Pivot = srt.m_Pivot;
            }
            Transform dt = dst.m_Transform;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            _objects[st] = dt;

            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = Runtime.CreateComponentInstance(dst, c.GetType());
                if (copy == null) continue;
                dst.m_Components.Add(copy);
                MonoBehaviour mb = copy as MonoBehaviour;
                if (mb != null) mb.m_Info = ScriptInfo.Get(copy.GetType());
                Behaviour b = copy as Behaviour;
                if (b != null) b.m_Enabled = ((Behaviour)c).m_Enabled;
                _objects[c] = copy;
                _components.Add(new KeyValuePair<Component, Component>(c, copy));
            }

            foreach (Transform child in st.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                GameObject cc = CloneStructure(child.m_GameObject);
                cc.m_Transform.m_Parent = dt;
                dt.m_Children.Add(cc.m_Transform);
            }
            return dst;
        }

        private Object Remap(Object o)
        {
            if (ReferenceEquals(o, null)) return null;
            Object mapped;
            return _objects.TryGetValue(o, out mapped) ? mapped : o;
        }

        private void CopyFields(object src, object dst, Type type)
        {
            foreach (FieldInfo f in Serialization.SerializedFields(type))
            {
                object copy = CopyValue(f.GetValue(src), f.FieldType);
                if (copy == NoCopy) continue;
                f.SetValue(dst, copy);
            }
        }

        private object CopyValue(object v, Type declared)
        {
            if (v == null) return null;
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) return Remap(o);
            Type rt = v.GetType();
            if (rt.IsPrimitive || rt.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) return NoCopy;
            UnityEventBase ev = v as UnityEventBase;
            if (ev != null)
            {
                UnityEventBase copy = (UnityEventBase)Serialization.NewInstance(rt);
                copy.CopyPersistentCallsFrom(ev, Remap);
                return copy;
            }
            if (rt.IsArray)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return NoCopy;
                Type et = rt.GetElementType();
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), et);
                    copy.SetValue(e == NoCopy ? null : e, i);
                }
                return copy;
            }
            if (Serialization.IsList(rt))
            {
                Type et = rt.GetGenericArguments()[0];
                IList list = (IList)v;
                IList copy = (IList)Activator.CreateInstance(rt);
                foreach (object item in list)
                {
                    object e = CopyValue(item, et);
                    copy.Add(e == NoCopy ? null : e);
                }
                return copy;
            }
            if (rt.IsValueType)
            {
                if (Serialization.IsPlainStruct(rt)) return v;
                object boxed = Serialization.NewInstance(rt);
                CopyFields(v, boxed, rt);
                return boxed;
            }
            if (Serialization.IsByValueClass(rt))
            {
                object existing;
                // Instances of a plain serializable class that are reached twice in one clone
                // share a single copy here. Unity serializes such classes inline and keeps no
                // shared references, so in Unity each field would get its own copy.
                if (_plain.TryGetValue(v, out existing)) return existing;
                object copy = Serialization.NewInstance(rt);
                _plain[v] = copy;
                CopyFields(v, copy, rt);
                return copy;
            }
            return NoCopy;
        }
    }
}
