/// <summary>
/// The tooltip window used to show a TooltipData (UIManager.SetTooltipData picks the prefab from it).
/// </summary>
public enum ToolTipType
{
    NONE,
    SimpleText,
    Attribute,
    WordWrap,
    WordWrapWide
}
