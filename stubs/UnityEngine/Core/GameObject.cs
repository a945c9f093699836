// Stand-in for Unity's GameObject (skeleton: members are filled in by the core runtime).
using System;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        public GameObject() { throw new NotImplementedException(); }
        public GameObject(string name) { throw new NotImplementedException(); }
        public GameObject(string name, params Type[] components) { throw new NotImplementedException(); }

        public Transform transform { get { throw new NotImplementedException(); } }
        public GameObject gameObject { get { return this; } }
        public int layer { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string tag { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool activeSelf { get { throw new NotImplementedException(); } }
        public bool activeInHierarchy { get { throw new NotImplementedException(); } }

        public void SetActive(bool value) { throw new NotImplementedException(); }
        public T AddComponent<T>() where T : Component { throw new NotImplementedException(); }
        public Component AddComponent(Type componentType) { throw new NotImplementedException(); }
        public T GetComponent<T>() { throw new NotImplementedException(); }
        public Component GetComponent(Type type) { throw new NotImplementedException(); }
        public T[] GetComponents<T>() { throw new NotImplementedException(); }
        public T GetComponentInChildren<T>() { throw new NotImplementedException(); }
        public T GetComponentInChildren<T>(bool includeInactive) { throw new NotImplementedException(); }
        public T[] GetComponentsInChildren<T>() { throw new NotImplementedException(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { throw new NotImplementedException(); }
        public T GetComponentInParent<T>() { throw new NotImplementedException(); }

        public static GameObject Find(string name) { throw new NotImplementedException(); }
        public static GameObject FindWithTag(string tag) { throw new NotImplementedException(); }
    }
}
