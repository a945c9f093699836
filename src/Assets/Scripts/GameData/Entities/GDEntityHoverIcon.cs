/// <summary>
/// Hover icon data with one loaded flag, ShowBeforeConstructed, read from the
/// show_before_constructed property and set to false when that property is absent.
/// </summary>
public class GDEntityHoverIcon : GameData
{
    private static string PROP_SHOW_BEFORE_CONSTRUCTED = "show_before_constructed";    
    public GDEntityHoverIcon() : base() {}   
    public bool ShowBeforeConstructed { get; private set; }
    public override void OnLoaded()
    {
        base.OnLoaded();
        if(HasPropertyValue(PROP_SHOW_BEFORE_CONSTRUCTED))
        {
            ShowBeforeConstructed = GetPropertyValue<bool>(PROP_SHOW_BEFORE_CONSTRUCTED);
        }
        else
        {
            ShowBeforeConstructed = false;
        }
    }
}
