/// <summary>
/// Item category data whose ShowZeroQuantity flag defaults to true and is overridden only when
/// show_zero_quantity is present.
/// </summary>
public class GDItemType : GameData
{    
    private bool _showZeroQuantity = true;    

    public GDItemType() : base() {}
        
    public bool ShowZeroQuantity => _showZeroQuantity;

    public override void OnLoaded()
    {
        base.OnLoaded();
        if(HasPropertyValue("show_zero_quantity"))
        {
            _showZeroQuantity = GetPropertyValue<bool>("show_zero_quantity");
        }
    }
}
