/*
 * Builds the expedition's POI section: one icon row per chosen POI tile (or a "none" text), a
 * distance row and a select button. The button puts the section into selection mode by hooking the
 * planet map UI's tile-click and hover callbacks and the mouse controller's click callback. Tile
 * clicks toggle entries in _selectedTiles, whose order drives TotalDistance, TravelTime and
 * Waypoints. A right click unhooks everything in FinishSelection, refreshes the section and raises
 * CBSelectFinished, and Destroy also calls FinishSelection so no handler outlives the section.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The points of interest an expedition will visit, in order. Its button starts picking them on the planet map
/// (click a tile holding a POI to add or remove it, right click to finish); the section gives the travel
/// distance from the facility through every POI and the travel time at the expedition vehicle's speed.
/// </summary>
public class UISectionPOIList : UISectionContainer
{
    GDVehicle _vehicle;
    /// <summary>
    /// Visiting order is the order of clicking; toggling keeps each tile in the list at most once.
    /// </summary>
    List<PlanetMapTile> _selectedTiles = new List<PlanetMapTile>();
    /// <summary>
    /// True from the button click until FinishSelection. It blocks a second subscription and makes
    /// FinishSelection safe to call again.
    /// </summary>
    bool _selecting;

    public Action<UISectionPOIList> CBSelectStarted;
    public Action<UISectionPOIList> CBSelectFinished;

    public UISectionPOIList() { }

    public override void Build()
    {
        base.Build();

        if (_selectedTiles.Count == 0)
        {
            _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(ExtString.Translate("uigen.none"));
        }
        else
        {
            foreach (PlanetMapTile tile in _selectedTiles)
            {
                // A tile whose POI is gone is left out of the list here but still counts in
                // TotalDistance and Waypoints.
                ESurfacePOI poi = FindPOI(tile);
                if (poi == null)
                {
                    continue;
                }

                UISectionItemIconText poiLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                poiLabel.SetLeftIcon(poi.SpriteIcon);
                poiLabel.HideRightcon();
                poiLabel.SetDescriptor(poi.DisplayName);
                poiLabel.TooltipData.Type = ToolTipType.WordWrap;
                poiLabel.TooltipData.Text = poi.TooltipText;
            }
        }

        UISectionItemIconText distanceLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        distanceLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWorld"));
        distanceLabel.HideRightcon();
        distanceLabel.SetDescriptor(SelectInfoText());

        UISectionItemButton selectBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        selectBtn.SetDescriptor(ExtString.Translate("uisecselectpois.select.btn"));
        selectBtn.OnButtonClick += OnSelectButtonClicked;
    }

    public void SetVehicleData(GDVehicle vehicle)
    {
        // Only TravelTime reads this; a null vehicle makes TravelTime 0.
        _vehicle = vehicle;
    }

    /// <summary>
    /// Distance from the facility through every chosen POI, in planet map units.
    /// </summary>
    public float TotalDistance
    {
        get
        {
            if (_selectedTiles.Count == 0 || MF.Core.GM.PlanetMap == null || MF.Core.GM.PlanetMap.FacilityTile == null)
            {
                return 0f;
            }

            float distance = 0f;
            // The distance is a polyline starting at the facility. For example, facility (0,0,0),
            // then tiles (3,0,4) and (3,0,10) gives 5 + 6 = 11.
            Vector3 previous = MF.Core.GM.PlanetMap.FacilityTile.WorldCoords3;
            foreach (PlanetMapTile tile in _selectedTiles)
            {
                distance += Vector3.Distance(previous, tile.WorldCoords3);
                previous = tile.WorldCoords3;
            }
            return distance;
        }
    }

    /// <summary>
    /// Real seconds the vehicle takes to travel TotalDistance.
    /// </summary>
    public float TravelTime
    {
        get
        {
            if (_vehicle == null || _vehicle.Speed <= 0f)
            {
                return 0f;
            }
            // For example, 11 map units at a speed of 2 gives 5.5.
            return TotalDistance / _vehicle.Speed;
        }
    }

    /// <summary>
    /// The chosen POI tiles in visiting order, each explored on arrival.
    /// </summary>
    public Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>> Waypoints
    {
        get
        {
            Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>> waypoints = new Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>>();
            foreach (PlanetMapTile tile in _selectedTiles)
            {
                // Each waypoint's predicate accepts any tile. Add would throw on a duplicate key,
                // which the toggle in OnMapTileClicked prevents.
                waypoints.Add(tile, t => true);
            }
            return waypoints;
        }
    }

    void OnSelectButtonClicked(UISectionItemButton btn)
    {
        // The early return keeps the handlers from being attached twice while a selection is
        // running.
        if (_selecting || MF.Core.GM.PlanetMapUI == null)
        {
            return;
        }

        _selecting = true;

        if (CBSelectStarted != null)
        {
            CBSelectStarted(this);
        }

        // These three subscriptions are removed in FinishSelection.
        MF.Core.GM.PlanetMapUI.CBMapTileClicked += OnMapTileClicked;
        MF.Core.GM.PlanetMapUI.CBHoverTileChanged += OnHoverTileChanged;
        MF.Core.GM.MouseController.CBMouseClick += OnMouseClick;
        MF.Core.GM.PlanetMapUI.ShowControlTipInfo(SelectInfoText());
    }

    void OnMapTileClicked(PlanetMapTile tile)
    {
        // Clicks on tiles without a POI are ignored.
        if (tile == null || FindPOI(tile) == null)
        {
            return;
        }

        if (_selectedTiles.Contains(tile))
        {
            _selectedTiles.Remove(tile);
        }
        else
        {
            _selectedTiles.Add(tile);
        }

        // The tip text is recomputed so it shows the distance for the updated list.
        MF.Core.GM.PlanetMapUI.ShowControlTipInfo(SelectInfoText());
    }

    void OnHoverTileChanged(PlanetMapTile tile)
    {
        if (tile != null && FindPOI(tile) != null)
        {
            MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.MoveTo);
        }
        else
        {
            MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.Normal);
        }
    }

    void OnMouseClick(MouseController.EMouseButton btn)
    {
        // Only a right click ends selection; left clicks on tiles arrive through CBMapTileClicked
        // instead.
        if (_selecting && btn == MouseController.EMouseButton.Right)
        {
            // The handlers are detached and _selecting is cleared before CBSelectFinished runs, so
            // a handler may start a new selection.
            FinishSelection();

            Refresh();

            if (CBSelectFinished != null)
            {
                CBSelectFinished(this);
            }
        }
    }

    void FinishSelection()
    {
        // The guard lets Destroy call this whether or not a selection is running.
        if (!_selecting)
        {
            return;
        }
        _selecting = false;

        if (MF.Core.GM.PlanetMapUI != null)
        {
            MF.Core.GM.PlanetMapUI.CBMapTileClicked -= OnMapTileClicked;
            MF.Core.GM.PlanetMapUI.CBHoverTileChanged -= OnHoverTileChanged;
            MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.Normal);
            MF.Core.GM.PlanetMapUI.HideControlTipInfo();
        }

        if (MF.Core.GM.MouseController != null)
        {
            MF.Core.GM.MouseController.CBMouseClick -= OnMouseClick;
        }
    }

    string SelectInfoText()
    {
        // TotalDistance is in planet map units and is converted to a real-world distance string
        // for the label.
        return ExtString.Translate("uisecselectpois.selectinfo.label", NumUtil.SurfaceDistanceToRealWorldStr(TotalDistance));
    }

    ESurfacePOI FindPOI(PlanetMapTile tile)
    {
        // Returns the first POI entity on the tile; other entity types are skipped.
        foreach (PlanetEntity entity in tile.Entities)
        {
            ESurfacePOI poi = entity as ESurfacePOI;
            if (poi != null)
            {
                return poi;
            }
        }
        return null;
    }

    public override void Destroy()
    {
        // Unhooks the map and mouse handlers so they stop calling into a destroyed section.
        FinishSelection();
        CBSelectStarted = null;
        CBSelectFinished = null;
        base.Destroy();
    }
}
