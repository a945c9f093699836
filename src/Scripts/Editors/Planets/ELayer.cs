/// <summary>
/// Unity layer indices the game puts its objects on (Planet_Chunk: the planet map layer the planet camera draws).
/// </summary>
public enum ELayer
{
    Planet_Chunk = 17
}
