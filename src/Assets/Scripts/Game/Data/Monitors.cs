
namespace Assets.Scripts.Game.Data
{
    /// <summary>
    /// notices
    /// </summary>
    internal class Monitors
    {
    }
}
