/*
 * Panel for adding an order to a craft queue. SetData stores the queue and the item, creating an
 * empty item when none is given, then calls Init and Refresh. BuildSections adds the editing
 * section only when a queue is set. Apply adds the item to the queue, reports it through
 * CBApplyClicked and destroys the panel, but only when the section's craft count is above zero.
 * Cancel only destroys the panel.
 */
using UnityEngine;

public class UIWinManageCraftQueueItem : UISectionPanel
{
    UISectionManageCraftQueueItem _craftQueueItemSection;
    CCraftQueue _craftQueue;
    CraftQueueItem _craftQueueItem;
    
    public System.Action<CraftQueueItem> CBApplyClicked;
    
    public void SetData(CCraftQueue craftQueue, CraftQueueItem craftItem)
    {
        _craftQueue = craftQueue;
        _craftQueueItem = craftItem;
        if(_craftQueueItem == null)
        {
            _craftQueueItem = new CraftQueueItem();
        }
        Init();
        Refresh();
    }

    protected override void BuildSections()
    {
        base.BuildSections();

        if(_craftQueue == null)
        {
            return;
        }

        _craftQueueItemSection = AddSection<UISectionManageCraftQueueItem>("uisecheader.additemorder", string.Empty, _craftQueue, "UI/UISectionV2");
        _craftQueueItemSection.SetCraftQueueItem(_craftQueueItem);
    }

    public override void Destroy()
    {
        _craftQueueItem = null;
        _craftQueue = null;
        _craftQueueItemSection = null;
        CBApplyClicked = null;

        base.Destroy();
    }

    public void OnApply()
    {
        Debug.Log(this + " :: OnApply");
        // A count of zero or less leaves the panel open and only logs the count.
        if (_craftQueueItemSection.CraftCount() <= 0)
        {
            Debug.Log(this + " :: Craft Count: " + _craftQueueItemSection.CraftCount());
            return;
        }

        _craftQueue.AddCraftQueueItem(_craftQueueItem);
        
        if (CBApplyClicked != null)
        {
            CBApplyClicked(_craftQueueItem);
        }

        Destroy();
    }

    public void OnCancel()
    {
        Destroy();
    }
}
