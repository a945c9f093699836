using UnityEngine;

/// <summary>
/// A spawned window the UIManager keeps track of: its window id and its object.
/// </summary>
public class UIWinData
{
    public string Name;
    public GameObject WinGO;

    public UIWinData()
    {
    }
}
