/// <summary>
/// Quirk effect whose tooltip passes name, target and value text to ExtString.Translate under
/// "gdquirk.tt".
/// </summary>
public class GDQuirk : GDAttributeEffect
{
    public GDQuirk()
    {

    }

    public override string TooltipText
    {
        get
        {
            return ExtString.Translate("gdquirk.tt", DisplayName, TargetToString(), ValueString);
        }
    }
}
