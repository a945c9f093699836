/*
 * Rolls a loot table named in XML. For expedition stories it puts the rolled items into the source
 * vehicle's inventory, or into the receiving inventory when the source is not a vehicle.
 */
using UnityEngine;
using System.Xml;
using MF.Core;

public class SRH_LootTable : BaseStoryResultHandler
{
    private string _lootTableId;
    private System.Collections.Generic.Dictionary<GameData, int> _lootResult;

    public SRH_LootTable()
    {

    }

    public override string ResultUISectionClass
    {
        get { return "UISectionStoryResult_LootTable"; }
    }

    public System.Collections.Generic.Dictionary<GameData, int> LootResult
    {
        get { return _lootResult; }
    }

    public string LootTableId
    {
        get { return _lootTableId; }
    }

    public override void ProcessResult()
    {
        GDLootTable lootTable = GameManager.Instance.DB.FindDataByType<GDLootTable>(_lootTableId);
        // The table is rolled on every run with a factor of 1.0; for other story scopes the roll
        // is kept in LootResult but added to no inventory.
        _lootResult = lootTable.Result(1.0f);

        if (_story.Scope == global::Enums.EStoryType.Expedition)
        {
            ESurfaceVehicle vehicle = _story.Source as ESurfaceVehicle;
            if (vehicle != null)
            {
                lootTable.ApplyResult(_lootResult, vehicle.Inventory.ItemInventory);
            }
            else
            {
                Debug.LogError(this.ToString() + " :: Error Applying Loot Table Result To Expedition Vehicle. Vehicle is null. Materials put into recieving inventory instead.");
                lootTable.ApplyResult(_lootResult, GameManager.Instance.InventoryMgr.ReceivingInventory);
            }

        }
    }

    public override bool SetFromXml(XmlNode node)
    {

        XmlNode tableNode = node.SelectSingleNode("loot_table");
        // The id is the raw inner XML of the first loot_table child, with no trimming.
        _lootTableId = tableNode.InnerXml;
        return true;
    }

}
