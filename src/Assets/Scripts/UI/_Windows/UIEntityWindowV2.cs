/*
 * Shows one game data object in a tabbed info window whose sections are spread across tab groups,
 * with the info tab "tab_info" as the default. SetEntity opens the animator, builds the tab
 * content, header, buttons and footer, and then subscribes to the object's component-added,
 * component-removed and destroyed callbacks. Those callbacks let sections follow components as
 * they come and go, and they clear the selection when the object is destroyed. Sections come from
 * three sources: components, extra components the object supplies, and section classes registered
 * for the "entity_win" panel, each placed in the tabs its attributes name. Destroy unsubscribes
 * every callback and drops the object reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIEntityWindowV2 : UISectionPanelTabbed, IGameDataInfoWindow
{
    [Header("Entity Window")]
    public EditLabel EditLabelHeader;
    public Animator Animator;
    public GameObject ObjectIconContainer;
    public Image ObjectIcon;
    public UISectionItemButton IconButton;

    public UISectionItemButton EnableEntityButton;
    public UISectionItemButton DeconstructButton;
    public GameObject FooterResConsumerPrefab;
    public GameObject FooterResourceContainer;
    
    /// <summary>
    /// Set in SetEntity and cleared to null in Destroy. Every handler reads it.
    /// </summary>
    GameData _dataObject;

    /// <summary>
    /// The object's callbacks are subscribed only after BuildContent, so the add and remove
    /// handlers always act on a tab layout that already exists.
    /// </summary>
    public void SetEntity(GameData data)
    {
        _dataObject = data;
        Animator.SetBool("open", true);

        SetAutoSize(true, 100f, 525f);
        BuildContent();        
        SetupHeader();
        InitUtilityButtons();
        BuildFooterResources();

        _dataObject.CBComponentAdded += OnComponentAdded;
        _dataObject.CBComponentRemoved += OnComponentRemoved;
        _dataObject.CBDestroyed += OnDataObjectDestroyed;

        Show();        
    }

    /// <summary>
    /// Clears the click selection when the destroyed object is the currently selected entity. The
    /// window itself is not closed here.
    /// </summary>
    void OnDataObjectDestroyed(GameData data)
    {
        if ((data is GameEntity) && 
            (MF.Core.GM.SelectionMgr.SelectedEntity == (GameEntity)data))
        {
            MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);
        }
    }

    public GameData GetEntity()
    {
        return _dataObject;
    }
    
    /// <summary>
    /// The portrait handler is removed only for colonists, matching the only case where SetupHeader
    /// added it. Nulling the reference afterwards means no handler may run after Destroy.
    /// </summary>
    public override void Destroy()
    {
        EditLabelHeader.CBEditComplete -= OnEntityRename;

        if (_dataObject is EColonist)
            (_dataObject as EColonist).ColonistData.CBPortraitSpriteReady -= OnColonistPortraitReady;

        EnableEntityButton.OnButtonClick -= OnEnableEntityButtonClicked;
        DeconstructButton.OnButtonClick -= OnDeconstructEntityButtonClicked;
        _dataObject.CBComponentAdded -= OnComponentAdded;
        _dataObject.CBComponentRemoved -= OnComponentRemoved;
        _dataObject.CBDestroyed -= OnDataObjectDestroyed;

        _dataObject = null;

        base.Destroy();
    }

    public override void Hide()
    {
        Animator.SetBool("open", false);
    }

    /// <summary>
    /// Colonists show their current portrait immediately, and OnColonistPortraitReady swaps in the
    /// new sprite once UpdatePortrait delivers it. OnButtonClick is assigned with =, replacing any
    /// earlier click action. A colonist's icon points CameraMgr at the colonist entity, a vehicle's
    /// icon uses PlanetMapCamera, and any other object uses CameraMgr.
    /// </summary>
    void SetupHeader()
    {
        if (_dataObject is EColonist)
        {
            GDColonist colonist = (_dataObject as EColonist).ColonistData;
            HeaderTextTM.gameObject.SetActive(false);

            EditLabelHeader.SetDescriptor(colonist.ColonistName);
            EditLabelHeader.inputField.characterLimit = 18;
            EditLabelHeader.gameObject.SetActive(true);
            EditLabelHeader.CBEditComplete += OnEntityRename;

            colonist.UpdatePortrait();
            colonist.CBPortraitSpriteReady += OnColonistPortraitReady;

            ObjectIconContainer.SetActive(true);
            ObjectIcon.sprite = colonist.PortraitSprite;

            IconButton.Init();
            IconButton.OnButtonClick = (b) =>
            {
                MF.Core.GM.CameraMgr.TrackObject = colonist.ColonistEntity;
            };
        }
        else if (_dataObject is ESurfaceVehicle)
        {
            ESurfaceVehicle vehicle = _dataObject as ESurfaceVehicle;
            HeaderTextTM.gameObject.SetActive(false);

            EditLabelHeader.SetDescriptor(vehicle.VehicleData.DisplayName);
            EditLabelHeader.inputField.characterLimit = 18;
            EditLabelHeader.gameObject.SetActive(true);
            EditLabelHeader.CBEditComplete += OnEntityRename;

            if (_dataObject.SpriteIcon != null)
            {
                ObjectIconContainer.SetActive(true);
                ObjectIcon.sprite = _dataObject.SpriteIcon;
                IconButton.Init();
                IconButton.OnButtonClick = (b) =>
                {
                    MF.Core.GM.PlanetMapCamera.TrackObject = _dataObject as GameEntity;
                };
            }
            else
            {
                ObjectIconContainer.SetActive(false);
            }
        }
        else
        {
            EditLabelHeader.gameObject.SetActive(false);
            HeaderTextTM.text = _dataObject.DisplayName;

            if (_dataObject.SpriteIcon != null)
            {
                ObjectIconContainer.SetActive(true);
                ObjectIcon.sprite = _dataObject.SpriteIcon;

                IconButton.Init();
                IconButton.OnButtonClick = (b) =>
                {
                    MF.Core.GM.CameraMgr.TrackObject = _dataObject as GameEntity;
                };
            }
            else
            {
                ObjectIconContainer.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Replaces the header icon with the newly ready portrait.
    /// </summary>
    void OnColonistPortraitReady(GDColonist colonist, Sprite sprite)
    {
        ObjectIcon.sprite = sprite;
    }

    /// <summary>
    /// Looks up the info tab on each call. Unlike BuildContent, this adds the new component's
    /// section without checking construction progress or ShowSectionBeforeConstruction.
    /// </summary>
    void OnComponentAdded(GameData parent, EntityComponent component)
    {
        GDUITab infoTabGroup = MF.Core.GM.DB.FindDataByType<GDUITab>("tab_info", false);

        if (infoTabGroup == null)
        {
            Debug.LogError(this + " :: ERROR Building Entity Window Tab Groups. Info Tab 'tab_info' not found!");
            return;
        }

        SectionPanelTabGroup defaultTab = GetOrAddTabGroup(infoTabGroup);
        AddSectionContainer(component, defaultTab);
    }

    /// <summary>
    /// Removes the container holding this component from the same tab AddSectionContainer would
    /// have chosen, found through FindContainerWithData.
    /// </summary>
    void OnComponentRemoved(GameData parent, EntityComponent component)
    {
        GDUITab infoTabGroup = MF.Core.GM.DB.FindDataByType<GDUITab>("tab_info", false);

        if (infoTabGroup == null)
        {
            Debug.LogError(this + " :: ERROR Building Entity Window Tab Groups. Info Tab 'tab_info' not found!");
            return;
        }

        SectionPanelTabGroup defaultTab = GetOrAddTabGroup(infoTabGroup);
        RemoveSectionContainer(component, defaultTab);
    }

    /// <summary>
    /// Returns before anything is added when "tab_info" is missing, and the window is then left
    /// without any tab content.
    /// </summary>
    void BuildContent()
    {
        // grab the info tab which acts as our default tab
        GDUITab infoTabGroup = MF.Core.GM.DB.FindDataByType<GDUITab>("tab_info", false);

        if (infoTabGroup == null)
        {
            Debug.LogError(this + " :: ERROR Building Entity Window Tab Groups. Info Tab 'tab_info' not found!");
            return;
        }

        SectionPanelTabGroup defaultTab = GetOrAddTabGroup(infoTabGroup);
        
        // placed on the info tab as its not tied to any component (example: info UI pings host entity and doesnt use a component as a storage class)
        if (!string.IsNullOrEmpty(_dataObject.InfoUISectionClass))
        {
            // Tries the object's own info section class first. When that yields no container, it
            // adds the stock UISectionInfo using the "UI/UISectionV2" prefab path.
            UISectionContainer infoSection = defaultTab.TabContent.AddSection(_dataObject.InfoUISectionClass, "uisecheader.info", string.Empty, _dataObject);
            if (infoSection == null)
            {
                defaultTab.TabContent.AddSection<UISectionInfo>("uisecheader.info", string.Empty, _dataObject, "UI/UISectionV2");
            }
        }
        else
        {
            defaultTab.TabContent.AddSection<UISectionInfo>("uisecheader.info", string.Empty, _dataObject, "UI/UISectionV2");
        }

        // add ui sections defined by components
        foreach(EntityComponent com in _dataObject.Components)
        {
            if (string.IsNullOrEmpty(com.SectionUIClass))
                continue;

            // For a GameEntity, a component's section appears when there is no BuildInfo, when
            // construction is done, or when the component sets ShowSectionBeforeConstruction.
            // Objects that are not entities show every component section.
            if (_dataObject is GameEntity)
            {
                GameEntity e = _dataObject as GameEntity;
                if (e.BuildInfo == null || e.BuildInfo.IsDoneWork() || com.ShowSectionBeforeConstruction)
                    AddSectionContainer(com, defaultTab);
            }
            else
            {
                AddSectionContainer(com, defaultTab);
            }
        }

        // add ui sections not directly defined by components (component themselves might not define one)
        HashSet<EntityComponent> secondaryComps = _dataObject.AdditionalUISectionComponents();
        // Extra components whose sections are not reached through the object's component list. The
        // loop calls AdditionalUISectionComponents a second time rather than iterating the set
        // just read. There is no else branch, so objects that are not entities get none of these
        // sections.
        if (secondaryComps != null)
        {
            foreach (EntityComponent com in _dataObject.AdditionalUISectionComponents())
            {
                if (string.IsNullOrEmpty(com.SectionUIClass))
                    continue;

                if (_dataObject is GameEntity)
                {
                    GameEntity e = _dataObject as GameEntity;
                    if (e.BuildInfo == null || e.BuildInfo.IsDoneWork() || com.ShowSectionBeforeConstruction)
                        AddSectionContainer(com, defaultTab);
                }
            }
        }
                
        // add all UISections that are tied to this window type and their respective tab group ids
        Type[] availableTypes = MF.Core.GM.UIMgr.GetSectionClassTypesForPanel("entity_win");
        
        // Each registered section type is added to every tab its class attributes name, using the
        // type name as the section class and an empty header. For example, a type listing two tab
        // ids appears in both tabs. Types with no ids are skipped.
        foreach (Type sectionType in availableTypes)
        {
            List<string> sectionTabGroupIds = MF.Core.GM.UIMgr.GetTabIDFromClassAttributes(sectionType);

            if (sectionTabGroupIds == null || sectionTabGroupIds.Count == 0)
                continue;

            foreach (string id in sectionTabGroupIds)
            {
                GDUITab tabGroupData = MF.Core.GM.DB.FindDataByType<GDUITab>(id, false);

                // skip debug only tabs if debug flag is not enabled
                if (tabGroupData.GetPropertyValue<bool>("debug_only") == true &&
                    MF.Core.GM.DebugMgr.DebugOn == false)
                    continue;

                // get the ui tab, or create one if undefined
                SectionPanelTabGroup group = GetOrAddTabGroup(id);

                // A null group means no tab could be found or created for that id, so the section
                // is skipped.
                if (group != null)
                {
                    group.TabContent.AddSection(sectionType.Name, string.Empty, string.Empty, _dataObject);
                }
            }
        }

        // Switches to the info tab last, so it is the visible tab even when later steps created
        // other tabs.
        GoToTab(defaultTab);
    }

    /// <summary>
    /// A component with no SectionUITabGroup goes to the default tab. Otherwise its tab data is
    /// looked up and the tab is fetched or created. If no group results, an error is logged and
    /// nothing is added.
    /// </summary>
    void AddSectionContainer(EntityComponent component, SectionPanelTabGroup defaultTab)
    {
        if (string.IsNullOrEmpty(component.SectionUIClass))
            return;

        if (string.IsNullOrEmpty(component.SectionUITabGroup))
        {
            defaultTab.TabContent.AddSection(component.SectionUIClass, component.SectionUIHeaderStrID, string.Empty, component);
        }
        else
        {
            GDUITab tabGroupData = MF.Core.GM.DB.FindDataByType<GDUITab>(component.SectionUITabGroup, false);

            SectionPanelTabGroup group = GetOrAddTabGroup(tabGroupData);
            if (group != null)
            {
                group.TabContent.AddSection(component.SectionUIClass, component.SectionUIHeaderStrID, string.Empty, component);
            }
            else
            {
                Debug.LogError(this + " :: Error Adding Component UI Section To Tab Group. No Tab Group Found With Id: " + component.SectionUITabGroup);
            }
        }
    }

    /// <summary>
    /// Has no SectionUIClass check, so it also runs for components that never added a section.
    /// </summary>
    void RemoveSectionContainer(EntityComponent component, SectionPanelTabGroup defaultTab)
    {
        if (string.IsNullOrEmpty(component.SectionUITabGroup))
        {
            defaultTab.TabContent.RemoveSection(defaultTab.TabContent.FindContainerWithData(component));
        }
        else
        {
            GDUITab tabGroupData = MF.Core.GM.DB.FindDataByType<GDUITab>(component.SectionUITabGroup, false);

            SectionPanelTabGroup group = GetOrAddTabGroup(tabGroupData);
            if (group != null)
            {
                group.TabContent.RemoveSection(group.TabContent.FindContainerWithData(component));
            }
            else
            {
                Debug.LogError(this + " :: Error Adding Component UI Section To Tab Group. No Tab Group Found With Id: " + component.SectionUITabGroup);
            }
        }
    }

    /// <summary>
    /// Saves the edited name to the colonist's name or the vehicle's CustomName. Any other type is
    /// ignored.
    /// </summary>
    void OnEntityRename(EditLabel edit, string text)
    {
        if (_dataObject is EColonist)
        {
            EColonist colonist = _dataObject as EColonist;
            colonist.ColonistData.ColonistName = text;
        }

        if (_dataObject is ESurfaceVehicle)
        {
            ESurfaceVehicle vehicle = _dataObject as ESurfaceVehicle;
            vehicle.VehicleData.CustomName = text;
        }
    }

    /// <summary>
    /// Subscribes both click handlers, sets word-wrap tooltips, and applies the initial button
    /// state.
    /// </summary>
    void InitUtilityButtons()
    {
        EnableEntityButton.OnButtonClick += OnEnableEntityButtonClicked;
        EnableEntityButton.TooltipData.Type = ToolTipType.WordWrap;
        DeconstructButton.OnButtonClick += OnDeconstructEntityButtonClicked;
        DeconstructButton.TooltipData.Type = ToolTipType.WordWrap;

        UpdateUtilityButtonStates();
    }

    /// <summary>
    /// Rebuilds the footer from scratch with one entry per resource consumer, sorted by ascending
    /// ResourceType.
    /// </summary>
    void BuildFooterResources()
    {
        if (_dataObject == null)
            return;

        GenUtil.DestroyChildren(FooterResourceContainer.transform);

        List<CResourceConsumer> consumers = _dataObject.FindComponents<CResourceConsumer>().OrderBy(c => c.ResourceType).ToList();

        foreach (CResourceConsumer consumer in consumers)
        {
            GameObject cGo = GameObject.Instantiate(FooterResConsumerPrefab, FooterResourceContainer.transform);
            UISectionItemFooterResConsumer cSec = cGo.GetComponent<UISectionItemFooterResConsumer>();
            cSec.SetData(consumer);
        }
    }

    /// <summary>
    /// Toggles the enabled flag and recolours the button.
    /// </summary>
    void OnEnableEntityButtonClicked(UISectionItemButton btn)
    {
        _dataObject.Enabled = !_dataObject.Enabled;
        UpdateUtilityButtonStates();
    }

    /// <summary>
    /// Handles only a GameEntity with BuildInfo. Outposts always ask for confirmation. On OK, a
    /// built outpost refunds its RequiredResources and an unbuilt one refunds only what it
    /// acquired, with BuildInfo checked again because the callback runs later. Other entities are
    /// destroyed immediately when unbuilt or when AutoDeconstruct is on. Otherwise their
    /// deconstruction mark is toggled.
    /// </summary>
    void OnDeconstructEntityButtonClicked(UISectionItemButton btn)
    {
        if ((_dataObject is GameEntity) == false)
            return;

        GameEntity gameEntity = _dataObject as GameEntity;

        if (gameEntity.BuildInfo == null)
            return;

        if (_dataObject is ESurfaceOutpost)
        {
            if (GenUtil.IsEntityBuilt(gameEntity))
            {
                MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("uiconfirm.destroysurfstruct", _dataObject.DisplayName),
                    UIWinOKCancel.EWinOkCancelMode.OKCancel).CBOkButtonClicked =
                    (win) =>
                    {
                        if (gameEntity.BuildInfo != null)
                        {
                            MF.Core.GM.InventoryMgr.DepositItemsIntoFacility(gameEntity.BuildInfo.RequiredResources);
                        }

                        _dataObject.Destroy();
                    };
            }
            else
            {
                MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("uiconfirm.destroysurfstruct", _dataObject.DisplayName),
                    UIWinOKCancel.EWinOkCancelMode.OKCancel).CBOkButtonClicked =
                    (win) =>
                    {
                        if (gameEntity.BuildInfo != null)
                        {
                            MF.Core.GM.InventoryMgr.DepositItemsIntoFacility(gameEntity.BuildInfo.ResourcesAcquired.ItemInventory);
                        }

                        _dataObject.Destroy();
                    };
            }

            // Skips the button refresh at the end, because the outpost is only destroyed later,
            // from the dialog callback.
            return;
        }

        if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(gameEntity, SelectionManager.EMultiSelectType.Deconstruction) == false)
        {
            if (GenUtil.IsEntityBuilt(gameEntity) == false || Singleton<GameManager>.Instance.DebugMgr.AutoDeconstruct == true)
            {                
                gameEntity.BuildInfo.Deconstruct();
                _dataObject.Destroy();
            }
            else
                Singleton<GameManager>.Instance.SelectionMgr.AddToSelection(gameEntity, SelectionManager.EMultiSelectType.Deconstruction);
        }
        else
        {
            Singleton<GameManager>.Instance.SelectionMgr.RemoveFromSelection(gameEntity, SelectionManager.EMultiSelectType.Deconstruction);
        }

        UpdateUtilityButtonStates();
    }

    /// <summary>
    /// Unlike the single-panel window, an unmarked entity that is not yet built gets the "remove"
    /// tooltip instead of "destroy". This matches the click path, which removes an unbuilt entity
    /// at once.
    /// </summary>
    void UpdateUtilityButtonStates()
    {
        if ((_dataObject is GameEntity) == false)
            return;

        GameEntity gameEntity = _dataObject as GameEntity;

        if (gameEntity.Deconstructable == true)
        {
            if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(gameEntity, SelectionManager.EMultiSelectType.Deconstruction) == true)
            {
                DeconstructButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconDestroyCancel"));
                DeconstructButton.TooltipData.Text = ExtString.Translate("entpanel.destroycancel.tt");
            }
            else
            {
                if(!GenUtil.IsEntityBuilt(gameEntity))
                {
                    DeconstructButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconDestroy"));
                    DeconstructButton.TooltipData.Text = ExtString.Translate("entpanel.remove.tt");
                }
                else
                {
                    DeconstructButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconDestroy"));
                    DeconstructButton.TooltipData.Text = ExtString.Translate("entpanel.destroy.tt");
                }
            }
        }
        else
        {
            DeconstructButton.gameObject.SetActive(false);
        }

        // The button shows green when enabled and red when disabled. It is hidden when the object
        // does not allow toggling, and nothing in this method turns it back on.
        if (_dataObject.AllowEnableDisable == true)
        {
            if (_dataObject.Enabled == true)
            {
                EnableEntityButton.buttonIcon.color = Color.green;
                EnableEntityButton.TooltipData.Text = ExtString.Translate("entpanel.enabled.tt");
            }
            else
            {
                EnableEntityButton.buttonIcon.color = Color.red;
                EnableEntityButton.TooltipData.Text = ExtString.Translate("entpanel.disabled.tt");
            }
        }
        else
        {
            EnableEntityButton.gameObject.SetActive(false);
        }
    }    
}
