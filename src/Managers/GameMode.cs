/// <summary>
/// Game states; only GameWorld runs game-time updates and data monitors.
/// </summary>
public enum GameMode
{
    Init,
    MainMenu,
    Menu,
    LoadingMod,
    LoadingWorld,
    GameWorld,
    Editor
}
