/// <summary>
/// Keeps the counters on the research and discoveries HUD buttons current. Both start at zero.
/// Research takes its count straight from the research manager's event. Discoveries recounts every
/// new item across all discovery groups whenever an item is discovered or stops being new. Handlers
/// are attached in Start and detached in OnDestroy.
/// </summary>
public class UIHUDLeftButtonGroup : UIWindowPanel
{
    #region Unity/MonoBehavior Methods
    
    private void Start()
    {
        ResearchBtn.SetCounterNum(0);
        DiscoveriesBtn.SetCounterNum(0);
        
        MF.Core.GM.ResearchMgr.CBAvailableResearchCountChanged += OnAvailableResearchCountChanged;
        MF.Core.GM.DiscoveryMgr.CBItemDiscovered += OnItemDiscovered;
        MF.Core.GM.DiscoveryMgr.CBItemNoLongerNew += OnItemNoLongerNew;
    }

    private void OnDestroy()
    {
        MF.Core.GM.ResearchMgr.CBAvailableResearchCountChanged -= OnAvailableResearchCountChanged;
        MF.Core.GM.DiscoveryMgr.CBItemDiscovered -= OnItemDiscovered;
        MF.Core.GM.DiscoveryMgr.CBItemNoLongerNew -= OnItemNoLongerNew;
    }

    #endregion

    public UIHUDButton ResearchBtn;
    public UIHUDButton DiscoveriesBtn;
    
    private void OnAvailableResearchCountChanged(int count)
    {
        ResearchBtn.SetCounterNum(count);
    }

    private void OnItemDiscovered(GDDiscoveryItem discovery)
    {
        UpdateDiscoveryCounter();
    }

    private void OnItemNoLongerNew(GDDiscoveryItem discovery)
    {
        UpdateDiscoveryCounter();
    }

    private void UpdateDiscoveryCounter()
    {
        // Recounts from scratch on each event. For example, groups holding 1 and 3 new items set
        // the counter to 4.
        var count = 0;
        foreach(var group in MF.Core.GM.DiscoveryMgr.DiscoveryGroups)
        {
            var items = MF.Core.GM.DiscoveryMgr.GetDiscoveryItemsInGroup(group);
            foreach(var item in items)
            {
                if (item.IsNew)
                {
                    count++;
                }
            }
        }
        
        DiscoveriesBtn.SetCounterNum(count);
    }
}
