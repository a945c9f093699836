// Stand-in for Unity's UnityEngine.EventSystems event data: BaseEventData, PointerEventData and RaycastResult.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        internal readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public Vector2 scrollDelta { get; set; }

        // Every canvas is treated as a screen space overlay canvas, so presses have no event camera.
        public Camera pressEventCamera { get { return null; } }

        // Pointer state kept by the input module (Unity keeps the same on this class).
        internal GameObject pointerEnter;
        internal readonly List<GameObject> hovered = new List<GameObject>();
        internal GameObject pointerPress;
        internal GameObject rawPointerPress;
        internal GameObject pointerDrag;
        internal bool eligibleForClick;
        internal bool dragging;
        internal Vector2 pressPosition;
        internal bool pressed;
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        // Draw order of the hit graphic within its canvas (higher is in front).
        internal int depth;
        internal int sortingOrder;
    }
}
