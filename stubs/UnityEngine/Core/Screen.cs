// Stand-in for Unity's Screen (skeleton: members are filled in by the core runtime).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }
}
