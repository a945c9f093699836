using System;
using MF.Core;
using UnityEngine;

/// <remarks>
/// Section Generic inherits from UISectionPanel, which means you can interchange when using UIManagement.OpenPanel.
/// </remarks>
public class UISectionPanelGeneric : UISectionPanel
{
    [Header("UISectionPanelGeneric")]
    [Tooltip("If set then this panel will auto population section content with UISectionContainers that match this id. Matching section containers must have UIWinPanelID class attribute set.")]
    public string UIPanelId;

    // track if this was initialized
    private bool _initialized = false;

    private void Start()
    {
        Init();
    }

    public override void Init()
    {
        // Init is also reachable from Start, so a panel opened and initialized by hand must not
        // rebuild. A second base.Init would clear all sections.
        if (_initialized)
        {
            return;
        } 
        
        base.Init();
        // The flag is set before the sections are built, so any Init call that happens while they
        // are being built returns here.
        _initialized = true;
        // check for a tagged class to build
        if (!String.IsNullOrEmpty(UIPanelId))
        {
            BuildSectionsFromPanelTag();
        }
    }

    private void BuildSectionsFromPanelTag()
    {
        var classTypes = GM.UIMgr.GetSectionClassTypesForPanel(UIPanelId);
        if (classTypes.Length == 0)
        {
            Debug.Log("No Section Classes Found For Panel ID: " + UIPanelId);
        }

        foreach (var classType in classTypes)
        {
            // This passes the short type name, which AddSection resolves with Type.GetType. No
            // header text or guide topic is given.
            AddSection(classType.Name, string.Empty, string.Empty, null);
        }
    }
}
