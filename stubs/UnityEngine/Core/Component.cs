// Stand-in for Unity's Component, Behaviour and MonoBehaviour (life cycle, coroutines, Invoke) and Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;

        internal GameObject m_GameObject;

        /// <summary>
        /// A component takes its game object only from the thread-static slot and then clears it,
        /// so one made with new at any other time has no game object. Unity instead warns when a
        /// MonoBehaviour is made with new.
        /// </summary>
        public Component()
        {
            m_GameObject = s_Constructing;
            s_Constructing = null;
        }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject == null ? null : m_GameObject.m_Transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb == null || m_Destroyed || m_GameObject == null || !m_GameObject.IsLive || !mb.m_Awoken) return;
                if (value) Runtime.EnableBehaviour(mb);
                else Runtime.DisableBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.IsLive; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal ScriptInfo m_Info;
        internal ScriptInfo Info { get { return m_Info ?? (m_Info = ScriptInfo.Get(GetType())); } }
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal int m_UpdateIndex = -1;
        internal int m_LateUpdateIndex = -1;
        internal List<Coroutine> m_Coroutines;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        /// <summary>
        /// Unity also has StartCoroutine(string, object) and StopCoroutine(string). Neither exists
        /// in this stub, so a coroutine started by name can only be stopped through
        /// StopAllCoroutines or the Coroutine it returns.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = FindMethod(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine, null); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, null, routine); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        /// <summary>
        /// Only the one-shot Invoke exists here. Unity's InvokeRepeating, CancelInvoke and
        /// IsInvoking are absent, so a scheduled Invoke cannot be cancelled through this class.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            MethodInfo m = FindMethod(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            Runtime.ScheduleInvoke(this, m, time);
        }

        public static void print(object message) { Debug.Log(message); }

        internal static MethodInfo FindMethod(Type type, string methodName)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal Coroutines.WaitKind m_Kind;
        internal double m_Until;
        internal int m_YieldFrame;
        internal int m_YieldPass;
        internal Coroutine m_WaitingOn;
        internal List<Coroutine> m_Waiters;
        internal bool m_Done;
        internal bool m_Running;
    }
}
