/*
 * Abstract base for window panels that stack section containers inside SectionContent. Init reads
 * spacing and padding from SectionContent's VerticalLayoutGroup. AddSection instantiates a section
 * prefab, attaches the requested UISectionContainer subclass, initializes it and subscribes to its
 * size callback. Every change in membership or container size recomputes the total height, and
 * CBVerticalSizeChanged fires when that height differs from the cached value. AddItem resolves
 * item types to resource paths, instantiates item prefabs and hands them to a container. Init must
 * run before any section is added, because it creates the container list.
 */
using System;
using System.Collections.Generic;
using MF.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI Panel that holds UI Section Controllers.
/// </summary>
public abstract class UISectionPanel : UIWindowPanel
{
    public GameObject SectionContent;
    /// <summary>
    /// Holds the containers created by AddSection, in the order they were added.
    /// </summary>
    private List<UISectionContainer> _sectionContainers;
    /// <summary>
    /// The last computed total height. UpdateVerticalSize compares against it, so listeners fire
    /// only on change.
    /// </summary>
    private float _verticalSize;
    private float _verticalItemSpacing;
    /// <summary>
    /// The sum of the layout group's top and bottom padding.
    /// </summary>
    private float _verticalItemPadding;

    /// <summary>
    /// Fired with this panel and the new height whenever the computed height changes.
    /// </summary>
    public Action<UISectionPanel, float> CBVerticalSizeChanged;
    
    public override void Init()
    {
        // The list survives repeated Init calls. ClearSections at the end of Init empties it.
        if (_sectionContainers == null)
        {
            _sectionContainers = new List<UISectionContainer>();
        }

        if (SectionContent == null)
        {
            // Only logged. The next statement still dereferences SectionContent.
            Debug.LogError($"{this} :: Missing Section Content GameObject For: {gameObject.name}");
        }

        VerticalLayoutGroup layoutGroup = SectionContent.GetComponent<VerticalLayoutGroup>();
        if (layoutGroup != null)
        {
            _verticalItemSpacing = layoutGroup.spacing;
            // For example, top padding 10 and bottom padding 6 give 16.
            _verticalItemPadding = layoutGroup.padding.top + layoutGroup.padding.bottom;
        }
        else
        {
            _verticalItemSpacing = 0;
            _verticalItemPadding = 0;
        }

        ClearSections();
    }

    /// <summary>
    /// Rebuilds from scratch: it removes current sections, lets the subclass build new ones in
    /// BuildSections, then shows the panel.
    /// </summary>
    public void Refresh()
    {
        ClearSections();
        BuildSections();
        Show();
    }

    protected virtual void BuildSections()
    {
        // Build your sections from a class that inherits from this.
    }
    
    /// <summary>
    /// The callback is nulled before ClearSections, so the UpdateVerticalSize inside it notifies no
    /// one.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
        CBVerticalSizeChanged = null;
        ClearSections();
    }

    public float VerticalSize
    {
        get { return _verticalSize; }
    }
    
    protected void ClearSections()
    {
        if (_sectionContainers == null)
        {
            return;
        }

        // Each container's Destroy removes its items and GameObject. DestroyChildren then removes
        // anything else left under SectionContent.
        foreach (var container in _sectionContainers)
        {
            container.Destroy();
        }

        if (SectionContent != null && SectionContent.transform != null)
        {
            GenUtil.DestroyChildren(SectionContent.transform);
        }
        
        _sectionContainers.Clear();
        // With an empty list the height falls to the padding alone.
        UpdateVerticalSize();
    }

    /// <summary>
    /// Adds a section to this panels local list
    /// </summary>
    private void AddSectionToLocalList(UISectionContainer container)
    {
        if (container == null)
        {
            return;
        }

        // Subscribing means later size changes of the container also update this panel's height.
        container.CBRectDimensionsChanged += OnContainerDimensionsChanged;
        _sectionContainers.Add(container);
        UpdateVerticalSize();
    }

    private void OnContainerDimensionsChanged(UISectionContainer container, RectTransform rectTransform)
    {
        UpdateVerticalSize();
    }
    
    /// <summary>
    /// Add a section container of the passed in class. Loads the standard section container prefab from resources, adds the passed in class, and initializes.
    /// Returns the new section.
    /// </summary>
    public UISectionContainer AddSection(string sectionClassName, string headerTextID, string guideTopicID="", object dataObject = null)
    {
        if (String.IsNullOrEmpty(sectionClassName))
        {
            "{0} :: Error Adding Section Container. Passed in sectionClassName is null or empty".LogError(this);
            return null;
        }
        
        // An unqualified name resolves only types in the executing assembly or mscorlib.
        // Namespaced types need the namespace in the name.
        Type newSectionType = Type.GetType(sectionClassName);
        if (newSectionType == null)
        {
            "{0} :: Error Adding Section Container. {1} class name not found!".LogError(this, sectionClassName);
            return null;
        }
        
        //create the new container from the db
        string sectionPath = GM.UIMgr.GetSectionPrefabPath(newSectionType);
        // UIMgr returns null when the type has no registered prefab, and then the default section
        // prefab is used.
        var prefab = sectionPath == null
            ? GM.DB.GetResource<GameObject>("UI/UISectionV2")
            : GM.DB.GetResource<GameObject>(sectionPath);

        // Parented under SectionContent with its local transform kept, so the vertical layout
        // places it.
        var go = Instantiate(prefab, SectionContent.transform, false);
        UISectionLoader sectionLoader = go.GetComponent<UISectionLoader>();
        // attach the child class and cast it to the return type
        var container = go.AddComponent(newSectionType) as UISectionContainer;
        
        if (container != null)
        {
            // An explicit guide topic wins. Otherwise an EntityComponent data object supplies its
            // own default. The is check already excludes null.
            if (String.IsNullOrEmpty(guideTopicID) && dataObject != null && dataObject is EntityComponent)
            {
                // check if the attached entity component has a default guide topic id
                guideTopicID = (dataObject as EntityComponent).SectionGuideTopicID;
            }
            
            // The data object is set before Init, so a subclass Build can read DataObject.
            container.SetDataObject(dataObject);
            container.Init(sectionLoader, headerTextID, guideTopicID, this);
            
            AddSectionToLocalList(container);
        }
        else
        {
            Debug.LogError($"{this} :: Error Adding UI Section. Section Prefab Missing UISectionContainer script!");
            Destroy(go);
        }

        return container;
    }

    /// <summary>
    /// Generic function to add a section. Loads the prefab UISectionV2 from resources, adds the UISection child class, and initializes.
    /// Returns the new section.
    /// </summary>
    public T AddSection<T>(string headerTextID, string guideTopicID="", object dataObject=null, string SectionPrefabPath = "UI/UISectionV2") where T : UISectionContainer
    {
        // Unlike the string overload, this version skips the UIMgr prefab lookup and the
        // EntityComponent guide topic fallback. It loads the path given by the caller.
        var prefab = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>(SectionPrefabPath);
        var go = Instantiate(prefab, SectionContent.transform, false);
        UISectionLoader sectionLoader = go.GetComponent<UISectionLoader>();
        T container = go.AddComponent<T>();
        
        if (container != null)
        {
            container.SetDataObject(dataObject);
            container.Init(sectionLoader, headerTextID, guideTopicID, this);
            
            AddSectionToLocalList(container);
        }
        else
        {
            Debug.LogError($"{this} :: Error Adding UI Section. Section Prefab Missing UISectionContainer script!");
            Destroy(go);
        }

        return container;
    }
    
    /// <summary>
    /// Removes All Added UISections
    /// </summary>
    public void RemoveAllSections()
    {
        // Destroys and untracks every section but leaves other children of SectionContent in
        // place.
        foreach (var section in _sectionContainers)
        {
            section.Destroy();
        }
        
        _sectionContainers.Clear();
        UpdateVerticalSize();
    }
    
    /// <summary>
    /// Remove a UISection
    /// </summary>
    public void RemoveSection(UISectionContainer container)
    {
        // Breaking right after Remove keeps the enumerator from advancing over the modified list.
        foreach (var section in _sectionContainers)
        {
            if (section == container)
            {
                section.Destroy();
                _sectionContainers.Remove(section);
                UpdateVerticalSize();
                break;
            }
        }
    }
    
    /// <summary>
    /// Return a UISection with attached container data that matches the param
    /// </summary>
    public UISectionContainer FindContainerWithData(object dataObject)
    {
        // The match uses reference equality. Containers with no data are skipped, so a null
        // argument returns null.
        foreach (var container in _sectionContainers)
        {
            if (container.DataObject == null)
            {
                continue;
            }

            if (container.DataObject == dataObject)
            {
                return container;
            }
        }

        return null;
    }
    
    public UISectionItem AddItem(UISectionItemType type, UISectionContainer container = null)
    {
        var result = string.Empty;

        // Types not listed here leave the path empty. AddItem(string) then logs an error and
        // returns null.
        switch (type)
        {
            case UISectionItemType.Text:
                result = "UI/SectionItems/SectionItemText";
                break;

            case UISectionItemType.IconText:
                result = "UI/SectionItems/SectionItemIconText";
                break;
            
            case UISectionItemType.Separator:
                result = "UI/SectionItems/UISectionItemSeparator";
                break;
            
            case UISectionItemType.Space:
                result = "UI/SectionItems/UISectionItemSpacer";
                break;

            case UISectionItemType.Button:
                result = "UI/SectionItems/SectionItemButton";
                break;
            
            case UISectionItemType.IconButton:
                result = "UI/SectionItems/SectionItemIconButton";
                break;
            
            case UISectionItemType.ListIconButton:
                result = "UI/SectionItems/UISectionItemListIconButton";
                break;

            case UISectionItemType.ColorButton:
                result = "UI/SectionItems/UISectionItemColorButton";
                break;

            case UISectionItemType.Dropdown:
                result = "UI/SectionItems/SectionItemDropdown";
                break;

            case UISectionItemType.InputText:
                result = "UI/SectionItems/UISectionItemInput";
                break;
            
            case UISectionItemType.HorizontalGroup:
                result = "UI/SectionItems/UISectionItemHGroup";
                break;
            
            case UISectionItemType.ListGroup:
                result = "UI/SectionItems/UISectionItemListGroup";
                break;
            
            case UISectionItemType.EntityItemQty:
                result = "UI/SectionItems/UISectionItemEntityItemQty";
                break;

            case UISectionItemType.Grid:
                result = "UI/SectionItems/UISectionItemGrid";
                break;

            case UISectionItemType.Progress:
                result = "UI/SectionItems/UISectionItemProgress2";
                break;
            
            case UISectionItemType.Toggle:
                result = "UI/SectionItems/UISectionItemToggle";
                break;
            
            case UISectionItemType.Slider:
                result = "UI/SectionItems/UISectionItemSlider";
                break;
            
            case UISectionItemType.Spinner:
                result = "UI/SectionItems/UISectionItemSpinner";
                break;
            
            case UISectionItemType.KeyRemap:
                result = "UI/SectionItems/UISectionItemKeyRemap";
                break;
            
            case UISectionItemType.ToggleListGroup:
                result = "UI/SectionItems/UISectionItemToggleListGroup";
                break;
            
            case UISectionItemType.CollapseGroup:
                result = "UI/SectionItems/UISectionItemCollapseGroup";
                break;
            
            case UISectionItemType.SpendPoints:
                result = "UI/SectionItems/UISectionItemSpendPoints";
                break;
            
            case UISectionItemType.JobRoleItem:
                result = "UI/SectionItems/UISectionItemJobRole";
                break;
            
            case UISectionItemType.ColonistSelectItem:
                result = "UI/SectionItems/UISectionItemColonistSelectItem";
                break;
            
            case UISectionItemType.VehicleTemplateBtn:
                result = "UI/SectionItems/UISectionItemVTBtn";
                break;
            
            case UISectionItemType.VehicleItem:
                result = "UI/SectionItems/UISectionItemVehicle";
                break;
            
            case UISectionItemType.CraftQueueItem:
                result = "UI/SectionItems/UISectionCraftQueueItem";
                break;
            
            case UISectionItemType.EquipmentSlot:
                result = "UI/SectionItems/UISectionItemEquipmentSlot";
                break;

            case UISectionItemType.Inventory:
                result = "UI/SectionItems/UISectionItemInventory";
                break;
        }

        return AddItem(result, container);
    }
    
    public UISectionItem AddItem(string prefabPath, UISectionContainer container = null)
    {
        // Items load through GameDataDB directly, while sections in the string overload go through
        // GM.DB.
        GameObject prefab = null;
        if (!String.IsNullOrEmpty(prefabPath))
        {
            prefab = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>(prefabPath);
        }

        if (prefab != null)
        {
            // Instantiated without a parent. When no container is passed, the item stays
            // unparented and untracked, and the caller must place it.
            var go = Instantiate(prefab);
            var item = go.GetComponent<UISectionItem>();
            if (item != null)
            {
                // The item is initialized before it is parented into the container.
                item.Init();
                if (container != null)
                {
                    container.AddItem(item);
                }
                
                return item;
            }
            else
            {
                Debug.LogError($"{this} :: Error Adding Section Item. Item does not contain script inherited from UISectionItem.");
                Destroy(go);
            }
        }
        else
        {
            Debug.LogError($"{this} :: Error Adding Section Item. Invalid Section Item Prefab Path: {prefabPath}");
        }

        return null;
    }

    /// <summary>
    /// Adds the heights of active containers, the spacing between them and the padding. For three
    /// active containers of heights 100, 50 and 30 with spacing 4 and padding 16, the result is 180
    /// + 2*4 + 16 = 204. With no active containers, Math.Max clamps the spacing term to 0 and only
    /// the padding remains.
    /// </summary>
    private void UpdateVerticalSize()
    {
        float size = 0;
        int activeCount = 0;
        foreach (var container in _sectionContainers)
        {
            // Inactive sections do not count toward the height.
            if (!container.gameObject.activeSelf)
            {
                continue;
            }

            // The height is taken from sizeDelta.y of each container's RectTransform.
            size += container.RectTransform.sizeDelta.y;
            activeCount++;
        }

        size += (Math.Max(activeCount - 1, 0) * _verticalItemSpacing) + _verticalItemPadding;
        
        if (size != _verticalSize)
        {
            _verticalSize = size;
            if (CBVerticalSizeChanged != null)
            {
                CBVerticalSizeChanged(this, _verticalSize);
            }
        }
    }

    public UISectionItem AddSeparator(UISectionContainer container)
    {
        return AddItem(UISectionItemType.Separator, container);
    }
    
    public UISectionItem AddSpace(float height, UISectionContainer container)
    {
        // AddItem returns the base type, so it is cast to UISectionItemSpacer to reach SetHeight.
        var spacer = AddItem(UISectionItemType.Space, container) as UISectionItemSpacer;
        spacer.SetHeight(height);
        return spacer;
    }
}
