/*
 * Shows one row for a vehicle. SetData binds a GDVehicle and shows its name and icon. It wires the
 * row's buttons, subscribes to the planet map's embark and dock events and builds one equipment
 * slot per CEquipment slot. SetVehicleEntity tracks the vehicle's entity on the map and moves the
 * action, GOAP and selection subscriptions from the old entity to the new one. Embarking sets the
 * entity and docking clears it. UpdateInfo picks the background color and status text. Equipment
 * can be changed only while there is no entity. Destroy detaches every subscription made here.
 */
using MF;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class UISectionItemVehicle : UISectionItem
{

    public UISectionItemButton          VehicleBtn;
    public Image                        VehicleBtnIcon;
    public Image                        VehicleBtnHighlight;
    public UISectionItemButton          EmbarkBtn;
    public UISectionItemButton          DeconstructBtn;
    public Text 			    	    VehicleName;
    public UISectionItemIconText        ActionInfo;
    public Image                        Background;

    [Header("Colors")]
    public Color                        ColorDocked;
    public Color                        ColorEmbarked;
    public Color                        ColorPerformingAction;

    [Header("Equipment")]
    public GameObject                   EquipmentContainer;
    public GameObject                   EquipmentSlotPrefab;
    


    /// <summary>
    /// _vehicleData is the row's data record. _vehicleEntity is null whenever the vehicle has no
    /// entity on the map; UpdateInfo and the click handlers branch on this.
    /// </summary>
    private GDVehicle                                   _vehicleData;
    private ESurfaceVehicle                             _vehicleEntity;
    /// <summary>
    /// Indexed by equipment slot index, which OnEquipmentSelected takes straight from the chooser.
    /// </summary>
    private UISectionItemEquipmentSlot[]                _equipSlots;

    /// <summary>
    /// The slot whose equipment is to be removed, held from the click until ClearEquipmentSlot runs
    /// or the removal is cancelled.
    /// </summary>
    private UISectionItemEquipmentSlot                  _selectedSlot;
    /// <summary>
    /// Non-null while a removal confirmation is open. OnVehicleEquipmentSlotClicked opens no second
    /// dialog in that time.
    /// </summary>
    private UIWinOKCancel                               _confirmRemovalDialog;


    public System.Action<UISectionItemVehicle>          CBVehicleDeconstructed;  



    public void SetData(GDVehicle vehicleData)
    {
        _vehicleData       = vehicleData;
        // If the vehicle already has an entity, its subscriptions are attached here, before
        // UpdateInfo reads it.
        SetVehicleEntity(_vehicleData.VehicleEntity);

        VehicleName.text    = _vehicleData.DisplayName;
        VehicleBtnIcon.sprite      = _vehicleData.SpriteIcon;

        VehicleBtnHighlight.gameObject.SetActive(false);

        _vehicleData.CBCustomNameChanged += OnVehicleNameChanged;


        ActionInfo.HideRightcon();

        VehicleBtn.OnButtonClick += OnVehicleBtnClicked;


        EmbarkBtn.OnButtonClick += OnEmbarkBtnClicked;
        EmbarkBtn.TooltipData.Type = ToolTipType.WordWrap;
        EmbarkBtn.TooltipData.Text = "uisecvehiclelist.embark.tt".Translate();

        DeconstructBtn.OnButtonClick += OnDeconstructClicked;
        DeconstructBtn.TooltipData.Type = ToolTipType.WordWrap;
        DeconstructBtn.TooltipData.Text = "uisecvehiclelist.deconstruct.tt".Translate();

        MF.Core.GM.PlanetMap.CBVehicleEmbarked += OnVehicleEmbarked;
        MF.Core.GM.PlanetMap.CBVehicleDocked += OnVehicleDocked;
        

        // Removes earlier slot objects so the container ends up with exactly one object per slot
        // created below.
        GenUtil.DestroyChildren(EquipmentContainer.transform);
        CEquipment equipment = _vehicleData.FindComponent<CEquipment>();

        _equipSlots = new UISectionItemEquipmentSlot[equipment.NumEquipmentSlots];

        for(int i = 0; i < equipment.NumEquipmentSlots; i++)
        {
            GameObject                  equipSlotObj = GameObject.Instantiate(EquipmentSlotPrefab, EquipmentContainer.transform);

            UISectionItemEquipmentSlot  equipSlot = equipSlotObj.GetComponent<UISectionItemEquipmentSlot>();
            // Init runs before SetData on each new slot; the slot is then bound to the same
            // CEquipment at index i.
            equipSlot.Init();
            equipSlot.SetData(equipment, i);
            equipSlot.CBClicked += OnVehicleEquipmentSlotClicked;

            _equipSlots[i] = equipSlot;
        }


        UpdateInfo();
    }


    private void OnVehicleSelected(GameEntity entity)
    {
        if (_vehicleEntity == null || _vehicleData == null)
        {
            VehicleBtnHighlight.gameObject.SetActive(false);
        }

        VehicleBtnHighlight.gameObject.SetActive(true);
    }


    private void OnVehicleDeselected(GameEntity entity)
    {
        VehicleBtnHighlight.gameObject.SetActive(false);
    }


    private void OnGOAPActionChanged(CGOAPAgent agent, GDGOAPAction action)
    {
        UpdateInfo();
    }


    private void OnVehicleNameChanged(GDVehicle vehicle, string name)
    {
        VehicleName.text = name;
    }


    public override void Destroy()
    {
        // PlanetMap is checked for null before unsubscribing, as the row may be destroyed when no
        // planet map is present.
        if (MF.Core.GM.PlanetMap != null)
        {
            MF.Core.GM.PlanetMap.CBVehicleEmbarked -= OnVehicleEmbarked;
            MF.Core.GM.PlanetMap.CBVehicleDocked   -= OnVehicleDocked;
        }

        VehicleBtn.Destroy();
        EmbarkBtn.Destroy();
        DeconstructBtn.Destroy();


        // These are the same six subscriptions SetVehicleEntity attaches to a non-null entity.
        if (_vehicleEntity != null)
        {
            _vehicleEntity.CBVehicleActionStarted -= OnVehicleActionStarted;
            _vehicleEntity.CBVehicleActionStopped -= OnVehicleActionStopped;
            _vehicleEntity.CBVehicleActionProgress -= OnVehicleActionProgress;
            _vehicleEntity.CBSelected -= OnVehicleSelected;
            _vehicleEntity.CBDeselected -= OnVehicleDeselected;
            _vehicleEntity.AIController.GOAPAgent.CBActionChanged -= OnGOAPActionChanged;
        }

        if(_vehicleData != null)
        {
            _vehicleData.CBCustomNameChanged -= OnVehicleNameChanged;
            _vehicleData = null;
        }

        _vehicleEntity = null;
        CBVehicleDeconstructed = null;

        if (_equipSlots != null) 
        {
            for (int i = 0; i < _equipSlots.Length; i++)
            {
                if (_equipSlots[i] != null)
                {
                    _equipSlots[i].Destroy();
                    _equipSlots[i] = null;
                }
            }

            _equipSlots = null;
        }


        // The dialog's OK and cancel callbacks point at this row, so the dialog is destroyed with
        // it.
        if(_confirmRemovalDialog != null)
        {
            _confirmRemovalDialog.Destroy();
        }

        base.Destroy();
    }
	
	
	/// <summary>
	/// True when any slot holds equipment that is still pending installation; null slots are
	/// skipped. It reads _equipSlots, so SetData must have run first.
	/// </summary>
	private bool			WaitingForEquipmentInstall
	{
		get 
		{
            for (int i = 0; i < _equipSlots.Length; i++)
            {
                if (_equipSlots[i] != null && _equipSlots[i].WaitingForInstall)
                {
	                return true;
                }
            }

	        return false;
		}
	}
	

    private void OnVehicleEquipmentSlotClicked(UISectionItemEquipmentSlot eItemSlot)
    {
        // Equipment can be edited only while the vehicle has no entity on the map.
        if (_vehicleEntity != null)
        {
            return;
        }

        if (eItemSlot.EquipmentItem == null)
        {
            // The chooser gets the equipment component and the slot index. Its choice comes back
            // through OnEquipmentSelected with that same index.
            GameObject           newWin = MF.Core.GM.UIMgr.SpawnWindow("ui_equipmentchooserV2");
            UIWinEquipmentChooserV2  chooser = newWin.GetComponent<UIWinEquipmentChooserV2>();

            chooser.SectionPanel.SetHeaderText("uiwin.vehicleequipchooser.header".Translate());
            chooser.SetData(_vehicleData.FindComponent<CEquipment>(), eItemSlot.Index);
            chooser.CBEquipmentSelected += OnEquipmentSelected;
        }
        else if(eItemSlot.WaitingForInstall)
        {
            // A pending item is removed at once, without asking for confirmation.
            _selectedSlot = eItemSlot;
            ClearEquipmentSlot();
        }
        else if (_confirmRemovalDialog == null)
        {
            _confirmRemovalDialog = MF.Core.GM.UIMgr.SpawnOKCancelWin("uisecequipment.removeequipment.label".Translate(eItemSlot.EquipmentItem.DisplayName), UIWinOKCancel.EWinOkCancelMode.OKCancel);
            _confirmRemovalDialog.CBOkButtonClicked += OnConfirmedEquipmentRemoval;
            _confirmRemovalDialog.CBCancelButtonClicked += OnCancelEquipmentRemoval;

            _selectedSlot = eItemSlot;
        }
    }


    private void OnConfirmedEquipmentRemoval(UIWinOKCancel winOkCancel)
    {
        ClearEquipmentSlot();
        // Clearing the field lets the next click on an installed slot open a new dialog.
        _confirmRemovalDialog = null;
    }


    private void OnCancelEquipmentRemoval(UIWinOKCancel winOkCancel)
    {
        _selectedSlot = null;
        _confirmRemovalDialog = null;
    }


    private void ClearEquipmentSlot()
    {
        if (_selectedSlot == null)
        {
            return;
        }

        CEquipment equipment = _vehicleData.FindComponent<CEquipment>();

        // Removes the slot's item at the slot's index, then forgets the slot so a repeated call
        // returns early.
        equipment.RemoveEquipment(_selectedSlot.EquipmentItem, _selectedSlot.Index);
        _selectedSlot = null;
    }


    private void OnEquipmentSelected(UIWinEquipmentChooserV2 chooser, GDEquipmentItem eItem, int index)
    {
        CEquipment equipment = _vehicleData.FindComponent<CEquipment>();

        // Marks the item as pending in the equipment component and on the slot, then waits for
        // that slot's installed callback. UpdateInfo hides embark and deconstruct while any slot
        // is pending.
        equipment.SetEquipmentForInstall(eItem, index);
        _equipSlots[index].SetEquipmentForInstall(eItem);
        _equipSlots[index].CBEquipmentInstalled += OnEquipmentInstalled;

        UpdateInfo();
    }


    private void OnEquipmentInstalled(UISectionItemEquipmentSlot eItemSlot)
    {
        for(int i = 0; i < _equipSlots.Length; i++)
        {
            // Only the slot that reported installation is unsubscribed; other pending slots keep
            // their handlers.
            if(_equipSlots[i] == eItemSlot)
            {
                _equipSlots[i].CBEquipmentInstalled -= OnEquipmentInstalled;
            }
        }
        
        UpdateInfo();
    }


    private void UpdateInfo()
    {

        if(_vehicleData == null)
        {
            return;
        }

        //get vehicle state
        if (MF.Core.GM.PlanetMap.IsVehicleInBay(_vehicleData))
        {
            Background.color = ColorDocked;
            ActionInfo.SetDescriptor("vehicleinfo.docked.label".Translate());
        }
        else if(_vehicleEntity != null && _vehicleEntity.CurrentAction != null)
        {
            // When the GOAP agent has a current action, its description is shown in place of the
            // vehicle action's name.
            if(_vehicleEntity.AIController.GOAPAgent.CurrentAction != null)
            {
                ActionInfo.ShowLeftIcon();
                ActionInfo.SetDescriptor(_vehicleEntity.AIController.GOAPAgent.CurrentAction.Action.ActionDescription());
                Background.color = ColorPerformingAction;
            }
            else
            {
                Background.color = ColorPerformingAction;
                ActionInfo.ShowLeftIcon();
                ActionInfo.SetDescriptor(_vehicleEntity.CurrentAction.DisplayName);
            }
        }
        else
        {
            Background.color = ColorEmbarked;
            ActionInfo.HideLeftIcon();
            ActionInfo.SetDescriptor("uigen.idle".Translate());
        }


        //button and action info display logic
        if ( _vehicleEntity == null)
        {
            EmbarkBtn.gameObject.SetActive(!WaitingForEquipmentInstall);
            DeconstructBtn.gameObject.SetActive(!WaitingForEquipmentInstall);
            VehicleBtn.button.interactable = false;
        }
        else
        {
            EmbarkBtn.gameObject.SetActive(false);
            DeconstructBtn.gameObject.SetActive(false);
            
            VehicleBtn.button.interactable = true;
        }
    }


    private void OnVehicleEmbarked(ESurfaceVehicle vehicle)
    {
        // The planet map raises this event for every vehicle, so only the one matching this row's
        // data is taken.
        if(vehicle.VehicleData == _vehicleData)
        {
            SetVehicleEntity(vehicle);
            UpdateInfo();
        }
    }


    private void OnVehicleDocked(GDVehicle vehicle)
    {
        Debug.Log(this + " :: OnVehicleDocked...");
        if(vehicle == _vehicleData)
        {
            Debug.Log(this + " :: OnVehicleDocked: Updating Info");
            // Passing null detaches the old entity and hides the selection highlight through
            // OnVehicleDeselected.
            SetVehicleEntity(null);
            UpdateInfo();
        }
    }


    private void OnEmbarkBtnClicked(UISectionItemButton btn)
    {
        // With passengers, the expedition setup is shown. Otherwise the vehicle is spawned on the
        // first neighbor of the facility tile, whose x and y coordinates become world x and z at
        // height 0, and is then selected.
        if(_vehicleData.NumPassengers > 0)
        {
            MF.Core.GM.PlanetMap.ShowCreateExpedition(_vehicleData);
        }
        else
        {
            ESurfaceVehicle vehicle = Singleton<GameManager>.Instance.WorldMgr.GetPlanetMap().SpawnVehicle(_vehicleData, 
                                                    new Vector3(MF.Core.GM.PlanetMap.FacilityTile.Neighbors[0].WorldCoords.x,
                                                    0,
                                                    MF.Core.GM.PlanetMap.FacilityTile.Neighbors[0].WorldCoords.y));
            MF.Core.GM.AudioMgr.PlayUIOneShot("Audio/FX/sfx_vbaydooropen", 0.2f);
            MF.Core.GM.SelectionMgr.SetSelectedClickEntity(vehicle);
        }
    }


    /// <summary>
    /// Deconstruct vehicle
    /// </summary>
    private void OnDeconstructClicked(UISectionItemButton obj)
    {
        // Deconstruction is offered only for a bound vehicle that has no entity on the map.
        if(_vehicleEntity != null || _vehicleData == null)
        {
            return;
        }

        UIWinOKCancel win = MF.Core.GM.UIMgr.SpawnOKCancelWin("uisecvehiclelist.deconstructwin.text".Translate(), UIWinOKCancel.EWinOkCancelMode.OKCancel);
        win.CBOkButtonClicked += OnConfirmDeconstruction;
    }


    private void OnConfirmDeconstruction(UIWinOKCancel okCancelWin)
    {
        MF.Core.GM.PlanetMap.DeconstructVehicle(_vehicleData);
        // Lets the owner of this row react once the planet map has deconstructed the vehicle.
        CBVehicleDeconstructed?.Invoke(this);
    }


    private void OnVehicleBtnClicked(UISectionItemButton btn)
    {
        // With no entity there is nothing on the map to select, so the click is ignored.
        if(_vehicleEntity != null)
        {
            MF.Core.GM.SelectionMgr.SetSelectedClickEntity(_vehicleEntity);
        }
    }


    private void SetVehicleEntity(ESurfaceVehicle vehicleEntity)
    {
        // Passing the current entity does nothing, which prevents duplicate subscriptions.
        if(_vehicleEntity == vehicleEntity)
        {
            return;
        }


        // The old entity is detached before the new one is attached, so events from a previous
        // entity no longer update this row.
        if(_vehicleEntity != null)
        {
            _vehicleEntity.CBVehicleActionStarted -= OnVehicleActionStarted;
            _vehicleEntity.CBVehicleActionStopped -= OnVehicleActionStopped;
            _vehicleEntity.CBVehicleActionProgress -= OnVehicleActionProgress;
            _vehicleEntity.AIController.GOAPAgent.CBActionChanged -= OnGOAPActionChanged;
            _vehicleEntity.CBSelected -= OnVehicleSelected;
            _vehicleEntity.CBDeselected -= OnVehicleDeselected;
        }


        if (vehicleEntity == null)
        {
            _vehicleEntity = null;
            OnVehicleDeselected(null);
        }
        else
        {
            _vehicleEntity = vehicleEntity;
            _vehicleEntity.CBVehicleActionStarted += OnVehicleActionStarted;
            _vehicleEntity.CBVehicleActionStopped += OnVehicleActionStopped;
            _vehicleEntity.CBVehicleActionProgress += OnVehicleActionProgress;
            _vehicleEntity.AIController.GOAPAgent.CBActionChanged += OnGOAPActionChanged;
            _vehicleEntity.CBSelected += OnVehicleSelected;
            _vehicleEntity.CBDeselected += OnVehicleDeselected;
        }
    }


    private void OnVehicleActionStarted(ESurfaceVehicle vehicle, CVehicleAction action)
    {
        UpdateInfo();
    }
    private void OnVehicleActionStopped(ESurfaceVehicle vehicle, CVehicleAction action)
    {
        UpdateInfo();
    }
    /// <summary>
    /// Progress events arrive here but change nothing in the row.
    /// </summary>
    private void OnVehicleActionProgress(ESurfaceVehicle vehicle, CVehicleAction action, float progress)
    {

    }
}
