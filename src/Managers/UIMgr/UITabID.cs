using System;

/// <summary>
/// Puts a UISectionContainer class on the tab with this GDUITab id (UIManager.GetSectionClassTypesForTab).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class UITabID : Attribute
{
    public UITabID(string tabId)
    {
        TabId = tabId;
    }

    public string TabId { get; private set; }
}
