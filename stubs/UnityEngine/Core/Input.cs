// Stand-in for Unity's Input: key and mouse-button states and the mouse position are set by the host
// (Engine.SetKey/SetMouseButton/SetMousePosition/SetScroll) and applied at the start of the next frame; Down/Up are true
// for exactly that one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private const int KeyCount = 512;

        private static readonly bool[] s_Held = new bool[KeyCount];
        private static readonly bool[] s_Down = new bool[KeyCount];
        private static readonly bool[] s_Up = new bool[KeyCount];
        private static readonly List<int> s_Edges = new List<int>();
        private static readonly List<KeyValuePair<int, bool>> s_Pending = new List<KeyValuePair<int, bool>>();
        private static Vector3 s_MousePosition;
        private static Vector2 s_PendingScroll;
        private static Vector2 s_Scroll;

        internal static void Reset()
        {
            System.Array.Clear(s_Held, 0, KeyCount);
            System.Array.Clear(s_Down, 0, KeyCount);
            System.Array.Clear(s_Up, 0, KeyCount);
            s_Edges.Clear();
            s_Pending.Clear();
            s_MousePosition = Vector3.zero;
            s_PendingScroll = s_Scroll = Vector2.zero;
        }

        internal static void QueueKey(int code, bool down)
        {
            if (code <= 0 || code >= KeyCount) return;
            s_Pending.Add(new KeyValuePair<int, bool>(code, down));
        }

        // How often the host moved the mouse (a move back to the same point still takes the pointer off a clicked object).
        internal static int s_MouseMoves;

        internal static void SetMousePosition(Vector3 p) { s_MousePosition = p; s_MouseMoves++; }

        internal static void QueueScroll(Vector2 d) { s_PendingScroll += d; }

        // Start of a frame: the host's changes since the last frame become this frame's states and edges.
        internal static void BeginFrame()
        {
            foreach (KeyValuePair<int, bool> e in s_Pending)
            {
                int c = e.Key;
                if (e.Value == s_Held[c]) continue;
                s_Held[c] = e.Value;
                if (e.Value) s_Down[c] = true;
                else s_Up[c] = true;
                s_Edges.Add(c);
            }
            s_Pending.Clear();
            s_Scroll = s_PendingScroll;
            s_PendingScroll = Vector2.zero;
        }

        // End of a frame: Down/Up last one frame.
        internal static void EndFrame()
        {
            foreach (int c in s_Edges)
            {
                s_Down[c] = false;
                s_Up[c] = false;
            }
            s_Edges.Clear();
            s_Scroll = Vector2.zero;
        }

        private static bool Valid(KeyCode key) { return (int)key > 0 && (int)key < KeyCount; }

        /// <summary>
        /// Unity's GetAxis, GetButton and key-name string overloads are absent here.
        /// </summary>
        public static bool GetKey(KeyCode key) { return Valid(key) && s_Held[(int)key]; }
        public static bool GetKeyDown(KeyCode key) { return Valid(key) && s_Down[(int)key]; }
        public static bool GetKeyUp(KeyCode key) { return Valid(key) && s_Up[(int)key]; }

        public static bool GetMouseButton(int button) { return GetKey(MouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(MouseKey(button)); }

        internal static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) return KeyCode.None;
            return KeyCode.Mouse0 + button;
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        // The wheel's movement this frame (read by the UI part's input module for PointerEventData.scrollDelta).
        public static Vector2 mouseScrollDelta { get { return s_Scroll; } }
    }
}
