/*
 * Builds every manager once in Awake, in a fixed order that then governs every broadcast: mode
 * changes, per-frame updates, focus, reset, mod loading, save and load all walk _managers front to
 * back, picking optional interfaces by type tests. Initialization waits one frame in a coroutine,
 * and until it finishes Update and OnApplicationFocus do nothing. Each frame has a raw pass for
 * all updating managers and, only in GameWorld, a game-time pass. SetGameMode ties the mode to the
 * game data monitors, starting them on entering GameWorld and disposing them on any other mode.
 * Also holds the temperature and length display units.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Owns and ticks the game's managers. Lives across scene loads.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Build index of the world scene; when a scene with this index becomes active, the mode
    /// switches to LoadingWorld.
    /// </summary>
    private const int WORLD_SCENE_INDEX = 1;

    /// <summary>
    /// The order of this list, set by CreateManagers, is the order every manager is notified and
    /// updated in.
    /// </summary>
    private List<IManager> _managers;
    private List<IGameDataMonitor> _gameDataMonitors;
    /// <summary>
    /// True between GameDataMonitorStart and GameDataMonitorDispose, so repeated calls of either do
    /// nothing.
    /// </summary>
    private bool _gameDataMonitorsRunning;

    /// <summary>
    /// Starts as Init; SetGameMode returns early when asked for the current mode, so no broadcast
    /// repeats.
    /// </summary>
    private GameMode _mode = GameMode.Init;
    /// <summary>
    /// Set at the end of InitRoutine, before CBInitialized fires.
    /// </summary>
    private bool _initialized;
    private string _fileDataPath;

    /// <summary>
    /// Display units only: game values are taken to be in Fahrenheit and feet and are converted on
    /// output by TempValueFromFarenheit and MeasureUnitFromFeet.
    /// </summary>
    private Enums.ETempUnit _tempUnit = Enums.ETempUnit.Fahrenheit;
    private Enums.EMeasureUnit _measureUnit = Enums.EMeasureUnit.Imperial;

    // managers
    private GameDataDatabase _gameDataDB;
    private ModManager _modMgr;
    private LanguageManager _languageMgr;
    private SettingsManager _settingsMgr;
    private SteamSDKManager _steamMgr;
    private TimeManager _timeMgr;
    private InputManager _inputMgr;
    private AudioManager _audioMgr;
    private UIManager _uiMgr;
    private SaveGameManager _saveGameMgr;
    private WorldManager _worldMgr;
    private ZonesManager _zonesMgr;
    private CameraManager _cameraMgr;
    private MouseController _mouseCtrlr;
    private ComponentsManager _compMgr;
    private ColonistManager _colonistMgr;
    private ConstructionManager _constructionMgr;
    private SelectionManager _selectionMgr;
    private DebugManager _debugMgr;
    private PowerManager _powerMgr;
    private ResearchManager _researchMgr;
    private DiscoveryManager _discoveryMgr;
    private GameEventManager _gameEventMgr;
    private MissionManager _missionMgr;
    private InventoryManager _inventoryMgr;
    private RoomManager _roomMgr;
    private LuaManager _luaMgr;
    private GOAPManager _goapMgr;
    private TutorialController _tutorialController;

    /// <summary>
    /// Fired once, when InitRoutine ends.
    /// </summary>
    public System.Action<GameManager> CBInitialized;
    /// <summary>
    /// Fired by OnGameModsLoaded after every IManagerModsLoaded manager has run.
    /// </summary>
    public System.Action<ModManager> CBDatabaseLoaded;
    /// <summary>
    /// Fired last in SetGameMode, after the managers and the data monitors have reacted.
    /// </summary>
    public System.Action<GameMode> CBGameModeChanged;

    private void Awake()
    {
        // Destroy(this) removes only this duplicate component; its GameObject stays, and the later
        // Unity callbacks below also check _instance so a duplicate does nothing.
        if (_instance != null && _instance != this)
        {
            // the game manager of a reloaded boot scene: the first one stays
            Destroy(this);
            return;
        }

        // Claimed before the managers are built, so reads of Instance from here on return this
        // component instead of searching the scene.
        _instance = this;
        DontDestroyOnLoad(gameObject);

        // The platform's persistent data folder, created if absent and exposed as FileDataPath.
        _fileDataPath = Application.persistentDataPath;
        if (!Directory.Exists(_fileDataPath))
        {
            Directory.CreateDirectory(_fileDataPath);
        }

        CreateManagers();

        // after the managers: the UIManager sets up its containers for a new scene before the mode changes
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    /// <summary>
    /// A duplicate skips initialization.
    /// </summary>
    private void Start()
    {
        if (_instance != this)
        {
            return;
        }

        // initialize on the next frame, so the boot scene's scripts have started and listen to CBInitialized
        StartCoroutine(InitRoutine());
    }

    /// <summary>
    /// TutorialController is built here but not added to _managers, so it gets none of the
    /// broadcasts. The data monitor instances are also created once here and reused for every start
    /// and dispose.
    /// </summary>
    private void CreateManagers()
    {
        _managers = new List<IManager>();

        // the database first: most managers read it. ModManager and SaveGameManager need FileDataPath,
        // UIManager the boot scene's canvas, SelectionManager the mouse controller.
        _gameDataDB = AddManager(new GameDataDatabase());
        _modMgr = AddManager(new ModManager());
        _languageMgr = AddManager(new LanguageManager());
        _settingsMgr = AddManager(new SettingsManager());
        _steamMgr = AddManager(new SteamSDKManager());
        _timeMgr = AddManager(new TimeManager());
        _inputMgr = AddManager(new InputManager());
        _audioMgr = AddManager(new AudioManager());
        _uiMgr = AddManager(new UIManager());
        _saveGameMgr = AddManager(new SaveGameManager());
        _worldMgr = AddManager(new WorldManager());
        _zonesMgr = AddManager(new ZonesManager());
        _cameraMgr = AddManager(new CameraManager());
        _mouseCtrlr = AddManager(new MouseController());
        _compMgr = AddManager(new ComponentsManager());
        _colonistMgr = AddManager(new ColonistManager());
        _constructionMgr = AddManager(new ConstructionManager());
        _selectionMgr = AddManager(new SelectionManager());
        _debugMgr = AddManager(new DebugManager());
        _powerMgr = AddManager(new PowerManager());
        _researchMgr = AddManager(new ResearchManager());
        _discoveryMgr = AddManager(new DiscoveryManager());
        _gameEventMgr = AddManager(new GameEventManager());
        _missionMgr = AddManager(new MissionManager());
        _inventoryMgr = AddManager(new InventoryManager());
        _roomMgr = AddManager(new RoomManager());
        _luaMgr = AddManager(new LuaManager());
        _goapMgr = AddManager(new GOAPManager());

        _tutorialController = new TutorialController();

        _gameDataMonitors = CreateGameDataMonitors();
    }

    /// <summary>
    /// Returns its argument so each field can be set in the same expression that registers the
    /// manager.
    /// </summary>
    private T AddManager<T>(T manager) where T : IManager
    {
        _managers.Add(manager);
        return manager;
    }

    // the data monitors are plain classes of the game (DM_*): one instance of each
    private List<IGameDataMonitor> CreateGameDataMonitors()
    {
        // Takes the concrete classes of the assembly declaring IGameDataMonitor that have a public
        // parameterless constructor. GameData types are left out because those instances come from
        // the database in AllGameDataMonitors.
        return typeof(IGameDataMonitor).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && typeof(IGameDataMonitor).IsAssignableFrom(t)
                        && !typeof(GameData).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (IGameDataMonitor)Activator.CreateInstance(t))
            .ToList();
    }

    /// <summary>
    /// Steam, settings and mods are initialized first, in this order. Then every manager
    /// implementing IGameInitNotifier is told in list order, and only after that the scene's
    /// components.
    /// </summary>
    private IEnumerator InitRoutine()
    {
        yield return null;

        _steamMgr.Init();
        _settingsMgr.Init();
        _modMgr.Init();

        foreach (IManager m in _managers)
        {
            IGameInitNotifier notifier = m as IGameInitNotifier;
            if (notifier != null)
            {
                notifier.OnGameManagerInit(this);
            }
        }

        // scene objects waiting for the initialization
        foreach (MonoBehaviour mb in FindObjectsOfType<MonoBehaviour>())
        {
            // FindObjectsOfType returns only active components, so inactive objects in the scene
            // are not told.
            IGameInitNotifier notifier = mb as IGameInitNotifier;
            if (notifier != null)
            {
                notifier.OnGameManagerInit(this);
            }
        }

        // Set before CBInitialized, so listeners already see Initialized as true.
        _initialized = true;

        if (CBInitialized != null)
        {
            CBInitialized(this);
        }
    }

    /// <summary>
    /// Runs nothing until initialized. After that every IManagerUpdate gets UpdateRaw each frame in
    /// any mode, and Update only in GameWorld.
    /// </summary>
    private void Update()
    {
        if (_instance != this || !_initialized)
        {
            return;
        }

        // Unscaled, so the raw pass keeps running when Time.timeScale is zero.
        float rawDeltaTime = Time.unscaledDeltaTime;
        foreach (IManager m in _managers)
        {
            IManagerUpdate updater = m as IManagerUpdate;
            if (updater != null)
            {
                updater.UpdateRaw(rawDeltaTime);
            }
        }

        // Menus, loading and editor modes end here with only the raw pass done.
        if (_mode != GameMode.GameWorld)
        {
            return;
        }

        // the TimeManager has applied the game speed to this frame's time in its UpdateRaw
        float gameDeltaTime = _timeMgr.DeltaTime;
        // Same list order as the raw pass, so every manager's UpdateRaw for the frame has run
        // before any Update.
        foreach (IManager m in _managers)
        {
            IManagerUpdate updater = m as IManagerUpdate;
            if (updater != null)
            {
                updater.Update(gameDeltaTime);
            }
        }
    }

    /// <summary>
    /// Forwards focus changes to IManagerOnAppFocus managers once initialization is done.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (_instance != this || !_initialized)
        {
            return;
        }

        foreach (IManager m in _managers)
        {
            IManagerOnAppFocus focusMgr = m as IManagerOnAppFocus;
            if (focusMgr != null)
            {
                focusMgr.OnApplicationFocus(focus);
            }
        }
    }

    private void OnDestroy()
    {
        if (_instance != this)
        {
            return;
        }

        // The scene event is static, so it is removed before the managers are torn down; otherwise
        // a later scene change would still call this destroyed component.
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;

        // Only managers implementing IManagerDestroy get Destroy, in list order.
        foreach (IManager m in _managers)
        {
            IManagerDestroy destroyMgr = m as IManagerDestroy;
            if (destroyMgr != null)
            {
                destroyMgr.Destroy();
            }
        }
    }

    private void OnActiveSceneChanged(Scene oldScene, Scene newScene)
    {
        // Other scenes leave the mode unchanged. Entering the world scene while already in
        // LoadingWorld does nothing, as SetGameMode ignores the current mode.
        if (newScene.buildIndex == WORLD_SCENE_INDEX)
        {
            SetGameMode(GameMode.LoadingWorld);
        }
    }

    //-------------------- Game Mode -------------------------------
    public GameMode Mode { get { return _mode; } }

    public bool Initialized { get { return _initialized; } }

    /// <summary>
    /// Stores the mode before notifying, so a manager reading Mode during its OnGameModeChange
    /// already sees the new value. Example: switching to GameWorld lets ZonesManager place the
    /// zones it queued while loading, then starts the monitors. Switching from GameWorld to Menu
    /// disposes them, and going back restarts them.
    /// </summary>
    public void SetGameMode(GameMode mode)
    {
        if (_mode == mode)
        {
            return;
        }

        _mode = mode;

        foreach (IManager m in _managers)
        {
            m.OnGameModeChange(mode);
        }

        if (mode == GameMode.GameWorld)
        {
            GameDataMonitorStart();
        }
        else
        {
            GameDataMonitorDispose();
        }

        if (CBGameModeChanged != null)
        {
            CBGameModeChanged(mode);
        }
    }

    private void GameDataMonitorStart()
    {
        if (_gameDataMonitorsRunning)
        {
            return;
        }

        _gameDataMonitorsRunning = true;
        foreach (IGameDataMonitor monitor in AllGameDataMonitors())
        {
            monitor.GameDataMonitorStart();
        }
    }

    private void GameDataMonitorDispose()
    {
        if (!_gameDataMonitorsRunning)
        {
            return;
        }

        _gameDataMonitorsRunning = false;
        foreach (IGameDataMonitor monitor in AllGameDataMonitors())
        {
            monitor.GameDataMonitorDispose();
        }
    }

    /// <summary>
    /// Builds a new list on each call: the fixed monitor instances plus whichever GameData objects
    /// in the database implement IGameDataMonitor at that moment. The database content at call time
    /// therefore decides which objects are included.
    /// </summary>
    private IEnumerable<IGameDataMonitor> AllGameDataMonitors()
    {
        List<IGameDataMonitor> monitors = new List<IGameDataMonitor>(_gameDataMonitors);
        foreach (GameData gd in _gameDataDB.GetAllOfType(typeof(GameData)))
        {
            IGameDataMonitor monitor = gd as IGameDataMonitor;
            if (monitor != null)
            {
                monitors.Add(monitor);
            }
        }
        return monitors;
    }

    //-------------------- Managers -------------------------------
    public List<IManager> Managers { get { return _managers; } }

    /// <summary>
    /// Resets every manager in list order; the mode and the data monitors are left as they are.
    /// </summary>
    public void ResetManagers()
    {
        // the routines of the world being left (YieldRoutines run on this object) end with it
        StopAllCoroutines();

        foreach (IManager m in _managers)
        {
            m.Reset();
        }
    }

    public void OnGameModsLoaded()
    {
        // Only managers implementing IManagerModsLoaded are told, and before the CBDatabaseLoaded
        // listeners.
        foreach (IManager m in _managers)
        {
            IManagerModsLoaded modsLoaded = m as IManagerModsLoaded;
            if (modsLoaded != null)
            {
                modsLoaded.OnModsLoaded();
            }
        }

        if (CBDatabaseLoaded != null)
        {
            CBDatabaseLoaded(_modMgr);
        }
    }

    // one element per manager, named by its XmlId, holding what the manager writes
    public void OnGameSaved(XmlWriter writer)
    {
        // Managers without IManagerSaveLoad write nothing. Element order follows the manager list;
        // for example, ZonesManager writes its zones inside a mgr_zones element.
        foreach (IManager m in _managers)
        {
            IManagerSaveLoad saveLoad = m as IManagerSaveLoad;
            if (saveLoad != null)
            {
                writer.WriteStartElement(saveLoad.XmlId());
                saveLoad.OnSaveGame(writer);
                writer.WriteEndElement();
            }
        }
    }

    public void OnGameLoaded(SaveGame save)
    {
        // First throws when the document has no SaveGame element; the manager elements are then
        // looked up as direct children of it.
        XElement root = save.Document.Descendants("SaveGame").First();
        foreach (IManager m in _managers)
        {
            IManagerSaveLoad saveLoad = m as IManagerSaveLoad;
            if (saveLoad == null)
            {
                continue;
            }

            // A manager whose element is absent is not called, so it keeps whatever state it had
            // before the load.
            XElement managerElement = root.Element(saveLoad.XmlId());
            if (managerElement != null)
            {
                saveLoad.OnLoadGame(managerElement.ToXmlNode());
            }
        }
    }

    /// <summary>
    /// Spawns the game menu window only when no UIGameMenu component exists in the scene, so
    /// repeated calls open one menu.
    /// </summary>
    public void ShowGameMenu()
    {
        if (FindObjectOfType<UIGameMenu>() != null)
        {
            return;
        }

        _uiMgr.SpawnWindow("ui_gamemenu");
    }

    public string FileDataPath { get { return _fileDataPath; } }

    public string GameVersionStr
    {
        // Empty string until the mod manager has a core mod.
        get { return _modMgr.CoreMod == null ? string.Empty : _modMgr.CoreMod.Version; }
    }

    public FaciltyData GetFacilityData()
    {
        return _worldMgr.GetFacility();
    }

    //-------------------- Units -------------------------------
    public void SetTemperatureUnit(Enums.ETempUnit unit)
    {
        _tempUnit = unit;
    }

    /// <summary>
    /// Example: 212 becomes (212 - 32) * 5 / 9 = 100 in Celsius and 373.15 in Kelvin; in Fahrenheit
    /// the value is returned unchanged.
    /// </summary>
    public float TempValueFromFarenheit(float fahrenheit)
    {
        switch (_tempUnit)
        {
            case Enums.ETempUnit.Celcius:
                return (fahrenheit - 32f) * 5f / 9f;
            case Enums.ETempUnit.Kelvin:
                return (fahrenheit - 32f) * 5f / 9f + 273.15f;
        }
        return fahrenheit;
    }

    public string TempUnitPostfix
    {
        get
        {
            // Matches the conversion above, with °F for any unit not listed.
            switch (_tempUnit)
            {
                case Enums.ETempUnit.Celcius:
                    return "°C";
                case Enums.ETempUnit.Kelvin:
                    return "K";
            }
            return "°F";
        }
    }

    public void SetMeasureUnit(Enums.EMeasureUnit unit)
    {
        _measureUnit = unit;
    }

    public Enums.EMeasureUnit MeasureUnitType { get { return _measureUnit; } }

    /// <summary>
    /// Example: 10 feet becomes 3.048 in Metric; any other unit returns the feet unchanged.
    /// </summary>
    public float MeasureUnitFromFeet(float feet)
    {
        if (_measureUnit == Enums.EMeasureUnit.Metric)
        {
            return feet * 0.3048f;
        }
        return feet;
    }

    public string MeasureUnitFeetPostfix
    {
        // Starts with a space so it can be appended straight to the number.
        get { return _measureUnit == Enums.EMeasureUnit.Metric ? " m" : " ft"; }
    }

    //-------------------- Manager Properties -------------------------------
    public GameDataDatabase GameDataDB { get { return _gameDataDB; } }
    public GameDataDatabase DB { get { return _gameDataDB; } }
    public ModManager ModMgr { get { return _modMgr; } }
    public LanguageManager LanguageMgr { get { return _languageMgr; } }
    public SettingsManager SettingsMgr { get { return _settingsMgr; } }
    public SteamSDKManager SteamMgr { get { return _steamMgr; } }
    public TimeManager TimeMgr { get { return _timeMgr; } }
    public InputManager InputMgr { get { return _inputMgr; } }
    public AudioManager AudioMgr { get { return _audioMgr; } }
    public UIManager UIMgr { get { return _uiMgr; } }
    public SaveGameManager SaveGameMgr { get { return _saveGameMgr; } }
    public WorldManager WorldMgr { get { return _worldMgr; } }
    public ZonesManager ZonesMgr { get { return _zonesMgr; } }
    public CameraManager CameraMgr { get { return _cameraMgr; } }
    public MouseController MouseCtrlr { get { return _mouseCtrlr; } }
    public ComponentsManager CompMgr { get { return _compMgr; } }
    public ColonistManager ColonistMgr { get { return _colonistMgr; } }
    public ConstructionManager ConstructionMgr { get { return _constructionMgr; } }
    public SelectionManager SelectionMgr { get { return _selectionMgr; } }
    public DebugManager DebugMgr { get { return _debugMgr; } }
    public PowerManager PowerMgr { get { return _powerMgr; } }
    public ResearchManager ResearchMgr { get { return _researchMgr; } }
    public DiscoveryManager DiscoveryMgr { get { return _discoveryMgr; } }
    public GameEventManager GameEventMgr { get { return _gameEventMgr; } }
    public MissionManager MissionMgr { get { return _missionMgr; } }
    public InventoryManager InventoryMgr { get { return _inventoryMgr; } }
    public RoomManager RoomMgr { get { return _roomMgr; } }
    public LuaManager LuaMgr { get { return _luaMgr; } }
    public GOAPManager GOAPMgr { get { return _goapMgr; } }
    public TutorialController TutorialController { get { return _tutorialController; } }

    /// <summary>
    /// Forwarded to WorldManager on each read; PlanetMapData calls GetPlanetMap every time.
    /// </summary>
    public GameGlobalFacts GameFacts { get { return _worldMgr.GameFacts; } }
    public PlanetMap PlanetMapData { get { return _worldMgr.GetPlanetMap(); } }
}
