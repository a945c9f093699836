// Stand-in for Unity's UnityEngine.Object (skeleton: members are filled in by the core runtime).
using System;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public int GetInstanceID() { throw new NotImplementedException(); }

        public static void Destroy(Object obj) { throw new NotImplementedException(); }
        public static void Destroy(Object obj, float t) { throw new NotImplementedException(); }
        public static void DestroyImmediate(Object obj) { throw new NotImplementedException(); }
        public static void DontDestroyOnLoad(Object target) { throw new NotImplementedException(); }

        public static T Instantiate<T>(T original) where T : Object { throw new NotImplementedException(); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { throw new NotImplementedException(); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { throw new NotImplementedException(); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { throw new NotImplementedException(); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { throw new NotImplementedException(); }
        public static Object Instantiate(Object original) { throw new NotImplementedException(); }
        public static Object Instantiate(Object original, Transform parent) { throw new NotImplementedException(); }

        public static T FindObjectOfType<T>() where T : Object { throw new NotImplementedException(); }
        public static T[] FindObjectsOfType<T>() where T : Object { throw new NotImplementedException(); }

        public static bool operator ==(Object x, Object y) { throw new NotImplementedException(); }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { throw new NotImplementedException(); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { throw new NotImplementedException(); }
    }
}
