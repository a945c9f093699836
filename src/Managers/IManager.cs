using System.Xml;

/// <summary>
/// A manager owned by the GameManager. Told about game mode changes and reset when a game is left.
/// </summary>
public interface IManager
{
    void OnGameModeChange(GameMode mode);
    void Reset();
}

/// <summary>
/// A manager that needs frames. Update gets the game time (scaled by the game speed, only in the game world),
/// UpdateRaw the real time of every frame.
/// </summary>
public interface IManagerUpdate
{
    void Update(float deltaTime);
    void UpdateRaw(float deltaTime);
}

/// <summary>
/// A manager with data in the save game, stored in its own element named by XmlId.
/// </summary>
public interface IManagerSaveLoad
{
    string XmlId();
    void OnSaveGame(XmlWriter writer);
    void OnLoadGame(XmlNode node);
}

/// <summary>
/// A manager told when the mods (and so the game data database) have been loaded.
/// </summary>
public interface IManagerModsLoaded
{
    void OnModsLoaded();
}

/// <summary>
/// Told once when the GameManager has finished its initialization.
/// </summary>
public interface IGameInitNotifier
{
    void OnGameManagerInit(GameManager gm);
}

public interface IManagerOnAppFocus
{
    void OnApplicationFocus(bool focus);
}

public interface IManagerDestroy
{
    void Destroy();
}

/// <summary>
/// Managers and game data instances told when a saved game has completely loaded.
/// </summary>
public interface IOnGameLoadComplete
{
    void OnSaveGameLoadComplete();
}

/// <summary>
/// Watches game data while a game world is running: started on entering the game world, disposed on leaving it.
/// </summary>
public interface IGameDataMonitor
{
    void GameDataMonitorStart();
    void GameDataMonitorDispose();
}
