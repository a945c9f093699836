// Stand-in for Unity's GameObject: components, activation (OnEnable/OnDisable down the tree), lookups and Find.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal int m_Layer;
        internal string m_Tag = "Untagged";
        internal bool m_ActiveSelf = true;
        // Scene the object lives in; null for assets (loaded prefabs) and objects being built by the stand-in.
        internal SceneData m_Scene;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            Init(name, false, null);
        }

        public GameObject(string name, params Type[] components)
        {
            Init(name, false, components);
        }

        private GameObject(string name, bool detached)
        {
            Init(name, detached, null);
        }

        private void Init(string name, bool detached, Type[] components)
        {
            m_Name = name;
            bool wantRect = false;
            if (components != null)
                foreach (Type t in components)
                    if (t == typeof(RectTransform)) wantRect = true;
            m_Transform = wantRect ? (Transform)Runtime.NewComponent<RectTransform>(this) : Runtime.NewComponent<Transform>(this);
            m_Components.Add(m_Transform);
            if (!detached)
            {
                m_Scene = Runtime.ActiveScene;
                Runtime.AddRoot(this);
            }
            if (components != null)
                foreach (Type t in components)
                    if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        // A GameObject outside the scene (asset or clone under construction): no life cycle until placed in the scene.
        internal static GameObject CreateDetached(string name) { return new GameObject(name, true); }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and reports
        /// an error for any other value.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        /// <summary>
        /// Any string is stored as the tag here, while Unity throws a UnityException when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        // Active in the hierarchy and part of a scene: its behaviours are running.
        internal bool IsLive { get { return m_Scene != null && !m_Destroyed && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool before = IsLive;
            m_ActiveSelf = value;
            bool after = IsLive;
            if (before != after)
            {
                if (after) Runtime.ActivateTree(this);
                else Runtime.DeactivateTree(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Runtime.AddComponent(this, componentType, true);
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_Components.Count; i++)
                if (m_Components[i] is T found) return found;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < m_Components.Count; i++)
                if (type.IsInstanceOfType(m_Components[i])) return m_Components[i];
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            for (int i = 0; i < m_Components.Count; i++)
                if (m_Components[i] is T found) list.Add(found);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            return FindInChildren<T>(this, includeInactive);
        }

        private static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.m_ActiveSelf) return default(T);
            for (int i = 0; i < go.m_Components.Count; i++)
                if (go.m_Components[i] is T found) return found;
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                T found = FindInChildren<T>(children[i].m_GameObject, includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy) CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.m_ActiveSelf) return;
            for (int i = 0; i < go.m_Components.Count; i++)
                if (go.m_Components[i] is T found) list.Add(found);
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
                CollectInChildren(children[i].m_GameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            if (!activeInHierarchy) return default(T);
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal T[] GetComponentsInParent<T>()
        {
            List<T> list = new List<T>();
            if (!activeInHierarchy) return list.ToArray();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                List<Component> comps = t.m_GameObject.m_Components;
                for (int i = 0; i < comps.Count; i++)
                    if (comps[i] is T found) list.Add(found);
            }
            return list.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name[0] == '/')
            {
                string path = name.Substring(1);
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in Runtime.RootsSnapshot())
                {
                    if (root.m_Name != first || !root.IsLive) continue;
                    Transform t = slash < 0 ? root.m_Transform : root.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.m_GameObject.IsLive) return t.m_GameObject;
                }
                return null;
            }
            int cut = name.IndexOf('/');
            string head = cut < 0 ? name : name.Substring(0, cut);
            string rest = cut < 0 ? null : name.Substring(cut + 1);
            foreach (GameObject root in Runtime.RootsSnapshot())
            {
                if (!root.IsLive) continue;
                GameObject found = FindActive(root, head, rest);
                if (found != null) return found;
            }
            return null;
        }

        private static GameObject FindActive(GameObject go, string head, string rest)
        {
            if (!go.m_ActiveSelf) return null;
            if (go.m_Name == head)
            {
                if (rest == null) return go;
                Transform t = go.m_Transform.Find(rest);
                if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                GameObject found = FindActive(children[i].m_GameObject, head, rest);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException saying the tag is not defined.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            GameObject result = null;
            Runtime.ForEachActiveComponent(typeof(GameObject), o =>
            {
                GameObject go = (GameObject)o;
                if (go.m_Tag == tag) { result = go; return true; }
                return false;
            });
            return result;
        }
    }
}
