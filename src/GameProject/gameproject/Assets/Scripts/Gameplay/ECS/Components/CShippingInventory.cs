/*
 * Marks an entity as having a shipping inventory by naming the UI section class and the header
 * string ID used to show it.
 */
using UnityEngine;

public class CShippingInventory : EntityComponent
{
    #region Constructor
    public CShippingInventory() { }
    #endregion

    #region ShippingInventory API
    public override string SectionUIClass { get { return "UISectionShippingInventory"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.shippinginventory"; } }
    #endregion
}
