/// <summary>
/// A structure that stores items in its inventory component.
/// </summary>
public class EStorageContainer : EStructure
{
    protected CInventory _inventory;

    public EStorageContainer() : base()
    {
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _inventory = FindComponent<CInventory>();
    }
}
