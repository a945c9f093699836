/// <summary>
/// Inventory component that shows the manager's shared receiving inventory, with no priority and
/// with its own UI section and header.
/// </summary>
public class CReceivingInventory : CInventory {
    public CReceivingInventory()
        : base() {
        _inventory = MF.Core.GM.InventoryMgr.ReceivingInventory;
        _priority = EInventoryPriority.NONE;
    }

    public override string SectionUIClass {
        get { return "UISectionReceivingInventory"; }
    }

    public override string SectionUIHeaderStrID {
        get { return "uisecheader.receivinginventory"; }
    }
}
