// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUILayoutOption): nothing is drawn and no control is ever
// clicked (buttons return false); windows run their contents and return their rectangle; Begin/End groups are
// tracked so that they balance.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        internal enum Group { Area, Vertical, ScrollView }

        static readonly Stack<Group> s_Groups = new Stack<Group>();

        internal static void Begin(Group group) { s_Groups.Push(group); }

        // Ends the innermost group of that kind; an End without its Begin is reported, as Unity does.
        internal static void End(Group group)
        {
            if (s_Groups.Count == 0 || s_Groups.Peek() != group)
            {
                Debug.LogError("GUILayout: Mismatched LayoutGroup." + group);
                return;
            }
            s_Groups.Pop();
        }

        internal static int OpenGroups { get { return s_Groups.Count; } }

        internal static void ResetGroups() { s_Groups.Clear(); }

        public static void Box(Rect position, string text) { }

        // Runs the window's contents (which draw nothing) and gives back its rectangle: nothing moves or resizes it.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            RunWindow(id, func);
            return clientRect;
        }

        internal static void RunWindow(int id, WindowFunction func)
        {
            int depth = s_Groups.Count;
            if (func != null) func(id);
            if (s_Groups.Count != depth)
            {
                Debug.LogError("GUI Error: You are pushing more GUIClips than you are popping. Make sure they are balanced.");
                while (s_Groups.Count > depth) s_Groups.Pop();
            }
        }

        // No mouse drags a window here.
        public static void DragWindow() { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string Kind;
        internal readonly float Value;

        internal GUILayoutOption(string kind, float value) { Kind = kind; Value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.RunWindow(id, func);
            return screenRect;
        }

        public static void BeginArea(Rect screenRect) { GUI.Begin(GUI.Group.Area); }
        public static void EndArea() { GUI.End(GUI.Group.Area); }

        public static void BeginVertical(params GUILayoutOption[] options) { GUI.Begin(GUI.Group.Vertical); }
        public static void EndVertical() { GUI.End(GUI.Group.Vertical); }

        // Nothing scrolls: the position given is the position returned.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUI.Begin(GUI.Group.ScrollView);
            return scrollPosition;
        }

        public static void EndScrollView() { GUI.End(GUI.Group.ScrollView); }

        public static void Label(string text, params GUILayoutOption[] options) { }

        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
    }
}
