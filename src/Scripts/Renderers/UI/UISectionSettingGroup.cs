/// <summary>
/// Adds nothing to UISectionContainer beyond a public parameterless constructor.
/// </summary>
public class UISectionSettingGroup : UISectionContainer
{
    public UISectionSettingGroup() {}
}
