/*
 * Lists discovery groups as collapsible sections and shows a clicked item's details in
 * DiscoveryInfo. Each Show clears the info panel, rebuilds the list from the discovery manager and
 * spawns the discovery tip popup. The list panel itself is initialized only on the first Show.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIFacManagerSectionDiscoveries : UIWindowPanel
{
    [SerializeField]
    public UISectionPanelGeneric DiscoveryListSection;

    [SerializeField]
    public UIWinPanelDiscoveryInfo DiscoveryInfo;
    
    private bool _initialized;

    //=================================================================================================================

    public override void Show()
    {
        base.Show();

        if (!_initialized)
        {
            DiscoveryListSection.Init();
            _initialized = true;
        }

        DiscoveryInfo.SetDiscoveryData(null);
        InitDiscoveryList();

        MF.Core.GM.UIMgr.SpawnTipPopup("poptip_discoverywin");
    }

    //=================================================================================================================

    private void InitDiscoveryList()
    {
        DiscoveryListSection.Refresh();

        List<GDDiscoveryGroup> discoveryGroups = MF.Core.GM.DiscoveryMgr.DiscoveryGroups;
        // A null or empty group list logs an error and adds no sections, not even the none-found
        // message.
        if (discoveryGroups == null || discoveryGroups.Count == 0)
        {
            Debug.LogError("Error Loading Discovery Groups.");
            return;
        }

        int discoverySectionCount = 0;

        foreach(GDDiscoveryGroup group in discoveryGroups)
        {
            // Outside debug mode, null groups and groups at 0% completion are skipped. With debug
            // on, every group is listed, null ones included.
            if (!MF.Core.GM.DebugMgr.DebugOn)
            {
                if(group == null || MF.Core.GM.DiscoveryMgr.DiscoveryGroupPercentComplete(group) == 0f)
                {
                    continue;
                }
            }
            
            UISectionDiscoveryGroup discoverySection = DiscoveryListSection.AddSection<UISectionDiscoveryGroup>(string.Empty, string.Empty, group, "UI/UISectionListGroup");
            // Each group starts collapsed and forwards item clicks to OnGroupItemClicked.
            discoverySection.SetCollapsed(true);
            discoverySection.CBGroupItemClicked += OnGroupItemClicked;
            ++discoverySectionCount;
        }

        // When no group qualified, a header-less container with the translated none-found text at
        // font size 16 is added instead.
        if (discoverySectionCount == 0)
        {
            UISectionContainer section = DiscoveryListSection.AddSection<UISectionContainer>(string.Empty, string.Empty, null);
            section.HideHeader();

            UISectionItemText text = section.ParentWin.AddItem(UISectionItemType.Text, section) as UISectionItemText;
            text.SetDescriptor("cmanwin.discoveries.nonefound".Translate());
            text.Text.fontSize = 16f;   
        }
    }

    //=================================================================================================================

    private void OnGroupItemClicked(GDDiscoveryGroup group, GDDiscoveryItem item)
    {
        // Item clicks from any group show that item; the group argument is not used.
        DiscoveryInfo.SetDiscoveryData(item);
    }
}
