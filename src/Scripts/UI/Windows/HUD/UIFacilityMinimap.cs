/*
 * Keeps the HUD minimap and the day and time readout in step with the game managers. Start
 * subscribes to game-mode, time and exploration events. The first switch into GameWorld mode
 * unsubscribes the mode handler and runs Init once, which binds the minimap to the facility camera
 * and the facility's minimap texture. After that, exploration events only redraw the texture, and
 * time events rewrite the day text, time text and time-of-day icon.
 */
using UnityEngine;
using GM = MF.Core.GM;
using UnityEngine.UI;

public class UIFacilityMinimap : MonoBehaviour
{
    public UIMiniMap MiniMap;

    [Header("Time Display")]
    public UnityEngine.UI.Text DayText;
    public UnityEngine.UI.Text TimeText;
    public UnityEngine.UI.Image TimeOfDayIcon;

    void Start()
    {
        GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
        GM.TimeMgr.CBDaySecondsChanged += OnDaySecondsChanged;
        GM.TimeMgr.CBTimeOfDayTypeChanged += OnTimeOfDayTypeChanged;
        GM.WorldMgr.OnExploreAllCells += OnExploreAllCells;
    }
    void OnDestroy()
    {
        GM.TimeMgr.CBDaySecondsChanged -= OnDaySecondsChanged;
        GM.TimeMgr.CBTimeOfDayTypeChanged -= OnTimeOfDayTypeChanged;
        GM.WorldMgr.OnExploreAllCells -= OnExploreAllCells;
    }
    /// <summary>
    /// The handler removes itself before Init, so later switches back into GameWorld do not bind
    /// the minimap again.
    /// </summary>
    void OnGameModeChanged(GameMode mode)
    {
        if (mode == GameMode.GameWorld)
        {
            GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
            Init();
        }
    }
    void OnExploreAllCells(WorldManager obj)
    {
        MiniMap.RefreshTexture();
    }
    /// <summary>
    /// Hands the minimap the facility camera, the facility's minimap texture and its width and
    /// height from Size.x and Size.y, then redraws the texture at once so the map shows current
    /// data immediately.
    /// </summary>
    void Init()
    {
        MiniMap.SetData(GM.FacilityCamera.MainCamera, GM.WorldMgr.GetFacility().MiniMapTexture, GM.WorldMgr.GetFacility().Size.x, GM.WorldMgr.GetFacility().Size.y);
        MiniMap.RefreshTexture();
        TimeOfDayIcon.sprite = GM.TimeMgr.GetTimeOfDayIcon();
    }
    void OnDaySecondsChanged(float seconds)
    {
        if (TimeText == null) return;
        // CurrentDay is shown plus one, so day index 0 is displayed as day 1.
        DayText.text = ExtString.Translate("uihud.timeofday.text", Singleton<GameManager>.Instance.TimeMgr.CurrentDay + 1);
        TimeText.text = Singleton<GameManager>.Instance.TimeMgr.CurrentTimeOfDayStr;
    }
    void OnTimeOfDayTypeChanged(ETimeOfDayType timeOfDayType)
    {
        TimeOfDayIcon.sprite = GM.TimeMgr.GetTimeOfDayIcon();
    }
    bool _dragging;
    Vector2 _startDragPos;
    Vector3 _startMinimapPos;

    Vector2 localRectCoords;
}
