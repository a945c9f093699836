/*
 * Shows one equipment slot of a CEquipment component in one of three states: an installed item, an
 * item waiting to be installed (faded icon with outline), or empty (background icon and a
 * tooltip). SetData reads the slot at the given index and subscribes to the component's install
 * and remove events. The event handlers ignore other slot indices, update _equipmentItem and
 * _waitingForInstall, and then redraw through UpdateElements. SetEquipmentForInstall marks an item
 * as pending from outside. Destroy unsubscribes and drops all references, and button clicks are
 * passed on through CBClicked.
 */
using System;
using MF.Core;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemEquipmentSlot : UISectionItem 
{
    public int Index { get; private set; }
    public Image IconImage;
    public Image SlotBackgroundIcon;
    public Outline SlotOutline;
    public GameObject IconContainer;
    public Text EquipmentText;
    public Button EquipmentBtn;
    
    /// <summary>
    /// Holds the installed item or the pending one; null means the slot is shown as empty.
    /// </summary>
    protected GDEquipmentItem _equipmentItem;
    private HorizontalLayoutGroup _layout;

    protected CEquipment _equipmentComp;
    /// <summary>
    /// True while _equipmentItem is pending rather than installed; it selects the faded-icon branch
    /// in UpdateElements.
    /// </summary>
    protected bool _waitingForInstall = false;
    public Action<UISectionItemEquipmentSlot> CBClicked;
    public Action<UISectionItemEquipmentSlot> CBEquipmentInstalled;
    
    public override void OnInit()
    {
        base.OnInit();
        EquipmentBtn.onClick.AddListener(OnButtonClicked);
        TooltipData.Type = ToolTipType.WordWrap;
    }
    
    /// <summary>
    /// Must run before any other call, because UpdateElements and the event handlers dereference
    /// _equipmentComp; an empty slot with nothing pending subscribes to no event.
    /// </summary>
    public void SetData(CEquipment equipmentComp, int index)
    {
        _equipmentComp = equipmentComp;
        Index = index;
        _equipmentItem = _equipmentComp.EquipmentInSlot(index);
        // if there is no current equipment in the slot, check to see if there is an equipment item pending installation
        // if there is one of those, listen for the installation event
        if (_equipmentItem == null)
        {
            _equipmentItem = _equipmentComp.EquipmentToBeInstalledInSlot(index);
            if (_equipmentItem != null)
            {
                _waitingForInstall = true;
                _equipmentComp.CBEquipmentInstalled += OnEquipmentInstalled;
                _equipmentComp.CBEquipmentRemoved += OnEquipmentRemoved;
            }
        }
        else
        {
            _equipmentComp.CBEquipmentRemoved += OnEquipmentRemoved;
        }
        UpdateElements();
    }

    public override void Destroy()
    {
        EquipmentBtn.onClick.RemoveAllListeners();
        CBClicked = null;
        CBEquipmentInstalled = null;
        _equipmentItem = null;
        if (_equipmentComp != null)
        {
            _equipmentComp.CBEquipmentInstalled -= OnEquipmentInstalled;
            _equipmentComp.CBEquipmentRemoved -= OnEquipmentRemoved;
            _equipmentComp = null;
        }
        
        base.Destroy();
    }

    public GDEquipmentItem EquipmentItem => _equipmentItem;
    public bool WaitingForInstall => _waitingForInstall;

    /// <summary>
    /// The component raises this event for every slot, so only a matching index is handled; the
    /// removal subscription stays so a later removal still clears the slot.
    /// </summary>
    private void OnEquipmentInstalled(CEquipment equipmentComp, int installIndex)
    {
        if (installIndex == Index)
        {
            _waitingForInstall = false;
            _equipmentComp.CBEquipmentInstalled -= OnEquipmentInstalled;
            
            UpdateElements();
            if(CBEquipmentInstalled != null)
                CBEquipmentInstalled(this);
        }
    }

    /// <summary>
    /// Picks the state from _equipmentItem and _waitingForInstall and sets icon visibility,
    /// outline, tint and tooltip to match.
    /// </summary>
    protected virtual void UpdateElements()
    {
        
        if (_equipmentItem == null)
        {
            // The not-docked tooltip is used only when the owner is a GDVehicle outside the bay;
            // any other owner gets the generic empty text.
            if (_equipmentComp.Parent is GDVehicle && !GM.PlanetMap.IsVehicleInBay((GDVehicle)_equipmentComp.Parent))
            {
                TooltipData.Text = ExtString.Translate("uisecequipment.noequipmentinstalledvehiclenotdocked.tt");
            }
            else
            {
                TooltipData.Text = ExtString.Translate("uisecequipment.noequipmentinstalled.tt");
            }
            IconImage.gameObject.SetActive(false);
            SlotBackgroundIcon.gameObject.SetActive(true);
            SlotOutline.enabled = false;
        }
        else
        {
            if (_waitingForInstall)
            {
                SlotOutline.enabled = true;
                IconImage.gameObject.SetActive(true);
                IconImage.sprite = _equipmentItem.SpriteIcon;
                // Alpha 0.55 dims the icon of an item that is not installed yet.
                IconImage.color = new Color(1,1,1,0.55f);
                SlotBackgroundIcon.gameObject.SetActive(false);
                TooltipData.Text = ExtString.Translate("uisecequipment.waitingforinstall.tt", _equipmentItem.TooltipText);
            }
            else
            {
                SlotOutline.enabled = false;
                TooltipData.Text = _equipmentItem.TooltipText;
                IconImage.gameObject.SetActive(true);
                IconImage.sprite = _equipmentItem.SpriteIcon;
                IconImage.color = Color.white;
                SlotBackgroundIcon.gameObject.SetActive(false);
            }
        }
        
    }

    public void SetEquipmentForInstall(GDEquipmentItem eItem)
    {
        _equipmentItem = eItem;
        _waitingForInstall = true;
        // Removing before adding keeps exactly one subscription per event, since removing an
        // absent handler does nothing.
        _equipmentComp.CBEquipmentInstalled -= OnEquipmentInstalled;
        _equipmentComp.CBEquipmentInstalled += OnEquipmentInstalled;
        _equipmentComp.CBEquipmentRemoved -= OnEquipmentRemoved;
        _equipmentComp.CBEquipmentRemoved += OnEquipmentRemoved;
        
        UpdateElements();
    }

    public void OnEquipmentRemoved(CEquipment equipComp, int index)
    {
        UnityEngine.Debug.Log($"{this} :: index {index}. Slot Index: {Index}");
        // Removal events for other slots are ignored; a match clears both the pending and
        // installed state.
        if (index != Index)
        {
            return;
        }
        
        _waitingForInstall = false;
        _equipmentItem = null;
        UpdateElements();
        
    }
    
    // CB

    private void OnButtonClicked()
    {
        if(CBClicked != null)
            CBClicked(this);
    }
}
