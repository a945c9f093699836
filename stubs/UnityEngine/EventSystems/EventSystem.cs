// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current event system, the selected object,
// the UI raycast, and the per-frame call of its input module.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        // The first enabled event system of the scene (Unity keeps them in enabling order).
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                foreach (EventSystem e in s_EventSystems)
                {
                    if (e.isActiveAndEnabled) return e;
                }
                return null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        // The enabled input module on this object.
        internal BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                {
                    if (module.isActiveAndEnabled) return module;
                }
                return null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        // Only the current event system lets its input module process the frame's input.
        protected virtual void Update()
        {
            if (current != this) return;
            BaseInputModule module = currentInputModule;
            if (module != null) module.Process();
        }

        // Selects an object: the previously selected selectable is told it lost the selection, the new one that it got it.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == m_CurrentSelected) return;
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            try
            {
                GameObject previous = m_CurrentSelected;
                if (previous != null)
                {
                    foreach (Selectable s in previous.GetComponents<Selectable>()) s.OnDeselectedInternal();
                }
                m_CurrentSelected = selected;
                if (selected != null)
                {
                    foreach (Selectable s in selected.GetComponents<Selectable>()) s.OnSelectedInternal();
                }
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        // True when the mouse pointer is over a UI object hit by the UI raycast.
        public bool IsPointerOverGameObject()
        {
            PointerInputModule module = currentInputModule as PointerInputModule;
            if (module == null) return false;
            // The frame's mouse counts already (game code may run before EventSystem.Update).
            StandaloneInputModule standalone = module as StandaloneInputModule;
            if (standalone != null && current == this) standalone.RefreshPointer();
            return module.IsPointerOverGameObjectInternal(PointerInputModule.kMouseLeftId);
        }

        // Every UI graphic under the pointer's position, front-most first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            if (eventData == null) throw new ArgumentNullException("eventData");
            UIRaycast.RaycastAll(eventData.position, raycastResults);
        }
    }
}
