// Stand-in for Unity's Component, Behaviour and MonoBehaviour (skeleton: members are filled in by the core runtime).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get { throw new NotImplementedException(); } }
        public Transform transform { get { throw new NotImplementedException(); } }
        public string tag { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public T GetComponent<T>() { throw new NotImplementedException(); }
        public Component GetComponent(Type type) { throw new NotImplementedException(); }
        public T[] GetComponents<T>() { throw new NotImplementedException(); }
        public T GetComponentInChildren<T>() { throw new NotImplementedException(); }
        public T GetComponentInChildren<T>(bool includeInactive) { throw new NotImplementedException(); }
        public T[] GetComponentsInChildren<T>() { throw new NotImplementedException(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { throw new NotImplementedException(); }
        public T GetComponentInParent<T>() { throw new NotImplementedException(); }
        public T[] GetComponentsInParent<T>() { throw new NotImplementedException(); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool isActiveAndEnabled { get { throw new NotImplementedException(); } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { throw new NotImplementedException(); }
        public void StopCoroutine(Coroutine routine) { throw new NotImplementedException(); }
        public void StopCoroutine(IEnumerator routine) { throw new NotImplementedException(); }
        public void StopAllCoroutines() { throw new NotImplementedException(); }
        public void Invoke(string methodName, float time) { throw new NotImplementedException(); }
        public static void print(object message) { throw new NotImplementedException(); }
    }

    public sealed class Coroutine
    {
    }
}
