// Stand-in for Unity's player loop and object registry: scenes and their root objects, the life cycle of
// MonoBehaviours (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), Invoke timers, delayed and
// end-of-frame Destroy, scene loading, and the UI layout pass after LateUpdate. Per-frame work only touches behaviours that have Update/LateUpdate.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal sealed class SceneData
    {
        public int Handle;
        public int BuildIndex;
        public string Name;

        public Scene ToScene() { return new Scene(Handle, BuildIndex, Name); }
    }

    internal static class Runtime
    {
        private struct Timer
        {
            public Object Target;
            public MethodInfo Method;   // null: a delayed Destroy (or Callback, when set)
            public Action Callback;
            public bool Unscaled;       // Due is in unscaled time
            public double Due;
        }

        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_UpdateList = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_LateUpdateList = new List<MonoBehaviour>();
        private static int s_UpdateHoles, s_LateUpdateHoles;
        private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<Timer> s_Timers = new List<Timer>();
        private static readonly Dictionary<int, KeyValuePair<string, Action>> s_SceneBuilders = new Dictionary<int, KeyValuePair<string, Action>>();
        private static int s_NextSceneHandle = 1;
        private static int s_PendingSceneLoad = -1;

        internal static SceneData ActiveScene;
        internal static SceneData DontDestroyScene;

        static Runtime() { ResetScenes(); }

        private static void ResetScenes()
        {
            s_NextSceneHandle = 1;
            ActiveScene = new SceneData { Handle = s_NextSceneHandle++, BuildIndex = -1, Name = "" };
            DontDestroyScene = new SceneData { Handle = s_NextSceneHandle++, BuildIndex = -1, Name = "DontDestroyOnLoad" };
        }

        // ---------------------------------------------------------------- roots

        internal static void AddRoot(GameObject go) { s_Roots.Add(go); }

        internal static void RemoveRoot(GameObject go)
        {
            int i = s_Roots.LastIndexOf(go);
            if (i >= 0) s_Roots.RemoveAt(i);
        }

        internal static int RootIndex(GameObject go) { return s_Roots.IndexOf(go); }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!s_Roots.Remove(go)) return;
            if (index < 0) index = 0;
            if (index > s_Roots.Count) index = s_Roots.Count;
            s_Roots.Insert(index, go);
        }

        internal static GameObject[] RootsSnapshot() { return s_Roots.ToArray(); }

        // Calls visit on every component of type (or GameObject) on active scene objects until it returns true.
        internal static void ForEachActiveComponent(Type type, Func<object, bool> visit)
        {
            // Asking for Object visits GameObjects only and skips their components, unlike Unity,
            // where FindObjectsOfType(typeof(Object)) also returns components and other loaded
            // objects.
            bool wantGO = type == typeof(GameObject) || type == typeof(Object);
            foreach (GameObject root in s_Roots.ToArray())
                if (root.IsLive && Visit(root, type, wantGO, visit)) return;
        }

        private static bool Visit(GameObject go, Type type, bool wantGO, Func<object, bool> visit)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed) return false;
            if (wantGO && visit(go)) return true;
            if (!wantGO)
            {
                List<Component> comps = go.m_Components;
                for (int i = 0; i < comps.Count; i++)
                    if (type.IsInstanceOfType(comps[i]) && !comps[i].m_Destroyed && visit(comps[i])) return true;
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
                if (Visit(children[i].m_GameObject, type, wantGO, visit)) return true;
            return false;
        }

        // ---------------------------------------------------------------- components

        internal static T NewComponent<T>(GameObject go) where T : Component, new()
        {
            Component.s_Constructing = go;
            try { return new T(); }
            finally { Component.s_Constructing = null; }
        }

        internal static Component CreateComponentInstance(GameObject go, Type type)
        {
            Component.s_Constructing = go;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = go;
                return c;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogExceptionInternal(e);
                return null;
            }
            finally { Component.s_Constructing = null; }
        }

        internal static Component AddComponent(GameObject go, Type type, bool runLifeCycle)
        {
            if (go == null || go.m_Destroyed) throw new NullReferenceException("AddComponent on a destroyed GameObject");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
                return null;
            }
            if (type == typeof(Transform)) return go.m_Transform;
            if (type == typeof(RectTransform)) return EnsureRectTransform(go);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                foreach (Component existing in go.m_Components)
                    if (existing.GetType() == type)
                    {
                        Debug.LogError("Can't add component '" + type.Name + "' to " + go.m_Name + " because such a component is already added to the game object!");
                        return null;
                    }
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t == null) continue;
                    if (t == typeof(RectTransform)) EnsureRectTransform(go);
                    else if (go.GetComponent(t) == null && t != type) AddComponent(go, t, runLifeCycle);
                }
            }
            Component c = CreateComponentInstance(go, type);
            if (c == null) return null;
            go.m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.m_Info = ScriptInfo.Get(type);
                if (runLifeCycle && go.IsLive) ActivateBehaviour(mb);
            }
            return c;
        }

        // Swaps a plain Transform for a RectTransform (Unity UI objects carry one), keeping hierarchy and local values.
        internal static RectTransform EnsureRectTransform(GameObject go)
        {
            RectTransform existing = go.m_Transform as RectTransform;
            if (existing != null) return existing;
            Transform old = go.m_Transform;
            RectTransform rt = NewComponent<RectTransform>(go);
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in old.m_Children) child.m_Parent = rt;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = rt;
            }
            go.m_Transform = rt;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            rt.SetLocalPosition(old.m_LocalPosition);
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            return rt;
        }

        // ---------------------------------------------------------------- life cycle

        internal static void Call(Action<object> method, object target)
        {
            if (method == null) return;
            try { method(target); }
            catch (Exception e) { Debug.LogExceptionInternal(e); }
        }

        // The object just became active in the scene: Awake (first time) and OnEnable for each behaviour, top down.
        internal static void ActivateTree(GameObject go)
        {
            List<GameObject> nodes = new List<GameObject>();
            CollectActive(go, nodes);
            foreach (GameObject node in nodes)
            {
                if (!node.IsLive) continue;
                foreach (Component c in node.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_Destroyed) continue;
                    if (!node.IsLive) break;
                    ActivateBehaviour(mb);
                }
            }
        }

        private static void CollectActive(GameObject go, List<GameObject> nodes)
        {
            if (!go.m_ActiveSelf) return;
            nodes.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) CollectActive(child.m_GameObject, nodes);
        }

        internal static void ActivateBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb.Info.Awake, mb);
                if (mb.m_Destroyed || !mb.m_GameObject.IsLive) return;
            }
            if (mb.m_Enabled && !mb.m_EnableCalled) EnableBehaviour(mb);
        }

        internal static void EnableBehaviour(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled) return;
            mb.m_EnableCalled = true;
            Call(mb.Info.OnEnable, mb);
            if (!mb.m_EnableCalled || mb.m_Destroyed) return;
            if (!mb.m_Started)
            {
                if (!mb.m_StartQueued)
                {
                    mb.m_StartQueued = true;
                    s_StartQueue.Add(mb);
                }
            }
            else
            {
                RegisterUpdates(mb);
            }
        }

        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            UnregisterUpdates(mb);
            Call(mb.Info.OnDisable, mb);
        }

        // The object stopped being active in the scene: OnDisable for enabled behaviours; their coroutines stop.
        internal static void DeactivateTree(GameObject go)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectBehaviours(go, list);
            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_Destroyed) continue;
                Coroutines.StopAll(mb);
                DisableBehaviour(mb);
            }
        }

        private static void CollectBehaviours(GameObject go, List<MonoBehaviour> list)
        {
            foreach (Component c in go.m_Components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) list.Add(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children) CollectBehaviours(child.m_GameObject, list);
        }

        private static void RegisterUpdates(MonoBehaviour mb)
        {
            if (mb.Info.Update != null && mb.m_UpdateIndex < 0)
            {
                mb.m_UpdateIndex = s_UpdateList.Count;
                s_UpdateList.Add(mb);
            }
            if (mb.Info.LateUpdate != null && mb.m_LateUpdateIndex < 0)
            {
                mb.m_LateUpdateIndex = s_LateUpdateList.Count;
                s_LateUpdateList.Add(mb);
            }
        }

        private static void UnregisterUpdates(MonoBehaviour mb)
        {
            if (mb.m_UpdateIndex >= 0)
            {
                s_UpdateList[mb.m_UpdateIndex] = null;
                mb.m_UpdateIndex = -1;
                s_UpdateHoles++;
            }
            if (mb.m_LateUpdateIndex >= 0)
            {
                s_LateUpdateList[mb.m_LateUpdateIndex] = null;
                mb.m_LateUpdateIndex = -1;
                s_LateUpdateHoles++;
            }
        }

        private static void Compact(List<MonoBehaviour> list, ref int holes, bool late)
        {
            if (holes == 0) return;
            int w = 0;
            for (int r = 0; r < list.Count; r++)
            {
                MonoBehaviour mb = list[r];
                if (mb == null) continue;
                if (late) mb.m_LateUpdateIndex = w;
                else mb.m_UpdateIndex = w;
                list[w++] = mb;
            }
            list.RemoveRange(w, list.Count - w);
            holes = 0;
        }

        // Start for the behaviours added since the last pass (also before the host's UI input, which Unity handles in
        // a frame's Update, after that frame's Starts).
        internal static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || !mb.m_EnableCalled || mb.m_Started) continue;
                    mb.m_Started = true;
                    if (mb.Info.Start != null)
                    {
                        object result = null;
                        try { result = mb.Info.Start(mb); }
                        catch (Exception e) { Debug.LogExceptionInternal(e); }
                        System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
                        if (routine != null && !mb.m_Destroyed && mb.m_GameObject.IsLive) Coroutines.Start(mb, routine);
                    }
                    if (mb.m_EnableCalled && !mb.m_Destroyed) RegisterUpdates(mb);
                }
            }
        }

        private static void RunUpdates(List<MonoBehaviour> list, bool late)
        {
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = list[i];
                if (mb == null) continue;
                try
                {
                    if (late) mb.Info.LateUpdate(mb);
                    else mb.Info.Update(mb);
                }
                catch (Exception e) { Debug.LogExceptionInternal(e); }
            }
        }

        internal static void SendDimensionsChanged(RectTransform rt)
        {
            if (rt.m_Destroyed || !rt.m_GameObject.IsLive) return;
            foreach (Component c in rt.m_GameObject.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_EnableCalled && mb.Info.OnRectTransformDimensionsChange != null)
                    Call(mb.Info.OnRectTransformDimensionsChange, mb);
            }
            foreach (Transform child in rt.m_Children.ToArray())
            {
                RectTransform crt = child as RectTransform;
                if (crt != null) SendDimensionsChanged(crt);
            }
        }

        internal static void SendApplicationFocus(bool focus)
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                if (!root.IsLive) continue;
                List<MonoBehaviour> list = new List<MonoBehaviour>();
                CollectBehaviours(root, list);
                foreach (MonoBehaviour mb in list)
                {
                    if (!mb.m_EnableCalled || mb.m_Destroyed || mb.Info.OnApplicationFocus == null) continue;
                    try { mb.Info.OnApplicationFocus(mb, focus); }
                    catch (Exception e) { Debug.LogExceptionInternal(e); }
                }
            }
        }

        internal static void SendApplicationQuit()
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                if (!root.IsLive) continue;
                List<MonoBehaviour> list = new List<MonoBehaviour>();
                CollectBehaviours(root, list);
                foreach (MonoBehaviour mb in list)
                    if (mb.m_EnableCalled && !mb.m_Destroyed) Call(mb.Info.OnApplicationQuit, mb);
            }
        }

        // ---------------------------------------------------------------- ScriptableObject

        internal static ScriptableObject CreateScriptableObject(Type type)
        {
            if (type.IsAbstract) { Debug.LogError("Instance of " + type.Name + " couldn't be created because it is abstract."); return null; }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_Name = "";
            return so;
        }

        internal static void AwakeScriptableObject(ScriptableObject so)
        {
            if (so == null) return;
            ScriptInfo info = ScriptInfo.Get(so.GetType());
            Call(info.Awake, so);
            Call(info.OnEnable, so);
        }

        // ---------------------------------------------------------------- Destroy

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (IsAsset(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (t > 0f)
            {
                s_Timers.Add(new Timer { Target = obj, Method = null, Due = Time.s_Time + t });
                return;
            }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_PendingDestroy.Add(obj);
        }

        private static bool IsAsset(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go == null && obj is Component) go = ((Component)obj).m_GameObject;
            return go != null && go.m_Scene == null && Resources.IsLoadedAsset(go.m_Transform.root.m_GameObject);
        }

        internal static void DestroyImmediate(Object obj)
        {
            // No asset check is made here, unlike Unity, whose DestroyImmediate refuses an asset
            // with an error unless allowDestroyingAssets is true; in this stub only Destroy
            // refuses assets.
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObjectNow(go); return; }
            Component c = obj as Component;
            if (c != null) { DestroyComponentNow(c); return; }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                ScriptInfo info = ScriptInfo.Get(so.GetType());
                Call(info.OnDisable, so);
                Call(info.OnDestroy, so);
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyComponentNow(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                DisableBehaviour(mb);
                if (mb.m_Awoken) Call(mb.Info.OnDestroy, mb);
                UnregisterUpdates(mb);
            }
            c.m_Destroyed = true;
            if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
        }

        private static void DestroyGameObjectNow(GameObject go)
        {
            if (go.m_Destroyed) return;
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectBehaviours(go, list);
            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_Destroyed) continue;
                Coroutines.StopAll(mb);
                DisableBehaviour(mb);
            }
            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_Destroyed) continue;
                if (mb.m_Awoken) Call(mb.Info.OnDestroy, mb);
                UnregisterUpdates(mb);
            }
            if (go.m_Destroyed) return;
            Transform t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else RemoveRoot(go);
            t.m_Parent = null;
            MarkDestroyed(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) { UnregisterUpdates(mb); Coroutines.StopAll(mb); }
            }
            foreach (Transform child in go.m_Transform.m_Children) MarkDestroyed(child.m_GameObject);
        }

        private static void RunPendingDestroys()
        {
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 1000)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    o.m_DestroyQueued = false;
                    DestroyImmediate(o);
                }
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            if (ReferenceEquals(target, null) || target.m_Destroyed) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).m_GameObject;
            if (go == null) return;   // assets are never unloaded by scene loads
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_Scene == null) return;
            Transform.SetSceneRecursive(go.m_Transform, DontDestroyScene);
        }

        // ---------------------------------------------------------------- Invoke

        internal static void ScheduleInvoke(MonoBehaviour target, MethodInfo method, float time)
        {
            s_Timers.Add(new Timer { Target = target, Method = method, Due = Time.s_Time + Math.Max(0f, time) });
        }

        // Calls back after delay seconds of unscaled time while target lives (an animator's clip running out).
        internal static void ScheduleUnscaled(Object target, Action callback, float delay)
        {
            s_Timers.Add(new Timer { Target = target, Callback = callback, Unscaled = true, Due = Time.s_UnscaledTime + Math.Max(0f, delay) });
        }

        private static void RunTimers()
        {
            if (s_Timers.Count == 0) return;
            List<Timer> due = new List<Timer>();
            for (int i = s_Timers.Count - 1; i >= 0; i--)
            {
                if (s_Timers[i].Due <= (s_Timers[i].Unscaled ? Time.s_UnscaledTime : Time.s_Time))
                {
                    due.Add(s_Timers[i]);
                    s_Timers.RemoveAt(i);
                }
            }
            due.Reverse();
            foreach (Timer t in due)
            {
                if (t.Target.m_Destroyed) continue;
                if (t.Callback != null)
                {
                    try { t.Callback(); }
                    catch (Exception e) { Debug.LogExceptionInternal(e); }
                    continue;
                }
                if (t.Method == null) { Destroy(t.Target, 0f); continue; }
                try { t.Method.Invoke(t.Target, null); }
                catch (Exception e) { Debug.LogExceptionInternal(e); }
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static void RegisterScene(int index, string name, Action build)
        {
            s_SceneBuilders[index] = new KeyValuePair<string, Action>(name, build);
        }

        internal static bool HasScene(int index) { return s_SceneBuilders.ContainsKey(index); }

        internal static void RequestSceneLoad(int index)
        {
            if (!s_SceneBuilders.ContainsKey(index))
            {
                Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_PendingSceneLoad = index;
        }

        internal static void LoadSceneNow(int index)
        {
            KeyValuePair<string, Action> entry;
            if (!s_SceneBuilders.TryGetValue(index, out entry))
            {
                Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            SceneData old = ActiveScene;
            foreach (GameObject root in s_Roots.ToArray())
                if (ReferenceEquals(root.m_Scene, old) && !root.m_Destroyed) DestroyGameObjectNow(root);
            SceneData fresh = new SceneData { Handle = s_NextSceneHandle++, BuildIndex = index, Name = entry.Key };
            ActiveScene = fresh;
            if (entry.Value != null)
            {
                try { entry.Value(); }
                catch (Exception e) { Debug.LogExceptionInternal(e); }
            }
            SceneManager.RaiseActiveSceneChanged(old.ToScene(), fresh.ToScene());
        }

        // ---------------------------------------------------------------- frame

        internal static void Step(float dt)
        {
            // One frame of the player loop. Unlike Unity's loop, it calls no FixedUpdate and runs
            // no physics step.
            Input.BeginFrame();
            Time.Advance(dt);
            RunStarts();
            RunUpdates(s_UpdateList, false);
            Coroutines.RunFramePass();
            RunTimers();
            RunUpdates(s_LateUpdateList, true);
            UnityEngine.UI.LayoutGroup.LayOutAll();
            Coroutines.RunEndOfFramePass();
            RunPendingDestroys();
            if (s_PendingSceneLoad >= 0)
            {
                int index = s_PendingSceneLoad;
                s_PendingSceneLoad = -1;
                LoadSceneNow(index);
                RunPendingDestroys();
            }
            Compact(s_UpdateList, ref s_UpdateHoles, false);
            Compact(s_LateUpdateList, ref s_LateUpdateHoles, true);
            Input.EndFrame();
        }

        internal static int LiveUpdateCount { get { return s_UpdateList.Count - s_UpdateHoles; } }

        internal static void Reset()
        {
            // objects made while others are destroyed (OnDestroy/OnDisable code reaching a singleton) go too
            for (int pass = 0; pass < 10 && s_Roots.Exists(r => !r.m_Destroyed); pass++)
                foreach (GameObject root in s_Roots.ToArray())
                    if (!root.m_Destroyed) DestroyGameObjectNow(root);
            s_Roots.Clear();
            s_UpdateList.Clear();
            s_LateUpdateList.Clear();
            s_UpdateHoles = s_LateUpdateHoles = 0;
            s_StartQueue.Clear();
            s_PendingDestroy.Clear();
            s_Timers.Clear();
            s_SceneBuilders.Clear();
            s_PendingSceneLoad = -1;
            Coroutines.Reset();
            ResetScenes();
        }
    }
}
