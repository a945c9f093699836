// Stand-in for Unity's LayerMask: Unity's built-in layer names plus the game's, registered by the host.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's LayerMask, this struct holds no mask value and has no conversion to or from
    /// int, so only its static helpers work.
    /// </summary>
    public struct LayerMask
    {
        internal static readonly string[] s_Names = new string[32];

        static LayerMask() { ResetLayers(); }

        internal static void ResetLayers()
        {
            for (int i = 0; i < s_Names.Length; i++) s_Names[i] = null;
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        public static int NameToLayer(string layerName)
        {
            if (layerName == null) return -1;
            for (int i = 0; i < s_Names.Length; i++)
                if (s_Names[i] == layerName) return i;
            return -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_Names.Length) return "";
            return s_Names[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return mask;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
