/// <summary>
/// The game speed. The value is the multiplier the TimeManager applies to the game time.
/// </summary>
public enum EGameSpeedMode
{
    Paused = 0,
    Normal = 1,
    Fast = 2,
    Hyper = 4
}
