/*
 * Makes an entity harvestable by a colonist. The loot table id read from XML is resolved once the
 * parent entity exists. DoHarvest rolls that table, puts the items in the colonist's item
 * inventory, plays a sound and destroys the parent. Save data records only whether the entity is
 * marked for plant harvesting, and loading adds that mark back to the selection manager.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CHarvestable : EntityComponent
{
	private string _lootTableId;
	private GDLootTable _lootTable;

	public CHarvestable() : base()
    {


    }

	public override string SectionUIHeaderStrID { get { return "uisecheader.charvestable"; } }
	public override string SectionUIClass { get { return "UISectionHarvestable"; } } // create a UI.

	public override void OnParentEntityCreated()
	{
		base.OnParentEntityCreated();
		_lootTable =  MF.Core.GM.DB.FindDataByType<GDLootTable>(_lootTableId, false);
	}

	public GDLootTable LootTable
    {
        get { return _lootTable; }
    }

	public void DoHarvest(EColonist c, float lootMultiplier)
    {
		// The multiplier goes straight into the loot table's roll, and the result goes into the
		// harvesting colonist's item inventory rather than onto the floor.
		Dictionary<GameData, int> result = _lootTable.Result(lootMultiplier);
		_lootTable.ApplyResult(result, c.ColonistData.Inventory.ItemInventory);

		// Play crop harvest sound.
		MF.Core.GM.AudioMgr.PlayFXOneShot("Audio/FX/sfx_harvestplantcrop", ParentAsEntity.Transform.Position, 0.7f, 1.0f, 8.0f);

		// The parent is destroyed only after the loot is applied and the sound is played at its
		// position, so each entity can be harvested once.
		Parent.Destroy();
    }


	public override bool SetFromXml(XmlElement element)
    {
		if(!base.SetFromXml(element))
        {
			return false;
        }

		// A missing loot_table tag is only logged; parsing still reports success.
		if(!XmlUtil.XmlNodeStringValue(element, "loot_table", out _lootTableId)) { Debug.LogError($"{this} :: SetFromXml Error! Missing or invalid loot_table tag value."); }

        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);

		WriteSaveStartElement(writer);

		if (Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(this.ParentAsEntity, SelectionManager.EMultiSelectType.HarvestPlant) || Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(this.ParentAsEntity, SelectionManager.EMultiSelectType.HarvestPlant))
		{
			// The element is written only when the entity is selected, so an absent element means
			// it was not marked.
			writer.WriteElementString("mselect", "True");
		}

		writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

		XmlElement element = node as XmlElement;
		bool multiSelected = false;
		// The mark is restored only when the element parses as true; an absent or false value
		// leaves the entity unselected.
		if (XmlUtil.XmlNodeBoolValue(element, "mselect", out multiSelected) && multiSelected)
		{
			Singleton<GameManager>.Instance.SelectionMgr.AddToSelection(ParentAsEntity, SelectionManager.EMultiSelectType.HarvestPlant);
		}
	}
}
