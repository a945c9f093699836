/*
 * Drives one equipment slot button on a colonist card. The slot shows as empty, as holding
 * equipment waiting to be installed, or as holding installed equipment. SetData binds the button
 * to a colonist's CEquipment and slot index, then subscribes to that component's install and
 * remove events. Those events, the chooser window and the removal dialog all update _equipment and
 * _waitingForInstall, and UpdateButtonState then redraws. Clicks and hover are ignored until
 * SetData or SetEnabled turns _enabled on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UICMCCardEquipmentBtn : UIElementBase, IPointerClickHandler
{
    public Image ButtonImage;
    public Sprite NormalSprite;
    public Sprite HoverSprite;
    public Sprite PressedSprite;
    public Sprite EmptySprite;

    public Image EquipmentIcon;
    public Image BackgroundIcon;
    public Image Outline;

    private GDColonist _colonist;
    private CEquipment _equipComp;
    private int _index;
    private GDEquipmentItem _equipment = null;
    private UIWinOKCancel _confirmRemovalDialog = null;
    /// <summary>
    /// True while _equipment is only queued for install in this slot rather than installed; it
    /// selects the faded-icon look in UpdateButtonState.
    /// </summary>
    private bool _waitingForInstall = false;
    /// <summary>
    /// Gates clicks and hover; SetData seeds it from whether the colonist is in a facility, and
    /// SetEnabled can override it later.
    /// </summary>
    private bool _enabled = false;

    /// <summary>
    /// Raised with this button whenever SetEquipmentItem replaces _equipment, including when it
    /// becomes null on removal.
    /// </summary>
    public System.Action<UICMCCardEquipmentBtn> CBEquipmentChanged;

    public void SetData(GDColonist c, int index)
    {
        _colonist = c;
        _equipComp = _colonist.FindComponent<CEquipment>();
        _index = index;
        _enabled = c.IsInFacility;
        // check if the character has a slot for the equipment
        if (index >= _equipComp.NumEquipmentSlots)
        {
            // Clearing both references makes OnDestroy skip unsubscribing, since no handlers were
            // added for a slot the colonist doesn't have.
            _colonist = null;
            _equipComp = null;
            gameObject.SetActive(false);
            return; // important to skip the rest of the function, to avoid errors when destroying the object
        }
        // make sure we listen for changed equipment
        _equipComp.CBEquipmentInstalled += OnEquipmentInstalled;
        // An installed item takes precedence; the queued item is read only when the slot is empty,
        // so a slot with installed equipment never shows as pending.
        _equipment = _equipComp.EquipmentInSlot(_index);
        // In case the equip is not available, check if it has one waiting for install
        if (_equipment == null)
        {
            _waitingForInstall = false;
            _equipment = _equipComp.EquipmentToBeInstalledInSlot(_index);
            if (_equipment != null)
            {
                _waitingForInstall = true;
            }
            // Both branches subscribe to removal so that clearing either a pending or an installed
            // item resets this button.
            _equipComp.CBEquipmentRemoved += OnEquipmentRemoved;
        }
        else
        {
            _waitingForInstall = false;
            _equipComp.CBEquipmentRemoved += OnEquipmentRemoved;
        }

        UpdateButtonState();
    }

    public void SetEnabled(bool enable)
    {
        _enabled = enable;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Dropping the listeners here means nothing outside is called back from a destroyed
        // button.
        CBEquipmentChanged = null;
        if (_equipComp != null)
        {
            _equipComp.CBEquipmentInstalled -= OnEquipmentInstalled;
            _equipComp.CBEquipmentRemoved -= OnEquipmentRemoved;
        }
    }

    private void SetEquipmentItem(GDEquipmentItem item)
    {
        _equipment = item;
        if (CBEquipmentChanged != null)
        {
            CBEquipmentChanged(this);
        }
    }

    /// <summary>
    /// CEquipment raises this for every slot, so the index check limits updates to this button's
    /// slot; the item is re-read from the component instead of being taken from the event.
    /// </summary>
    void OnEquipmentInstalled(CEquipment equipment, int index)
    {
        if (index == _index)
        {
            SetEquipmentItem(_equipComp.EquipmentInSlot(_index));
            _waitingForInstall = false;
            UpdateButtonState();
        }
    }

    /// <summary>
    /// Picks one of three looks. Pending shows an empty frame, the icon at 55% alpha, the outline,
    /// and a tooltip wrapping the item's text in the waiting-for-install string. Installed shows
    /// the normal frame and the full icon. Empty shows the background placeholder and the generic
    /// slot tooltip. The pending and installed branches read _equipment, so it must be set whenever
    /// either applies.
    /// </summary>
    private void UpdateButtonState()
    {
        if (_waitingForInstall)
        {
            ButtonImage.sprite = EmptySprite;
            EquipmentIcon.sprite = _equipment.SpriteIcon;
            EquipmentIcon.color = new Color(1f, 1f, 1f, 0.55f);
            EquipmentIcon.gameObject.SetActive(true);
            BackgroundIcon.gameObject.SetActive(false);
            Outline.gameObject.SetActive(true);
            TooltipData.Type = ToolTipType.WordWrap;
            TooltipData.Text = ExtString.Translate("uisecequipment.waitingforinstall.tt", _equipment.TooltipText);
        }
        else if (_equipComp.EquipmentInSlot(_index) != null)
        {
            ButtonImage.sprite = NormalSprite;
            EquipmentIcon.sprite = _equipment.SpriteIcon;
            EquipmentIcon.color = new Color(1f, 1f, 1f, 1f);
            EquipmentIcon.gameObject.SetActive(true);
            BackgroundIcon.gameObject.SetActive(false);
            Outline.gameObject.SetActive(false);
            TooltipData.Type = ToolTipType.WordWrap;
            TooltipData.Text = _equipment.TooltipText;
        }
        else
        {
            ButtonImage.sprite = EmptySprite;
            EquipmentIcon.gameObject.SetActive(false);
            BackgroundIcon.gameObject.SetActive(true);
            Outline.gameObject.SetActive(false);
            TooltipData.Type = ToolTipType.SimpleText;
            TooltipData.Text = ExtString.Translate("cmanwin.equipslot.tt");
        }
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!_enabled)
        {
            return;
        }
        // An empty slot opens the chooser; the selection comes back through OnEquipmentSelected
        // with the slot index passed in here.
        if (_equipment == null)
        {
            // bring up the chooser
            var winGO = MF.Core.GM.UIMgr.SpawnWindow("ui_equipmentchooserV2");
            UIWinEquipmentChooserV2 chooseWin = winGO.GetComponent<UIWinEquipmentChooserV2>();
            chooseWin.SectionPanel.SetHeaderText(ExtString.Translate("uiwin.vehicleequipchooser.header"));
            chooseWin.SetData(_equipComp, _index);
            chooseWin.CBEquipmentSelected += OnEquipmentSelected;
        }
        else if (_waitingForInstall)
        {
            // clear equip
            ClearEquipmentSlot();
        }
        else if (_confirmRemovalDialog == null)
        {
            // confirm remove
            _confirmRemovalDialog = MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("uisecequipment.removeequipment.label", _equipment.DisplayName), UIWinOKCancel.EWinOkCancelMode.OKCancel);
            // Only one confirmation dialog is kept at a time: _confirmRemovalDialog stays set
            // until OK or Cancel clears it, so further clicks on an installed slot do nothing
            // meanwhile.
            _confirmRemovalDialog.CBOkButtonClicked += OnConfirmedEquipmentRemoval;
            _confirmRemovalDialog.CBCancelButtonClicked += OnCancelEquipmentRemoval;
        }
    }
    /// <summary>
    /// The hover sprite is shown only when enabled, while OnPointerExit restores the frame for the
    /// current state either way.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!_enabled)
        {
            return;
        }
        base.OnPointerEnter(eventData);
        ButtonImage.sprite = HoverSprite;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (_waitingForInstall)
        {
            ButtonImage.sprite = EmptySprite;
        }
        else if (_equipment != null)
        {
            ButtonImage.sprite = NormalSprite;
        }
        else
        {
            ButtonImage.sprite = EmptySprite;
        }
    }

    private void OnCancelEquipmentRemoval(UIWinOKCancel win)
    {
        _confirmRemovalDialog = null;
    }

    private void OnConfirmedEquipmentRemoval(UIWinOKCancel win)
    {
        ClearEquipmentSlot();
        _confirmRemovalDialog = null;
    }

    /// <summary>
    /// This changes no button state itself; OnEquipmentRemoved resets the button when the component
    /// reports a removal for this index.
    /// </summary>
    private void ClearEquipmentSlot()
    {
        _equipComp.RemoveEquipment(_equipment, _index);
    }

    void OnEquipmentRemoved(CEquipment equipment, int index)
    {
        if (index != _index)
        {
            return;
        }
        _waitingForInstall = false;
        SetEquipmentItem(null);
        UpdateButtonState();
    }

    /// <summary>
    /// Queues the chosen item on the component and shows it as pending at once; a later install
    /// event for this slot switches it to installed.
    /// </summary>
    void OnEquipmentSelected(UIWinEquipmentChooserV2 chooser, GDEquipmentItem item, int index)
    {
        _equipComp.SetEquipmentForInstall(item, index);
        SetEquipmentItem(item);
        _waitingForInstall = true;
        UpdateButtonState();
    }
}
