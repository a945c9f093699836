/// <summary>
/// Defines a discovery item, which is just a piece of knowledge the colony has learned
/// </summary>
public class GDDiscoveryItem : GameData 
{
    private bool _isNew;
    private string _groupID;

    public GDDiscoveryItem() : base()
    {
        // By default, discovered data of this class is not new
        _isNew = false;
    }

    /// <summary>
    /// IsNew still starts false here, as the bool default.
    /// </summary>
    public GDDiscoveryItem(string name) : base()
    {
        _name = name;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="GDDiscoveryItem"/> is new
    /// </summary>
    /// <value><c>true</c> if is new; otherwise, <c>false</c>.</value>
    public bool IsNew
    {
        get
        {
            return _isNew;
        }
        set 
        {
            _isNew = value;
        }
    }

    public override string TooltipText
    {
        get
        {
            string localized = DisplayName;
            // Shows the display name above the translated "uigen.discovery" label.
            string tooltipString = string.Format("<b>{0}</b>\n{1}", localized, ExtString.Translate("uigen.discovery"));

            return tooltipString;
        }
    }

    public override void OnLoaded ()
    {
        base.OnLoaded ();

        // GroupID stays null when "group_id" is absent.
        if (HasPropertyValue ("group_id")) {
            _groupID = GetPropertyValue<string> ("group_id");
        }
    }

    public string GroupID
    {
        get
        {
            return _groupID;
        }
    }
}
