using System;

/// <summary>
/// Resources path of the section prefab a UISectionContainer class is built in (UIManager.GetSectionPrefabPath).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UISectionPrefab : Attribute
{
    public UISectionPrefab(string prefabPath)
    {
        PrefabPath = prefabPath;
    }

    public string PrefabPath { get; private set; }
}
