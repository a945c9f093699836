// Stand-in for Unity's QualitySettings: the chosen level and vertical sync setting are kept.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int s_VSyncCount = 1;
        static int s_Level;

        public static int vSyncCount { get { return s_VSyncCount; } set { s_VSyncCount = Mathf.Clamp(value, 0, 4); } }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0) return;
            s_Level = index;
        }

        internal static int Level { get { return s_Level; } }

        internal static void ResetState() { s_VSyncCount = 1; s_Level = 0; }
    }
}
