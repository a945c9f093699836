using System;

/// <summary>
/// Puts a UISectionContainer class on the window panel with this id (UIManager.GetSectionClassTypesForPanel).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class UIWinPanelID : Attribute
{
    public UIWinPanelID(string panelId)
    {
        PanelId = panelId;
    }

    public string PanelId { get; private set; }
}
