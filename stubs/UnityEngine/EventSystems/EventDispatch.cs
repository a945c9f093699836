// Stand-in for Unity's event dispatch (ExecuteEvents): sends an event to the components of an object, or to the
// first object up the parent chain that handles it. Internal: the game does not call ExecuteEvents itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    internal static class EventDispatch
    {
        // A handler component receives events only while it is active and enabled (plain components always).
        private static bool ShouldSend(object handler)
        {
            Component component = handler as Component;
            if (component == null) return false;
            Behaviour behaviour = component as Behaviour;
            return behaviour == null || behaviour.isActiveAndEnabled;
        }

        private static List<T> Handlers<T>(GameObject target) where T : class
        {
            List<T> result = new List<T>();
            if (target == null) return result;
            foreach (T handler in target.GetComponents<T>())
            {
                if (ShouldSend(handler)) result.Add(handler);
            }
            return result;
        }

        internal static bool CanHandle<T>(GameObject target) where T : class
        {
            return Handlers<T>(target).Count > 0;
        }

        // Sends the event to every active handler component on target, in component order; an exception thrown by a
        // handler is logged and the others still run (as Unity does). True if any received it.
        internal static bool Execute<T>(GameObject target, Action<T> send) where T : class
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                if (!ShouldSend(handler)) continue;
                try
                {
                    send(handler);
                }
                catch (Exception e)
                {
                    Debug.LogExceptionInternal(e);
                }
            }
            return handlers.Count > 0;
        }

        // The object itself or its first parent that has an active handler for the event.
        internal static GameObject GetEventHandler<T>(GameObject root) where T : class
        {
            if (root == null) return null;
            Transform t = root.transform;
            while (t != null)
            {
                if (CanHandle<T>(t.gameObject)) return t.gameObject;
                t = t.parent;
            }
            return null;
        }

        // Sends the event to the first handler up the parent chain; returns that object or null.
        internal static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> send) where T : class
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null) Execute(handler, send);
            return handler;
        }
    }
}
