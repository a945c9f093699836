/// <summary>
/// A window (or window section panel) that shows the information of one game data object.
/// </summary>
public interface IGameDataInfoWindow
{
    void SetEntity(GameData data);

    GameData GetEntity();
}
