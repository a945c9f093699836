/*
 * Shows the construction manager's build queue as a reorderable list under a total count, and
 * passes drag reorders back to the manager. Build subscribes to the queue count callback, writes
 * the count once, and adds one row per queued CBuildable through ListItemBuildFunc. A count change
 * calls Refresh, which removes the subscription before the base refresh, because Build adds it
 * again on every call. Destroy removes it the same way.
 */
using System.Collections.Generic;

/// <summary>
/// ui section for the construction build queue
/// </summary>
public class UISectionDbg_BuildQueue : UISectionContainer
{
    // -- Functions ---

    public UISectionDbg_BuildQueue() : base()
    {
    }

    public override void Build()
    {
        base.Build();

        MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged += OnBuildQueueCountChanged;

        // print out total item count.
        _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("Total Items In Queue: " + MF.Core.GM.ConstructionMgr.EntitiesToBeBuild.Count);

        // build the ui
        UISectionItemReOrderableList tabList = _parentWin.AddItem("UI/SectionItems/UISectionItemReorderableList", this) as UISectionItemReOrderableList;
        tabList.CBListItemIndexChanged += OnListItemIndexChanged;

        foreach (CBuildable item in MF.Core.GM.ConstructionMgr.EntitiesToBeBuild)
        {
            UIReorderableListItem newItem = tabList.CreateListItem(ListItemBuildFunc, item);
        }
    }

    // when the build list index changes, call the mgr to update
    private void OnListItemIndexChanged(UIReorderableListItem listItem, int originalIndex, int newIndex)
    {
        // The list reports the old and new row positions, and those same indices go to the
        // manager, so list order and queue order must match. For example, dragging row 0 to
        // position 2 moves queue entry 0 to index 2.
        MF.Core.GM.ConstructionMgr.SetBuildEntityIndex(originalIndex, newIndex);
    }

    private bool ListItemBuildFunc(UIReorderableListItem listItem)
    {
        var cBuildItem = listItem.DataObject as CBuildable;
        if (cBuildItem == null)
            return false;

        // Each row holds a build queue item that shows the CBuildable given to SetData. A data
        // object of any other type returns false before this is created.
        var section = _parentWin.AddItem("UI/SectionItems/UISectionItemBuildQueueItem", this) as UISectionItemBuildQueueItem;
        section.SetData(cBuildItem);

        listItem.AddItem(section);

        return true;
    }

    public override void Destroy()
    {
        MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged -= OnBuildQueueCountChanged;
        base.Destroy();
    }

    public override void Refresh()
    {
        MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged -= OnBuildQueueCountChanged;
        base.Refresh();
    }

    private void OnBuildQueueCountChanged(int count)
    {
        Refresh();
    }
}
