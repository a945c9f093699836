/// <summary>
/// Post-processing level of the facility camera, one per graphics quality setting (0 low, 1 medium, 2 high).
/// </summary>
public enum ECameraPostProcessLevel
{
    Low = 0,
    Medium = 1,
    High = 2
}
