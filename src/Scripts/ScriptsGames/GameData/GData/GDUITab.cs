/*
 * Reads the integer tab_order property after the base load and exposes it read-only as TabOrder.
 */
using MF.Core;

public class GDUITab : GameData
{
    private int _tabOrder;

    public GDUITab() : base()
    {
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _tabOrder = this.GetPropertyValue<int>("tab_order");
    }

    public int TabOrder { get { return _tabOrder; } }
}
