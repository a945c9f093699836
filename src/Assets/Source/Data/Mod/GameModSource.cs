/// <summary>
/// Where a game mod was loaded from: a local folder or the Steam Workshop.
/// </summary>
public enum GameModSource
{
    LocalFolder,
    SteamWorkshop
}
