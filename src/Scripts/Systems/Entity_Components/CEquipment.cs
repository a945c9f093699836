using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Equipment slots of a colonist, structure or vehicle. The player picks equipment for a slot (it is reserved in
/// storage and waits for install); a colonist brings it and installs it, which applies the equipment's effect
/// (GDEquipmentItem.OnEquipped); removing it takes the effect away and gives the item back.
/// Data: &lt;comp class="CEquipment"&gt;&lt;num_slots&gt;2&lt;/num_slots&gt;&lt;/comp&gt;
/// Save: &lt;cmp tn="CEquipment"&gt;&lt;slot i="0" id="eq_x"/&gt;&lt;slot i="1" id="eq_y" pending="True"/&gt;&lt;/cmp&gt;
/// </summary>
public class CEquipment : EntityComponent
{
    private const string SL_SLOT = "slot";
    private const string SL_SLOT_INDEX = "i";
    private const string SL_SLOT_ITEM = "id";
    private const string SL_SLOT_PENDING = "pending";

    private int _numSlots;
    private GDEquipmentItem[] _installed;       // instances, with their own target
    private GDEquipmentItem[] _toInstall;       // item data waiting for a colonist to install it

    public Action<CEquipment, int> CBEquipmentInstalled;      // <component, slot index>
    public Action<CEquipment, int> CBEquipmentRemoved;        // <component, slot index>

    public CEquipment() : base()
    {
        _numSlots = 1;
        _installed = new GDEquipmentItem[_numSlots];
        _toInstall = new GDEquipmentItem[_numSlots];
    }

    public override string SectionUIClass { get { return "UISectionEquipment"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.equipment"; } }
    public override string SectionGuideTopicID { get { return "guidetopic_equipment"; } }

    public override void OnInstanceCreated()
    {
        _installed = new GDEquipmentItem[_numSlots];
        _toInstall = new GDEquipmentItem[_numSlots];
        CBEquipmentInstalled = null;
        CBEquipmentRemoved = null;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        for (int i = 0; i < _numSlots; i++)
        {
            if (_toInstall[i] != null)
            {
                MF.Core.GM.InventoryMgr.RemoveReservedEquipmentForInstall(_toInstall[i].Name);
                _toInstall[i] = null;
            }
        }

        CBEquipmentInstalled = null;
        CBEquipmentRemoved = null;
    }

    #region Slots

    public int NumEquipmentSlots
    {
        get { return _numSlots; }
    }

    private bool ValidSlot(int index)
    {
        return index >= 0 && index < _numSlots;
    }

    public GDEquipmentItem EquipmentInSlot(int index)
    {
        return ValidSlot(index) ? _installed[index] : null;
    }

    public GDEquipmentItem EquipmentToBeInstalledInSlot(int index)
    {
        return ValidSlot(index) ? _toInstall[index] : null;
    }

    /// <summary>
    /// The first equipment waiting for install, or null.
    /// </summary>
    public GDEquipmentItem NextEquipmentToInstall
    {
        get
        {
            for (int i = 0; i < _numSlots; i++)
            {
                if (_toInstall[i] != null)
                {
                    return _toInstall[i];
                }
            }
            return null;
        }
    }

    public bool HasInstalledEquipment(GDEquipmentItem item)
    {
        return item != null && Array.Exists(_installed, e => e != null && e.Name == item.Name);
    }

    public bool IsEquipmentInInstallList(GDEquipmentItem item)
    {
        return item != null && Array.Exists(_toInstall, e => e != null && e.Name == item.Name);
    }

    /// <summary>
    /// Whether installed or waiting equipment carries the tag.
    /// </summary>
    public bool HasEquipmentWithTag(string tag)
    {
        return Array.Exists(_installed, e => e != null && e.HasTag(tag))
            || Array.Exists(_toInstall, e => e != null && e.HasTag(tag));
    }

    #endregion

    #region Install / remove

    /// <summary>
    /// The equipment waits in the slot for a colonist to install it; one item of it is reserved in storage.
    /// </summary>
    public void SetEquipmentForInstall(GDEquipmentItem item, int index)
    {
        if (item == null || !ValidSlot(index))
        {
            return;
        }

        if (_installed[index] != null)
        {
            RemoveEquipment(_installed[index], index);
        }

        if (_toInstall[index] != null)
        {
            MF.Core.GM.InventoryMgr.RemoveReservedEquipmentForInstall(_toInstall[index].Name);
        }

        _toInstall[index] = item;
        MF.Core.GM.InventoryMgr.ReserveEquipmentForInstall(item.Name);
    }

    /// <summary>
    /// Installs equipment waiting in a slot and applies its effect. False when it was not waiting here.
    /// </summary>
    public bool InstallEquipment(GDEquipmentItem item)
    {
        if (item == null)
        {
            return false;
        }

        int index = Array.FindIndex(_toInstall, e => e != null && e.Name == item.Name);
        if (index < 0)
        {
            return false;
        }

        _toInstall[index] = null;
        MF.Core.GM.InventoryMgr.RemoveReservedEquipmentForInstall(item.Name);

        Equip(item.Name, index);

        if (CBEquipmentInstalled != null)
        {
            CBEquipmentInstalled(this, index);
        }
        return true;
    }

    private void Equip(string itemID, int index)
    {
        GDEquipmentItem instance = MF.Core.GM.DB.GetInstanceOf(itemID, -1, false) as GDEquipmentItem;
        if (instance == null)
        {
            return;
        }

        _installed[index] = instance;
        instance.OnEquipped(_parent);
    }

    /// <summary>
    /// Takes the equipment out of the slot: installed equipment loses its effect and the item is given back;
    /// equipment waiting for install is cancelled and its reservation released.
    /// </summary>
    public void RemoveEquipment(GDEquipmentItem item, int index)
    {
        if (!ValidSlot(index))
        {
            return;
        }

        GDEquipmentItem installed = _installed[index];
        if (installed != null && (item == null || installed.Name == item.Name))
        {
            _installed[index] = null;
            installed.OnUnEquipped();
            ReturnItem(installed.Name);
            installed.Destroy();
        }
        else if (_toInstall[index] != null && (item == null || _toInstall[index].Name == item.Name))
        {
            MF.Core.GM.InventoryMgr.RemoveReservedEquipmentForInstall(_toInstall[index].Name);
            _toInstall[index] = null;
        }
        else
        {
            return;
        }

        if (CBEquipmentRemoved != null)
        {
            CBEquipmentRemoved(this, index);
        }
    }

    // A colonist carries the removed item; a structure drops it beside itself; anything else (a vehicle in its
    // bay) hands it to the facility's receiving inventory.
    private void ReturnItem(string itemID)
    {
        GDColonist colonist = _parent as GDColonist;
        if (colonist != null && colonist.Inventory != null && colonist.IsInFacility)
        {
            colonist.Inventory.ItemInventory.IncrementItem(itemID, 1);
            return;
        }

        GameEntity entity = ParentAsEntity;
        if (entity != null && entity.PrimaryCell != null)
        {
            MF.Core.GM.InventoryMgr.DropOnFloor(entity.PrimaryCell, itemID, 1);
            return;
        }

        MF.Core.GM.InventoryMgr.DepositItemIntoFacility(itemID, 1);
    }

    #endregion

    #region Xml

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        if (!XmlUtil.XmlNodeIntValue(element, "num_slots", out _numSlots) || _numSlots < 0)
        {
            _numSlots = 1;
        }

        _installed = new GDEquipmentItem[_numSlots];
        _toInstall = new GDEquipmentItem[_numSlots];
        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);

        for (int i = 0; i < _numSlots; i++)
        {
            if (_installed[i] != null)
            {
                writer.WriteStartElement(SL_SLOT);
                writer.WriteAttributeString(SL_SLOT_INDEX, i.ToString());
                writer.WriteAttributeString(SL_SLOT_ITEM, _installed[i].Name);
                writer.WriteEndElement();
            }
            else if (_toInstall[i] != null)
            {
                writer.WriteStartElement(SL_SLOT);
                writer.WriteAttributeString(SL_SLOT_INDEX, i.ToString());
                writer.WriteAttributeString(SL_SLOT_ITEM, _toInstall[i].Name);
                writer.WriteAttributeString(SL_SLOT_PENDING, true.ToString());
                writer.WriteEndElement();
            }
        }

        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        foreach (XmlNode slotNode in node.SelectNodes(SL_SLOT))
        {
            XmlElement slot = slotNode as XmlElement;
            int index;
            if (slot == null || !int.TryParse(slot.GetAttribute(SL_SLOT_INDEX), out index) || !ValidSlot(index))
            {
                continue;
            }

            GDEquipmentItem item = MF.Core.GM.DB.FindDataByType<GDEquipmentItem>(slot.GetAttribute(SL_SLOT_ITEM));
            if (item == null)
            {
                continue;
            }

            bool pending;
            if (bool.TryParse(slot.GetAttribute(SL_SLOT_PENDING), out pending) && pending)
            {
                SetEquipmentForInstall(item, index);
            }
            else if (_installed[index] == null)
            {
                Equip(item.Name, index);
            }
        }
    }

    #endregion
}
