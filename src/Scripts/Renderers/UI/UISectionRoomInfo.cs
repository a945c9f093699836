/*
 * Shows the state of the room held by the section's CRoomInfo data. A room with no floor gets a
 * warning, a room whose construction is unfinished gets a different warning, and any other room
 * gets decor, lighting and efficiency rows with tooltips. The section listens to the room's
 * data-changed callback. While a warning is shown, any change triggers a full Refresh so the
 * layout can switch; otherwise only the score texts are rewritten. Refresh unsubscribes and drops
 * the cached room info so the next Build binds again from the data object.
 */
using UnityEngine;

public class UISectionRoomInfo : UISectionContainer
{
    CRoomInfo _roomInfo;
    UISectionItemIconText _warnNotDefined;
    UISectionItemIconText _warnNotConstructed;

    UISectionItemIconText _decorScore;
    UISectionItemIconText _lightScore;
    UISectionItemIconText _efficiencyScore;

    public UISectionRoomInfo() {}

    public override void Build()
    {
        base.Build();

        // The subscription is made only while binding; Refresh and Destroy remove it, so one
        // binding holds one handler.
        if (_roomInfo == null) {
            _roomInfo = _dataObject as CRoomInfo;
            _roomInfo.Room.CBDataChanged += OnRoomDataChanged;
        }

        // The floor check comes first, so a room without a floor shows only the no-floor warning
        // even if it is also unfinished.
        if (_roomInfo.Room.Floor == null) {
            _warnNotDefined = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            _warnNotDefined.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
            _warnNotDefined.SetDescriptor(ExtString.Translate("uisecroominfo.warnnofloor.label"));
        }
        else if (!_roomInfo.Room.FinishedConstruction) {
            _warnNotConstructed  = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            _warnNotConstructed.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
            _warnNotConstructed.SetDescriptor(ExtString.Translate("uisecroominfo.warnnotconstructed.label"));
        }
        else {
            _decorScore = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            _decorScore.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("StructCat", "IconCatFurniture"));
            _decorScore.TooltipData.Type = ToolTipType.WordWrap;

            _lightScore = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            _lightScore.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSun"));
            _lightScore.TooltipData.Type = ToolTipType.WordWrap;

            _efficiencyScore = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            _efficiencyScore.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconEfficiency"));
            _efficiencyScore.TooltipData.Type = ToolTipType.WordWrap;
            
            UpdateInfo();
        }
        
    }

    public override void Destroy()
    {
        if (_roomInfo != null && _roomInfo.Room != null) {
            _roomInfo.Room.CBDataChanged -= OnRoomDataChanged;
        }
    }

    public override void Refresh()
    {
        if (_roomInfo != null && _roomInfo.Room != null) {
            _roomInfo.Room.CBDataChanged -= OnRoomDataChanged;
        }
        // Clearing _roomInfo makes the next Build read the data object and subscribe again. The
        // warning fields are nulled so the change handler does not act on warnings from the old
        // layout.
        _roomInfo = null;
        _warnNotDefined = null;
        _warnNotConstructed = null;
        base.Refresh();
    }

    private void OnRoomDataChanged(GDRoom room)
    {
        // A non-null warning field means a warning layout is showing, which only a rebuild can
        // replace with the score rows.
        if (_warnNotDefined != null || _warnNotConstructed != null) {
            Refresh();
        }
        else {
            UpdateInfo();
        }
    }

    /// <summary>
    /// Writes to the score items created in the last branch of Build. Only the decor tooltip
    /// carries a value (DecorAverage); the lighting and efficiency tooltips are fixed text.
    /// </summary>
    void UpdateInfo()
    {
        _decorScore.SetDescriptor(ExtString.Translate("uisecroominfo.decor.label", _roomInfo.Room.DecorLevelName));
        _decorScore.TooltipData.Text = ExtString.Translate( "uisecroominfo.decor.tt", _roomInfo.Room.DecorAverage);

        _lightScore.SetDescriptor(ExtString.Translate("uisecroominfo.lighting.label", _roomInfo.Room.LightLevel));
        _lightScore.TooltipData.Text = ExtString.Translate("uisecroominfo.lighting.tt");

        _efficiencyScore.SetDescriptor(ExtString.Translate("uisecroominfo.efficiency.label", _roomInfo.Room.Efficiency));
        _efficiencyScore.TooltipData.Text = ExtString.Translate("uisecroominfo.efficiency.tt");
    }
}
