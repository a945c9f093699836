
/// <summary>
/// debug options container
/// </summary>
[UITabID("tab_debug_info")]
public class UISectionDbg_Info : UISectionContainer
{
    /// <summary>
    /// These time labels are all rewritten together whenever the time manager reports a change in
    /// day seconds.
    /// </summary>
    UISectionItemText _totalTimeSeconds; // total seconds in game
    UISectionItemText _totalTimeSecondsRaw; // total seconds in game
    UISectionItemText _timeSinceGameLoaded;

    // mouse
    UISectionItemText _mousePos3DLabel;

    // -- Functions ---

    // ------------------------------------------------------
    // constructor
    public UISectionDbg_Info() : base()
    {
    }

    // ------------------------------------------------------
    public override void Build()
    {
        base.Build();

        // build the ui
        MF.Core.GM.TimeMgr.CBDaySecondsChanged += OnDaySecondsChanged;
        // Both callbacks subscribed here drive the labels. Destroy removes them, so each Build
        // must be paired with a Destroy to avoid duplicate updates.
        MF.Core.GM.MouseController.CBMousePositionChanged += OnMousePositionChanged;

        SetHeader("Info");

        UISectionItemButton killColoBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        killColoBtn.SetDescriptor($"Kill Colonists");
        // The button calls Die with the reason "Debug" on every colonist in the colonist manager's
        // list.
        killColoBtn.OnButtonClick += (btn) =>
        {
            foreach (GDColonist colo in MF.Core.GM.ColonistMgr.Colonists)
            {
                colo.Die("Debug");
            }
        };

        // These labels start empty and are filled only by the first matching callback after Build.
        _totalTimeSeconds = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _totalTimeSecondsRaw = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _timeSinceGameLoaded = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;

        _mousePos3DLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
    }

    private void OnMousePositionChanged(UnityEngine.Vector3 mousePos3D)
    {
        _mousePos3DLabel.SetDescriptor($"Mouse Pos: {mousePos3D.ToString()}");
    }

    private void OnDaySecondsChanged(float daySeconds)
    {
        // Each value is shown with one decimal place; for example, 12.345 seconds displays as
        // 12.3.
        _totalTimeSeconds.SetDescriptor($"Total Seconds: {MF.Core.GM.TimeMgr.TotalTimeSeconds:0.0}");
        _totalTimeSecondsRaw.SetDescriptor($"Total Seconds Raw: {MF.Core.GM.TimeMgr.TotalTimeSecondsRaw:0.0}");
        _timeSinceGameLoaded.SetDescriptor($"Time Since Game Load: {MF.Core.GM.TimeMgr.TimeSinceGameLoaded:0.0}");
    }

    public override void Destroy()
    {
        base.Destroy();
        MF.Core.GM.TimeMgr.CBDaySecondsChanged -= OnDaySecondsChanged;
        MF.Core.GM.MouseController.CBMousePositionChanged -= OnMousePositionChanged;
    }
}
