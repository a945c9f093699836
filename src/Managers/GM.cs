/*
 * Static shortcuts to the GameManager singleton. Every property reads GameManager.Instance again
 * on each access, so the only manager-related value kept here is the planet map UI section.
 * Through the Singleton base, the first access finds the GameManager in the scene or creates one.
 * DB and GameDataDB return the same database object. The last group reaches one level deeper, into
 * the world and camera managers.
 */
namespace MF.Core
{
    /// <summary>
    /// Short access to the GameManager and its managers.
    /// </summary>
    public static class GM
    {
        /// <summary>
        /// Cached result of PlanetMapUI. It stays null until the HUD exists and its window yields a
        /// panel of this type, so until then each read tries the lookup again.
        /// </summary>
        private static UIFacManagerSectionPlanetMap _planetMapUI;

        public static GameManager GameMgr { get { return GameManager.Instance; } }

        /// <summary>
        /// Read from GameManager.Mode, which SetGameMode updates before it notifies any manager.
        /// </summary>
        public static GameMode Mode { get { return GameMgr.Mode; } }

        public static GameDataDatabase DB { get { return GameMgr.GameDataDB; } }
        public static GameDataDatabase GameDataDB { get { return GameMgr.GameDataDB; } }
        public static ModManager ModMgr { get { return GameMgr.ModMgr; } }
        public static LanguageManager LanguageMgr { get { return GameMgr.LanguageMgr; } }
        public static SettingsManager SettingsMgr { get { return GameMgr.SettingsMgr; } }
        public static SteamSDKManager SteamMgr { get { return GameMgr.SteamMgr; } }
        public static TimeManager TimeMgr { get { return GameMgr.TimeMgr; } }
        public static InputManager InputMgr { get { return GameMgr.InputMgr; } }
        public static AudioManager AudioMgr { get { return GameMgr.AudioMgr; } }
        public static UIManager UIMgr { get { return GameMgr.UIMgr; } }
        public static SaveGameManager SaveGameMgr { get { return GameMgr.SaveGameMgr; } }
        public static WorldManager WorldMgr { get { return GameMgr.WorldMgr; } }
        public static ZonesManager ZonesMgr { get { return GameMgr.ZonesMgr; } }
        public static CameraManager CameraMgr { get { return GameMgr.CameraMgr; } }
        public static MouseController MouseController { get { return GameMgr.MouseCtrlr; } }
        public static ComponentsManager ComponentsMgr { get { return GameMgr.CompMgr; } }
        public static ColonistManager ColonistMgr { get { return GameMgr.ColonistMgr; } }
        public static ConstructionManager ConstructionMgr { get { return GameMgr.ConstructionMgr; } }
        public static SelectionManager SelectionMgr { get { return GameMgr.SelectionMgr; } }
        public static DebugManager DebugMgr { get { return GameMgr.DebugMgr; } }
        public static PowerManager PowerMgr { get { return GameMgr.PowerMgr; } }
        public static ResearchManager ResearchMgr { get { return GameMgr.ResearchMgr; } }
        public static DiscoveryManager DiscoveryMgr { get { return GameMgr.DiscoveryMgr; } }
        public static GameEventManager GameEventMgr { get { return GameMgr.GameEventMgr; } }
        public static MissionManager MissionMgr { get { return GameMgr.MissionMgr; } }
        public static InventoryManager InventoryMgr { get { return GameMgr.InventoryMgr; } }
        public static RoomManager RoomMgr { get { return GameMgr.RoomMgr; } }
        public static LuaManager LuaMgr { get { return GameMgr.LuaMgr; } }

        /// <summary>
        /// Each read calls into WorldManager and CameraManager; PlanetMap calls GetPlanetMap every
        /// time rather than storing its result.
        /// </summary>
        public static GameGlobalFacts GameFacts { get { return GameMgr.WorldMgr.GameFacts; } }
        public static PlanetMap PlanetMap { get { return GameMgr.WorldMgr.GetPlanetMap(); } }
        public static PlanetMapCameraController PlanetMapCamera { get { return GameMgr.CameraMgr.PlanetCamController; } }
        public static CameraController FacilityCamera { get { return GameMgr.CameraMgr.FacilityCamController; } }

        /// <summary>
        /// The planet map section of the game HUD's facility management window, or null outside the world.
        /// </summary>
        public static UIFacManagerSectionPlanetMap PlanetMapUI
        {
            get
            {
                // While the cached field is not null it is returned without consulting the HUD. A
                // panel that is not a UIFacManagerSectionPlanetMap makes the as-cast null, so the
                // next read searches again.
                if (_planetMapUI == null && UIMgr.GameHUD != null)
                {
                    // the planet map section of the HUD's facility management window (spawned on first use)
                    _planetMapUI = UIMgr.GameHUD.UIFacilityManagement.GetSectionWindowPanel("planet_map") as UIFacManagerSectionPlanetMap;
                }
                // Null while UIMgr has no GameHUD or the section lookup has not produced a panel
                // of this type.
                return _planetMapUI;
            }
        }
    }
}
