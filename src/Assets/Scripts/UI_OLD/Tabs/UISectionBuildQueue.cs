/*
 * Shows the construction manager's build queue as a reorderable list and keeps it in step with the
 * manager's added, removed and count-changed events. Dragging an item reports the old and new
 * index back to the manager. Removals and count changes re-sort the rows by each buildable's
 * Priority. Entries whose parent entity is missing or is a build blueprint are not listed. An
 * optional structure-category filter hides rows whose ui_struct_cat property is not in the filter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UISectionBuildQueue : UISectionContainer
{
    /// <summary>
    /// Null means no filter, so every row stays visible.
    /// </summary>
    private List<string> _filterStructureCategories;
    private UISectionItemReOrderableList _reorderList;

    public override void Build()
    {
        base.Build();

        HideHeader();

        MF.Core.GM.ConstructionMgr.CBBuildQueueItemAdded += OnBuildQueueItemAdded;
        MF.Core.GM.ConstructionMgr.CBBuildQueueItemRemoved += OnBuildQueueItemRemoved;
        MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged += OnBuildQueueCountChanged;

        _reorderList = _parentWin.AddItem("UI/SectionItems/UISectionItemReorderableList", this) as UISectionItemReOrderableList;
        _reorderList.CBListItemIndexChanged += OnListItemIndexChanged;

        foreach (CBuildable buildable in MF.Core.GM.ConstructionMgr.EntitiesToBeBuild)
        {
            if (buildable.ParentAsEntity == null || buildable.ParentAsEntity.IsBuildBlueprint)
            {
                continue;
            }

            BuildQueueItem(buildable);
        }

        // The fixed minimum height keeps the list at least 325 units tall in the layout, however
        // few rows it holds.
        _reorderList.GetComponent<UnityEngine.UI.LayoutElement>().minHeight = 325f;
    }

    private void BuildQueueItem(CBuildable b)
    {
        // ListItemBuildFunc fills the new row with a build-queue item for b.
        UIReorderableListItem newListItem = _reorderList.CreateListItem(ListItemBuildFunc, b);
        
        if(_filterStructureCategories != null)
        {
            // Rows added after a filter was set are hidden at once if their category is not in it,
            // matching what SetStructureCategoryFilters did to the existing rows.
            if (!_filterStructureCategories.Contains(b.Parent.GetPropertyValue<string>("ui_struct_cat")))
            {
                // filter it out by default if it isnt displaying this one
                newListItem.gameObject.SetActive(false);
            }
        }
    }

    public override void Destroy()
    {
        MF.Core.GM.ConstructionMgr.CBBuildQueueItemAdded -= OnBuildQueueItemAdded;
        MF.Core.GM.ConstructionMgr.CBBuildQueueItemRemoved -= OnBuildQueueItemRemoved;
        MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged -= OnBuildQueueCountChanged;

        base.Destroy();
    }

    public override void Refresh()
    {
        // Build subscribes these handlers again. Removing them first keeps each one attached only
        // once if the refresh rebuilds the section.
        MF.Core.GM.ConstructionMgr.CBBuildQueueItemAdded -= OnBuildQueueItemAdded;
        MF.Core.GM.ConstructionMgr.CBBuildQueueItemRemoved -= OnBuildQueueItemRemoved;
        MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged -= OnBuildQueueCountChanged;
        base.Refresh();
    }

    public void SetStructureCategoryFilters(List<string> categories)
    {
        _filterStructureCategories = categories;

        // Applies the new filter to every existing row. The categories list must not be null here,
        // because Contains is called on it.
        foreach (UIReorderableListItem listItem in _reorderList.ListItems)
        {
            CBuildable dataObj = listItem.DataObject as CBuildable;

            if (dataObj == null)
            {
                continue;
            }

            if (_filterStructureCategories.Contains(dataObj.Parent.GetPropertyValue<string>("ui_struct_cat")))
            {
                listItem.Show();
            }
            else
            {
                listItem.Hide();
            }
        }
    }

    private void OnListItemIndexChanged(UIReorderableListItem listItem, int originalIndex, int newIndex)
    {
        MF.Core.GM.ConstructionMgr.SetBuildEntityIndex(originalIndex, newIndex);
    }

    private bool ListItemBuildFunc(UIReorderableListItem listItem)
    {
        CBuildable buildable = listItem.DataObject as CBuildable;

        // Rows whose data is not a CBuildable get no content and report false.
        if (buildable == null)
        {
            return false;
        }

        UISectionItemBuildQueueItem buildItem = _parentWin.AddItem("UI/SectionItems/UISectionItemBuildQueueItem") as UISectionItemBuildQueueItem;
        buildItem.SetData(buildable);
        listItem.AddItem(buildItem);

        return true;
    }

    private void SortListItems()
    {
        foreach (UIReorderableListItem listItem in _reorderList.ListItems)
        {
            // The sibling index equals Priority, so a buildable with Priority 0 moves to the top
            // of the list. Every row's data must be a CBuildable for this cast to work.
            listItem.transform.SetSiblingIndex(((CBuildable)listItem.DataObject).Priority);
        }
    }

    private void OnBuildQueueItemAdded(CBuildable b)
    {
        if (b.ParentAsEntity == null || b.ParentAsEntity.IsBuildBlueprint)
        {
            return;
        }

        BuildQueueItem(b);
    }

    private void OnBuildQueueItemRemoved(CBuildable b)
    {
        // Finds the row by reference to the removed buildable.
        UIReorderableListItem targetList = _reorderList.ListItems.Where(i => i.DataObject == b).FirstOrDefault();
        _reorderList.RemoveItem(targetList);
        SortListItems();
    }

    private void OnBuildQueueCountChanged(int count)
    {
        if (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
        {
            return;
        }

        // sorting changes don't matter if in start area
        // all this does is make a visual change
        SortListItems();
    }
}
