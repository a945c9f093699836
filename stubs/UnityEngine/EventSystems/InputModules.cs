// Stand-in for Unity's input modules (BaseInputModule, PointerInputModule, StandaloneInputModule): turn the mouse
// (UnityEngine.Input, read once per frame through EventSystem.Update) and the host's UIInput actions into pointer
// events on UI objects: enter/exit, down/up/click, begin drag/drag/end drag, scroll.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        public abstract void Process();

        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        internal const int kMouseRightId = -2;
        internal const int kMouseMiddleId = -3;

        // Unity's drag threshold in pixels (EventSystem.pixelDragThreshold default).
        internal const float kDragThreshold = 10f;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        // Where the pointer is; when set, the object the host placed the pointer on (UIInput.Click), which stays
        // hovered until the pointer moves.
        internal Vector2 m_PointerPosition;
        internal GameObject m_ForcedTarget;

        internal static int PointerId(PointerEventData.InputButton button)
        {
            switch (button)
            {
                case PointerEventData.InputButton.Right: return kMouseRightId;
                case PointerEventData.InputButton.Middle: return kMouseMiddleId;
                default: return kMouseLeftId;
            }
        }

        internal PointerEventData GetPointerData(PointerEventData.InputButton button)
        {
            int id = PointerId(button);
            PointerEventData data;
            if (!m_PointerData.TryGetValue(id, out data))
            {
                data = new PointerEventData(eventSystem);
                data.button = button;
                m_PointerData.Add(id, data);
            }
            return data;
        }

        internal bool IsPointerOverGameObjectInternal(int pointerId)
        {
            PointerEventData data;
            if (!m_PointerData.TryGetValue(pointerId, out data)) return false;
            return data.pointerEnter != null && data.pointerEnter.activeInHierarchy;
        }

        // The object under the pointer: the forced target while it can still receive the pointer, else the front-most raycast hit.
        internal GameObject CurrentTarget()
        {
            if (m_ForcedTarget != null && UIRaycast.CanReceivePointer(m_ForcedTarget)) return m_ForcedTarget;
            m_ForcedTarget = null;
            List<RaycastResult> results = new List<RaycastResult>();
            UIRaycast.RaycastAll(m_PointerPosition, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        // Places the pointer on a screen position: hover changes, and drags of held buttons.
        internal void MoveTo(Vector2 position)
        {
            m_ForcedTarget = null;
            m_PointerPosition = position;
            UpdatePointer();
        }

        // Places the pointer on an object (as a player pointing at it), wherever it is drawn.
        internal void MoveOnto(GameObject target)
        {
            m_ForcedTarget = target;
            UpdatePointer();
        }

        // Re-evaluates what is under the pointer (enter/exit) and continues drags of held buttons.
        internal void UpdatePointer()
        {
            PointerEventData left = GetPointerData(PointerEventData.InputButton.Left);
            Vector2 previous = left.position;
            GameObject target = CurrentTarget();
            foreach (PointerEventData data in AllButtons())
            {
                data.position = m_PointerPosition;
            }
            HandlePointerExitAndEnter(left, target);
            foreach (PointerEventData data in AllButtons())
            {
                data.pointerEnter = left.pointerEnter;
                if (data.pressed && previous != m_PointerPosition) ProcessDrag(data);
            }
        }

        private IEnumerable<PointerEventData> AllButtons()
        {
            yield return GetPointerData(PointerEventData.InputButton.Left);
            yield return GetPointerData(PointerEventData.InputButton.Right);
            yield return GetPointerData(PointerEventData.InputButton.Middle);
        }

        private static GameObject FindCommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (Transform ta = a.transform; ta != null; ta = ta.parent)
            {
                for (Transform tb = b.transform; tb != null; tb = tb.parent)
                {
                    if (ta == tb) return ta.gameObject;
                }
            }
            return null;
        }

        // Exit on the objects left (from the old object up to the common parent), enter on the objects entered.
        internal void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnter)
        {
            if (newEnter == null || data.pointerEnter == null)
            {
                foreach (GameObject h in data.hovered.ToArray())
                {
                    if (h != null) EventDispatch.Execute<IPointerExitHandler>(h, x => x.OnPointerExit(data));
                }
                data.hovered.Clear();
                if (newEnter == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }
            if (data.pointerEnter == newEnter) return;

            GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnter);
            if (data.pointerEnter != null)
            {
                for (Transform t = data.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && t == commonRoot.transform) break;
                    EventDispatch.Execute<IPointerExitHandler>(t.gameObject, x => x.OnPointerExit(data));
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.hovered.RemoveAll(h => h == null);

            data.pointerEnter = newEnter;
            for (Transform t = newEnter.transform; t != null; t = t.parent)
            {
                if (commonRoot != null && t == commonRoot.transform) break;
                EventDispatch.Execute<IPointerEnterHandler>(t.gameObject, x => x.OnPointerEnter(data));
                if (!data.hovered.Contains(t.gameObject)) data.hovered.Add(t.gameObject);
            }
        }

        // A selection held by an object other than the one pressed is dropped (Unity's DeselectIfSelectionChanged).
        private void DeselectIfSelectionChanged(GameObject pressed)
        {
            EventSystem es = eventSystem;
            if (es == null) return;
            GameObject selectHandler = null;
            for (Transform t = pressed != null ? pressed.transform : null; t != null; t = t.parent)
            {
                if (t.GetComponent<Selectable>() != null)
                {
                    selectHandler = t.gameObject;
                    break;
                }
            }
            if (selectHandler != es.currentSelectedGameObject) es.SetSelectedGameObject(null);
        }

        // Button pressed over the current target.
        internal void Press(PointerEventData.InputButton button)
        {
            PointerEventData data = GetPointerData(button);
            GameObject target = GetPointerData(PointerEventData.InputButton.Left).pointerEnter;
            data.pressed = true;
            data.position = m_PointerPosition;
            data.pressPosition = m_PointerPosition;
            data.eligibleForClick = true;
            data.dragging = false;

            DeselectIfSelectionChanged(target);

            GameObject newPressed = EventDispatch.ExecuteHierarchy<IPointerDownHandler>(target, x => x.OnPointerDown(data));
            if (newPressed == null) newPressed = EventDispatch.GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = newPressed;
            data.rawPointerPress = target;
            data.pointerDrag = EventDispatch.GetEventHandler<IDragHandler>(target);
        }

        // Button released: up to the pressed object, click if released over the same click handler, end of a drag.
        internal void Release(PointerEventData.InputButton button)
        {
            PointerEventData data = GetPointerData(button);
            if (!data.pressed) return;
            GameObject target = GetPointerData(PointerEventData.InputButton.Left).pointerEnter;
            data.position = m_PointerPosition;

            if (data.pointerPress != null) EventDispatch.Execute<IPointerUpHandler>(data.pointerPress, x => x.OnPointerUp(data));
            GameObject upHandler = EventDispatch.GetEventHandler<IPointerClickHandler>(target);
            if (data.pointerPress != null && data.pointerPress == upHandler && data.eligibleForClick)
            {
                EventDispatch.Execute<IPointerClickHandler>(data.pointerPress, x => x.OnPointerClick(data));
            }
            if (data.pointerDrag != null && data.dragging)
            {
                EventDispatch.Execute<IEndDragHandler>(data.pointerDrag, x => x.OnEndDrag(data));
            }

            data.pressed = false;
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.dragging = false;
            data.pointerDrag = null;
        }

        // While a button is held and the pointer moves: the drag begins past the threshold, then follows the pointer.
        private void ProcessDrag(PointerEventData data)
        {
            if (data.pointerDrag == null) return;
            if (!data.dragging)
            {
                if ((data.position - data.pressPosition).sqrMagnitude < kDragThreshold * kDragThreshold) return;
                EventDispatch.Execute<IBeginDragHandler>(data.pointerDrag, x => x.OnBeginDrag(data));
                data.dragging = true;
                if (data.pointerPress != data.pointerDrag && data.pointerPress != null)
                {
                    EventDispatch.Execute<IPointerUpHandler>(data.pointerPress, x => x.OnPointerUp(data));
                }
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            EventDispatch.Execute<IDragHandler>(data.pointerDrag, x => x.OnDrag(data));
        }

        // Mouse wheel over the current target: to the first scroll handler up the parent chain.
        internal void Scroll(Vector2 delta)
        {
            PointerEventData data = GetPointerData(PointerEventData.InputButton.Left);
            data.scrollDelta = delta;
            EventDispatch.ExecuteHierarchy<IScrollHandler>(data.pointerEnter, x => x.OnScroll(data));
            data.scrollDelta = Vector2.zero;
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        private bool m_MouseSeen;
        private Vector2 m_LastMousePosition;
        private int m_LastMouseMoves;

        // The pointer follows the mouse when it moved since last seen (dropping an object the host placed it on);
        // otherwise what is under the pointer is re-evaluated only when a mouse button changed this frame or the
        // hovered object went away (not every frame).
        internal void RefreshPointer()
        {
            Vector2 mouse = Input.mousePosition;
            bool moved = !m_MouseSeen || mouse != m_LastMousePosition || Input.s_MouseMoves != m_LastMouseMoves;
            m_MouseSeen = true;
            m_LastMousePosition = mouse;
            m_LastMouseMoves = Input.s_MouseMoves;
            if (moved)
            {
                MoveTo(mouse);
                return;
            }
            bool anyEdge = false;
            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButtonDown(b) || Input.GetMouseButtonUp(b)) anyEdge = true;
            }
            PointerEventData left = GetPointerData(PointerEventData.InputButton.Left);
            bool hoverGone = (object)left.pointerEnter != null && !UIRaycast.CanReceivePointer(left.pointerEnter);
            if (anyEdge || hoverGone) UpdatePointer();
        }

        // Once per frame (from EventSystem.Update): the pointer, presses and releases of the three mouse buttons, the wheel.
        public override void Process()
        {
            RefreshPointer();
            for (int b = 0; b < 3; b++)
            {
                PointerEventData.InputButton button = (PointerEventData.InputButton)b;
                if (Input.GetMouseButtonDown(b)) Press(button);
                if (Input.GetMouseButtonUp(b)) Release(button);
            }
            Vector2 scroll = Input.mouseScrollDelta;
            if (scroll != Vector2.zero) Scroll(scroll);
        }
    }
}
