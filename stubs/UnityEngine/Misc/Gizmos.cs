// Stand-in for Unity's Gizmos (editor scene-view drawing): the colour is kept; nothing is drawn.
namespace UnityEngine
{
    public static class Gizmos
    {
        static Color s_Color = Color.white;

        public static Color color { get { return s_Color; } set { s_Color = value; } }

        public static void DrawCube(Vector3 center, Vector3 size) { }

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
