/*
 * Section-panel version of the craft order window. SetData stores the queue and the item,
 * substituting a new empty item when none is passed. It then builds a header, an editing section
 * and cancel and apply buttons. Apply needs a craft count above zero and all ingredients assigned.
 * If both hold, it calls Apply on the item, adds it to the queue, reports it through
 * CBApplyClicked and destroys the panel.
 */
using UnityEngine;

public class UIWinManageCraftQueueItemV2 : MonoBehaviour
{
    public UISectionPanelGeneric SectionPanel;
    public UISectionItemButton CancelButton;
    public UISectionItemButton ApplyButton;
    UISectionManageCraftQueueItem _craftQueueItemSection;
    CCraftQueue _craftQueue;
    CraftQueueItem _craftQueueItem;

    public System.Action<CraftQueueItem> CBApplyClicked;

    public void SetData(CCraftQueue craftQueue, CraftQueueItem craftItem)
    {
        _craftQueue = craftQueue;
        _craftQueueItem = craftItem;
        if (_craftQueueItem == null)
        {
            _craftQueueItem = new CraftQueueItem();
        }
        SectionPanel.Init();
        BuildContent();
    }

    public void Destroy()
    {
        // The callback is dropped before the panel is destroyed, so the window keeps no reference
        // to the caller.
        CBApplyClicked = null;
        SectionPanel.Destroy();
    }

    private void BuildContent()
    {
        if (_craftQueueItem == null)
        {
            return;
        }
        
        SectionPanel.SetHeaderText("uisecheader.additemorder".Translate());
        _craftQueueItemSection = SectionPanel.AddSection<UISectionManageCraftQueueItem>(string.Empty, string.Empty, _craftQueue, "UI/UISectionV2");
        _craftQueueItemSection.SetCraftQueueItem(_craftQueueItem);

        CancelButton.Init();
        CancelButton.SetDescriptor("uigen.cancel".Translate());
        CancelButton.OnButtonClick += OnCancelBtnClicked;

        ApplyButton.Init();
        ApplyButton.SetDescriptor("uigen.apply".Translate());
        ApplyButton.OnButtonClick += OnApplyButtonClicked;
    }

    private void OnApplyButtonClicked(UISectionItemButton obj)
    {
        // If either check fails nothing happens, and the window stays open for further editing.
        if (_craftQueueItemSection.CraftCount() <= 0 || !_craftQueueItem.IngredientsAssigned())
        {
            return;
        }

        // Set up targets list
        _craftQueueItem.Apply();
        // Add the item
        _craftQueue.AddCraftQueueItem(_craftQueueItem);

        if (CBApplyClicked != null)
        {
            CBApplyClicked(_craftQueueItem);
        }

        Destroy();
    }

    private void OnCancelBtnClicked(UISectionItemButton obj)
    {
        Destroy();
    }
}
