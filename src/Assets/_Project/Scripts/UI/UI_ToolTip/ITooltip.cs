/// <summary>
/// A tooltip window: receives the TooltipData it shows, again each time the data's text changes.
/// </summary>
public interface ITooltip
{
    void SetToolTipData(TooltipData data);
}
