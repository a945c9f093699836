// Stand-in for Unity's Resources: assets read from <Application.dataPath>/Resources (XML prefabs and
// ScriptableObjects, see StandIn/AssetLoader.cs); art is a blank placeholder named after its path.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LoadAsync and UnloadUnusedAssets are absent here.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return (T)AssetLoader.Load(path, typeof(T)); }
        public static Object Load(string path) { return AssetLoader.Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance) { return AssetLoader.Load(path, systemTypeInstance); }
        public static T[] LoadAll<T>(string path) where T : Object { return AssetLoader.LoadAll<T>(path); }
        public static void UnloadAsset(Object assetToUnload) { AssetLoader.Unload(assetToUnload); }

        internal static bool IsLoadedAsset(GameObject root) { return AssetLoader.IsPrefabRoot(root); }
    }
}
