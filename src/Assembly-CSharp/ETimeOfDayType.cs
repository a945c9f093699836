/// <summary>
/// The four phases of a day, declared from Night to Sunset.
/// </summary>
public enum ETimeOfDayType
{
    Night,
    Sunrise,
    Day,
    Sunset
}
