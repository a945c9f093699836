/*
 * Shows one selected game data object in a sectioned info window, with a header, a footer listing
 * resource consumers and two utility buttons for enable and deconstruct. SetEntity stores the
 * object, opens the animator, refreshes, sets up the header, wires the buttons and builds the
 * footer, in that order. BuildSections gives a colonist a fixed set of colonist sections. Any
 * other object gets an info section plus sections declared by its components, and unfinished
 * construction limits those to action and haul components. Each button click changes game state
 * and then calls UpdateUtilityButtonStates. Destroy removes the handlers that setup subscribed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIEntityWindow : UISectionPanel, IGameDataInfoWindow
{
    public EditLabel EditLabelHeader;
    public UISectionItemButton EnableEntityButton;
    public UISectionItemButton DeconstructButton;
    public GameObject ObjectIconContainer;
    public GameObject FooterResConsumerPrefab;
    public GameObject FooterResourceContainer;
    public UnityEngine.UI.Image ObjectIcon;

    /// <summary>
    /// The object this window shows. Every builder and click handler reads it, so SetEntity must
    /// run before any of them.
    /// </summary>
    protected GameData _entity;

    /// <summary>
    /// Assigned only inside SetEntity, and Hide reads it, so Hide relies on SetEntity having run
    /// first.
    /// </summary>
    private Animator _animator;
    
    /// <summary>
    /// The object and animator are stored first because every later step reads them. The buttons
    /// are wired before the footer is built, and Show comes last, once all content exists.
    /// </summary>
    public void SetEntity(GameData entity)
    {
        _entity = entity;
        _animator = GetComponent<Animator>();
        _animator.SetBool("open", true);
        Refresh();
        SetupHeader();
        InitUtilityButtons();
        BuildFooterResources();
        Show();        
    }

    public GameData GetEntity()
    {
        return _entity;
    }

    /// <summary>
    /// Colonists and surface vehicles get an editable name label limited to 18 characters. Every
    /// other object gets plain header text. The colonist branch leaves the icon container
    /// untouched, so it keeps whatever state it already had.
    /// </summary>
    void SetupHeader()
    {
        if (_entity is EColonist)
        {
            EColonist colonist = _entity as EColonist;
            SetHeaderTextActive(false);

            EditLabelHeader.SetDescriptor(colonist.ColonistData.ColonistName);
            EditLabelHeader.inputField.characterLimit = 18;
            EditLabelHeader.gameObject.SetActive(true);
            EditLabelHeader.CBEditComplete += OnColonistRename;
        }
        else if (_entity is ESurfaceVehicle)
        {
            ESurfaceVehicle vehicle = _entity as ESurfaceVehicle;
            SetHeaderTextActive(false);

            EditLabelHeader.SetDescriptor(vehicle.VehicleData.DisplayName);
            EditLabelHeader.inputField.characterLimit = 18;
            EditLabelHeader.gameObject.SetActive(true);
            // Vehicles reuse OnColonistRename because that handler checks the object's type and
            // writes to the vehicle's data.
            EditLabelHeader.CBEditComplete += OnColonistRename;

            if (_entity.SpriteIcon != null)
            {
                ObjectIconContainer.SetActive(true);
                ObjectIcon.sprite = _entity.SpriteIcon;
            }
            else
            {
                ObjectIconContainer.SetActive(false);
            }
        }
        else
        {
            EditLabelHeader.gameObject.SetActive(false);
            SetHeaderText(_entity.DisplayName);

            if (_entity.SpriteIcon != null)
            {
                ObjectIconContainer.SetActive(true);
                ObjectIcon.sprite = _entity.SpriteIcon;
            }
            else
            {
                ObjectIconContainer.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Writes the edited text back to the colonist's name or the vehicle's CustomName. The two type
    /// checks are independent ifs, and for any other type nothing is written.
    /// </summary>
    void OnColonistRename(EditLabel edit, string text)
    {
        if (_entity is EColonist)
        {
            EColonist colonist = _entity as EColonist;
            colonist.ColonistData.ColonistName = text;
        }
        if (_entity is ESurfaceVehicle)
        {
            ESurfaceVehicle vehicle = _entity as ESurfaceVehicle;
            vehicle.VehicleData.CustomName = text;
        }
    }
    
    /// <summary>
    /// Undoes the subscriptions made in SetupHeader and InitUtilityButtons before base teardown.
    /// Removing a handler that was never added leaves a C# delegate unchanged.
    /// </summary>
    public override void Destroy()
    {
        EnableEntityButton.OnButtonClick -= OnEnableEntityButtonClicked;
        DeconstructButton.OnButtonClick -= OnDeconstructEntityButtonClicked;
        EditLabelHeader.CBEditComplete -= OnColonistRename;

        base.Destroy();
    }


    /// <summary>
    /// Null when the shown object is not a GameEntity, because of the as cast.
    /// </summary>
    public GameEntity Entity {
        get { return _entity as GameEntity; }
    }

    /// <summary>
    /// Only clears the animator's "open" flag and does not call base.Hide, so closing is left to
    /// the animator.
    /// </summary>
    public override void Hide()
    {
        _animator.SetBool("open", false);
    }
    
    /// <summary>
    /// ClearSections runs first so that a rebuild does not stack duplicate sections. A custom
    /// InfoUISectionClass is tried first; when that yields no container, the stock UISectionInfo is
    /// added instead.
    /// </summary>
    protected override void BuildSections()
    {
        ClearSections();

        if (_entity is EColonist)
        {
            BuildColonistSections((EColonist)_entity);
            return;
        }

        if (!string.IsNullOrEmpty(_entity.InfoUISectionClass)) 
        {
            UISectionContainer infoSection = AddSection(_entity.InfoUISectionClass, "uisecheader.info",string.Empty, _entity);
            if (infoSection == null) 
            {
                AddSection<UISectionInfo>("uisecheader.info", string.Empty, _entity);
            }       
        }
        else
        {
            AddSection<UISectionInfo>("uisecheader.info", string.Empty, _entity);
        }


        // While construction is unfinished, the buildable progress section appears only if the
        // entity is not marked for deconstruction. Of the components, only CActionOwner and
        // CHaulItems contribute sections. For example, an unfinished building's resource consumer
        // section stays hidden until IsDoneWork returns true.
        CBuildable buildable = _entity.FindComponent<CBuildable>();

        if (buildable != null && buildable.IsDoneWork() == false)
        {
            if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(_entity as GameEntity, SelectionManager.EMultiSelectType.Deconstruction) == false)
            {
                AddSection<UISectionBuildable>("uisecheader.buildable", string.Empty, buildable);
            }


            foreach(EntityComponent com in _entity.Components)
            {
                if (!(com is CActionOwner) && !(com is CHaulItems))
                    continue;

                if (string.IsNullOrEmpty(com.SectionUIClass))
                    continue;

                AddSection(com.SectionUIClass, com.SectionUIHeaderStrID, string.Empty, com);
            }
        }
        else
        {
            // Once built, or when there is no CBuildable, every component that names a
            // SectionUIClass adds its section.
            foreach (EntityComponent com in _entity.Components)
            {
                if (string.IsNullOrEmpty(com.SectionUIClass))
                    continue;

                AddSection(com.SectionUIClass, com.SectionUIHeaderStrID, string.Empty, com);
            }
        }

        // The debug component list is appended after all other sections, and only while debug mode
        // is on.
        if (Singleton<GameManager>.Instance.DebugMgr.DebugOn)
            AddSection<UISectionDebugComponents>("uisecheader.compdebug", string.Empty, _entity);


    }

    /// <summary>
    /// Colonist sections are passed null as their data. Only the debug section receives the
    /// colonist object.
    /// </summary>
    void BuildColonistSections(EColonist colonist)
    {
        SetHeaderText(colonist.ColonistData.ColonistName);

        AddSection<UISectionColonistInfo>("uisecheader.cinfo", string.Empty, null);
        AddSection<UISectionColonistAttributes>("uisecheader.cattributes", string.Empty, null);
        AddSection<UISectionInventory>("uisecheader.inventory", string.Empty, null);
        AddSection<UISectionColonistJobRoles>("uisecheader.cjobroles", string.Empty, null);
        AddSection<UISectionColonistOutfitColors>("uisecheader.outfitcolors", string.Empty, null);
        
        if (Singleton<GameManager>.Instance.DebugMgr.DebugOn)
            AddSection<UISectionDebugComponents>("uisecheader.compdebug", string.Empty, _entity);
        
    }

    /// <summary>
    /// Subscribes both click handlers, sets the tooltips to word wrap, then sets the initial icons
    /// and text.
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
    /// Clears the old footer entries first so that repeated calls do not accumulate. It creates one
    /// prefab instance per CResourceConsumer, in ascending ResourceType order.
    /// </summary>
    void BuildFooterResources()
    {
        if (_entity == null)
            return;

        GenUtil.DestroyChildren(FooterResourceContainer.transform);

        List<CResourceConsumer> consumers = _entity.FindComponents<CResourceConsumer>().OrderBy(c => c.ResourceType).ToList();

        foreach (CResourceConsumer consumer in consumers)
        {
           GameObject cGo = GameObject.Instantiate(FooterResConsumerPrefab, FooterResourceContainer.transform);
            UISectionItemFooterResConsumer cSec = cGo.GetComponent<UISectionItemFooterResConsumer>();
            cSec.SetData(consumer);
        }
    }

    /// <summary>
    /// Flips the flag, then recolours the button to match the new state.
    /// </summary>
    void OnEnableEntityButtonClicked(UISectionItemButton btn)
    {
        _entity.Enabled = !_entity.Enabled;
        UpdateUtilityButtonStates();
    }
    
    /// <summary>
    /// Acts only on a GameEntity that has BuildInfo. Outposts ask for confirmation first. On OK, a
    /// built outpost refunds its full RequiredResources, while an unbuilt one refunds only the
    /// resources acquired so far. BuildInfo is checked again inside the callback because it runs
    /// later. Other entities toggle their deconstruction mark, except that unbuilt ones, or any
    /// entity while AutoDeconstruct is on, are deconstructed and destroyed at once.
    /// </summary>
    void OnDeconstructEntityButtonClicked(UISectionItemButton btn)
    {
        if ((_entity is GameEntity) == false)
            return;

        GameEntity gameEntity = _entity as GameEntity;

        if (gameEntity.BuildInfo == null)
            return;

        if (_entity is ESurfaceOutpost)
        {
            if (GenUtil.IsEntityBuilt(gameEntity))
            {
                MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("uiconfirm.destroysurfstruct", _entity.DisplayName),
                    UIWinOKCancel.EWinOkCancelMode.OKCancel).CBOkButtonClicked =
                    (win) =>
                    {
                        if (gameEntity.BuildInfo != null)
                        {
                            MF.Core.GM.InventoryMgr.DepositItemsIntoFacility(gameEntity.BuildInfo.RequiredResources);
                        }

                        _entity.Destroy();
                    };
            }
            else
            {
                MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("uiconfirm.destroysurfstruct", _entity.DisplayName),
                    UIWinOKCancel.EWinOkCancelMode.OKCancel).CBOkButtonClicked =
                    (win) =>
                    {
                        if (gameEntity.BuildInfo != null)
                        {
                            MF.Core.GM.InventoryMgr.DepositItemsIntoFacility(gameEntity.BuildInfo.ResourcesAcquired.ItemInventory);
                        }

                        _entity.Destroy();
                    };
            }

            // The outpost path returns before UpdateUtilityButtonStates, so the button state is
            // not refreshed here.
            return;
        }

        if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(gameEntity, SelectionManager.EMultiSelectType.Deconstruction) == false)
        {
            if(GenUtil.IsEntityBuilt(gameEntity) == false ||  Singleton<GameManager>.Instance.DebugMgr.AutoDeconstruct == true)
            {
                gameEntity.BuildInfo.Deconstruct();
                _entity.Destroy();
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
    /// For an object that is not a GameEntity, both buttons keep their prefab state. Buttons are
    /// only ever deactivated here, never reactivated.
    /// </summary>
    void UpdateUtilityButtonStates()
    {
        if ((_entity is GameEntity) == false)
            return;

        GameEntity gameEntity = _entity as GameEntity;

        // Shows the cancel icon while the entity is marked for deconstruction and the destroy icon
        // otherwise. The button is hidden when the entity cannot be deconstructed.
        if (gameEntity.Deconstructable == true)
        {
            if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(gameEntity, SelectionManager.EMultiSelectType.Deconstruction) == true)
            {
                DeconstructButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconDestroyCancel"));
                DeconstructButton.TooltipData.Text = ExtString.Translate("entpanel.destroycancel.tt");
            }
            else
            {
                DeconstructButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconDestroy"));
                DeconstructButton.TooltipData.Text = ExtString.Translate("entpanel.destroy.tt");
            }
        }
        else
        {
            DeconstructButton.gameObject.SetActive(false);
        }


        // Green means enabled and red means disabled. The button is hidden when the object does
        // not allow toggling.
        if (_entity.AllowEnableDisable == true)
        {
            if (_entity.Enabled == true)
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
