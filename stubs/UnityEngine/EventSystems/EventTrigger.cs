// Stand-in for Unity's UnityEngine.EventSystems.EventTrigger: calls the UnityEvents wired (in prefabs) to pointer
// events received by its object (the game's minimap and planet map handlers take them as BaseEventData).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity also defines Drop, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag,
    /// Submit and Cancel, which this stub leaves out.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Scroll = 7,
        BeginDrag = 13,
        EndDrag = 14
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [System.Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [System.Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in m_Delegates.ToArray())
            {
                if (entry != null && entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
            }
        }

        /// <summary>
        /// Unity exposes these handlers as public virtual methods and offers a public triggers
        /// list; here they are explicit interface members only.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
        void IDragHandler.OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
        void IScrollHandler.OnScroll(PointerEventData eventData) { Execute(EventTriggerType.Scroll, eventData); }
    }
}
