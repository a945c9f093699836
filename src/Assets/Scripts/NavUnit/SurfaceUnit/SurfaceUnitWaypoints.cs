/*
 * Lets a surface unit hold a set of waypoint tiles, each mapped to an action callback, and lets
 * the player edit that set by clicking map tiles. StartSelectionMode subscribes to map click,
 * hover and mouse events. Clicks toggle tiles in Waypoints, and hovering adds a provisional last
 * point. Each change rebuilds the NavPathPreview from the unit's tile, the waypoints and the
 * hovered tile, and the preview reports its length back through OnPreviewPathComplete into
 * TotalDistance. A right click or the parent's deselection ends selection mode, removes the
 * subscriptions and hands Waypoints to CBSelectionFinished.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Linq;

internal class CSurfaceUnitWaypoints : EntityComponent
{
    /// <summary>
    /// True between StartSelectionMode and FinishSelection; OnRemovedFromEntity and
    /// OnParentDeselected check it to know whether the shared map and mouse subscriptions are still
    /// live.
    /// </summary>
    private bool _selectionMode;

    private CNavAgent _nav;
    private CSurfaceTileHighlighter _selectionHighlight;
    private NavPathPreview _pathPreview;
    private ESurfaceUnit _surfaceUnit;

    /// <summary>
    /// Decides which tiles can be clicked or hovered as targets; replaced at the start of each
    /// selection session.
    /// </summary>
    private Func<PlanetMapTile, bool> _tileFilterFunc;
    /// <summary>
    /// Stored as the value of every waypoint added by a click in the current session.
    /// </summary>
    private Func<PlanetMapTile, bool> _tileActionFunc;

    private bool _includeStartPosition;

    /// <summary>
    /// Hovered tile that passes the filter, is not already a waypoint and is reachable; it becomes
    /// the final preview point and is reset on every hover change.
    /// </summary>
    private PlanetMapTile _tileUnderMouseForPreview;
    /// <summary>
    /// Zero or less means no limit; see OnMapTileClicked for how the limit is enforced.
    /// </summary>
    private int _maxSelectionCount;

    public Action<CSurfaceUnitWaypoints> CBSelectedChanged;

    public Action<CSurfaceUnitWaypoints> CBTotalDistanceChanged;

    public Action<Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>>> CBSelectionFinished;

    /// <summary>
    /// Keys are the chosen tiles; the preview and the save both walk them in the dictionary's
    /// enumeration order, so that order is the route order.
    /// </summary>
    public Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>> Waypoints { get; private set; }

    /// <summary>
    /// Length of the last generated preview path; set to 0 when selection starts or when fewer than
    /// two points exist.
    /// </summary>
    public float TotalDistance { get; private set; }


    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();        
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        _surfaceUnit = _parent as ESurfaceUnit;
        _nav = _parent.FindComponent<CNavAgent>();
        _pathPreview = new NavPathPreview(_nav, NavPathPreview.EPathPreviewDisplayType.Directional);
        Waypoints = new Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>>();
        _selectionMode = false;

        ParentAsEntity.CBSelected += OnParentSelected;
        ParentAsEntity.CBDeselected += OnParentDeselected;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        // Selection is still active, so FinishSelection never ran; the shared UI and mouse
        // handlers are removed here, without firing CBSelectionFinished.
        if (_selectionMode)
        {
            _selectionMode = false;
            MF.Core.GM.PlanetMapUI.CBMapTileClicked -= OnMapTileClicked;
            MF.Core.GM.PlanetMapUI.CBHoverTileChanged -= OnMapHoverTileChanged;
            MF.Core.GM.MouseController.CBMouseClick -= OnMouseClick;
        }
        if (_pathPreview != null)
        {
            _pathPreview.Destroy();
            _pathPreview = null;
        }
        
        // Listeners are dropped so that outside code keeps no link to a detached component.
        CBSelectedChanged = null;
        CBTotalDistanceChanged = null;
        CBSelectionFinished = null;

        // The component has already left this parent, so the handlers are removed from the old
        // parent that is passed in.
        GameEntity old = OldParent as GameEntity;
        if (old != null)
        {
            old.CBSelected -= OnParentSelected;
            old.CBDeselected -= OnParentDeselected;
        }
    }

    private void OnParentSelected(GameEntity parent)
    {
        _pathPreview.Show();
        UpdatePathPreview(false);
    }

    private void OnParentDeselected(GameEntity parent)
    {
        _pathPreview.Hide();
        // Deselecting the unit also ends an active selection, which fires CBSelectionFinished with
        // the current waypoints.
        if (_selectionMode)
        {
            FinishSelection();
        }
    }

    /// <summary>
    /// Copies the given entries into the existing dictionary instead of keeping the caller's
    /// instance; null is ignored and the preview is not regenerated.
    /// </summary>
    public void SetWaypoints(Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>> waypoints)
    {
        if (waypoints == null)
        {
            return;
        }

        Waypoints.Clear();
        foreach (KeyValuePair<PlanetMapTile, Func<PlanetMapTile, bool>> kvp in waypoints)
        {
            Waypoints.Add(kvp.Key, kvp.Value);
        }

    }


    public void RemoveWaypoint(PlanetMapTile tile)
    {
        Waypoints.Remove(tile);
        // Regenerates only while the preview is shown; a hidden preview is rebuilt when the parent
        // is next selected.
        if (_pathPreview.IsVisible())
        {
            UpdatePathPreview(false);
        }
    }

    public void ClearWaypoints()
    {
        Waypoints.Clear();
        UpdatePathPreview(false);
    }

    /// <summary>
    /// Existing waypoints are kept, so a new session edits or extends the current set.
    /// </summary>
    public void StartSelectionMode(bool includeStartPosition, Func<PlanetMapTile, bool> tileFilterFunc,
        Func<PlanetMapTile, bool> tileActionFunc, int maxSelectionCount = 0)
    {
        _selectionMode = true;

        if (Waypoints == null)
        {
            Waypoints = new Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>>();
        }

        TotalDistance = 0;

        _maxSelectionCount = maxSelectionCount;

        _includeStartPosition = includeStartPosition;
        _tileFilterFunc = tileFilterFunc;
        _tileActionFunc = tileActionFunc;

        // A new CSurfaceTileHighlighter is added for each session, and
        // UpdateSelectionTileHighlight below makes it show the kept waypoints at once.
        _selectionHighlight = _parent.AddComponent(new CSurfaceTileHighlighter(), true) as CSurfaceTileHighlighter;

        MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.Normal);

        MF.Core.GM.PlanetMapUI.CBMapTileClicked += OnMapTileClicked;
        MF.Core.GM.PlanetMapUI.CBHoverTileChanged += OnMapHoverTileChanged;

        MF.Core.GM.MouseController.CBMouseClick += OnMouseClick;

        UpdateSelectionTileHighlight();
        UpdatePathPreview(_includeStartPosition);
    }

    private void FinishSelection()
    {
        _selectionMode = false;
        _selectionHighlight.ClearHighlightTiles();

        MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.Normal);

        MF.Core.GM.PlanetMapUI.CBMapTileClicked -= OnMapTileClicked;
        MF.Core.GM.PlanetMapUI.CBHoverTileChanged -= OnMapHoverTileChanged;
        MF.Core.GM.MouseController.CBMouseClick -= OnMouseClick;

        _pathPreview.Hide();

        // Listeners receive the live Waypoints dictionary, not a copy.
        if (CBSelectionFinished != null)
        {
            CBSelectionFinished(Waypoints);
        }
    }

    private void OnMouseClick(MouseController.EMouseButton btn)
    {
        if (_selectionMode && btn == MouseController.EMouseButton.Right)
        {
            FinishSelection();
        }
    }

    private void OnMapHoverTileChanged(PlanetMapTile tile)
    {
        _tileUnderMouseForPreview = null;
        
        if (tile == null)
        {
            MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.Normal);
            UpdatePathPreview(_includeStartPosition);
            return;
        }

        // A null filter leaves the cursor normal and never sets a hover preview tile, while
        // OnMapTileClicked accepts every tile when the filter is null.
        if (_tileFilterFunc != null && _tileFilterFunc(tile))
        {
            MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.MoveTo);
            // Existing waypoints and unreachable tiles still show the MoveTo cursor but add no
            // preview point.
            if (!Waypoints.ContainsKey(tile) && _nav.IsPathPossible(tile.WorldCoords3, false))
            {
                _tileUnderMouseForPreview = tile;
            }
        }
        else
        {
            MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.Normal);
        }

        UpdatePathPreview(_includeStartPosition);
    }

    /// <summary>
    /// An acceptable, reachable tile is toggled: an absent tile is added with _tileActionFunc, and
    /// a present one is removed.
    /// </summary>
    private void OnMapTileClicked(PlanetMapTile tile)
    {
        if (_tileFilterFunc != null && !_tileFilterFunc(tile))
        {
            return;
        }
        
        if (!_nav.IsPathPossible(tile.WorldCoords3, false))
        {
            return;
        }

        if (!Waypoints.ContainsKey(tile))
        {
            if (_maxSelectionCount > 0)
            {
                // At the limit, the entry at index _maxSelectionCount - 1 in enumeration order is
                // dropped before the add. Example: with a limit of 3 and A, B and C stored,
                // clicking D removes the element at index 2 and then adds D, so the count stays at
                // 3.
                if (Waypoints.Count >= _maxSelectionCount)
                {
                    Waypoints.Remove(Waypoints.ElementAt( _maxSelectionCount -1).Key);
                }
            }
            Waypoints.Add(tile, _tileActionFunc);
            // A single-pick session ends on the first new tile, so the highlight refresh and
            // CBSelectedChanged below are skipped; CBSelectionFinished reports the pick.
            if (_maxSelectionCount == 1)
            {
                FinishSelection();
                return;
            }
        }
        else
        {
            Waypoints.Remove(tile);
        }

        UpdateSelectionTileHighlight();
        UpdatePathPreview(_includeStartPosition);

        if (CBSelectedChanged != null)
        {
            CBSelectedChanged(this);
        }
    }

    private void UpdateSelectionTileHighlight()
    {
        _selectionHighlight.ClearHighlightTiles();
        foreach (PlanetMapTile t in Waypoints.Keys)
        {
            _selectionHighlight.AddHighlightTile(t);
        }
    }

    /// <summary>
    /// Whether the unit's own tile is included is read from the _includeStartPosition field.
    /// </summary>
    private void UpdatePathPreview(bool includeStartingPosition)
    {

        // Because && binds tighter than ||, this clears the preview when Waypoints is null, or
        // when it is empty and a preview exists, even if a tile is hovered.
        if (Waypoints == null || Waypoints.Count == 0 && _pathPreview != null)
        {
            _pathPreview.Generate(null, NavPathPreview.EPathPreviewDisplayType.Directional, null);
            return;
        }

        // Layout: the optional unit tile at index 0, the waypoints from startIndex, and the
        // hovered tile in the last slot. Example: start included, two waypoints and a hovered tile
        // give count 4 and [unit tile, w0, w1, hovered].
        int startIndex = 0;
        int count = Waypoints.Count;
        if (_tileUnderMouseForPreview != null)
        {
            count++;
        }
        if (_includeStartPosition)
        {
            count++;
            startIndex = 1;
        }

        // A single point cannot form a path, for example one waypoint with no start position and
        // no hover; the preview is cleared and a distance of 0 is reported.
        if (count < 2)
        {
            _pathPreview.Generate(null, NavPathPreview.EPathPreviewDisplayType.Directional, null);
            TotalDistance = 0;
            if (CBTotalDistanceChanged != null)
            {
                CBTotalDistanceChanged(this);
            }
            return;
        }

        Vector3[] waypoints = new Vector3[count];

        if (_includeStartPosition)
        {
            waypoints[0] = _surfaceUnit.ActiveTile.WorldCoords3;
        }

        for (int i = 0; i < Waypoints.Count; i++)
        {
            waypoints[i + startIndex] = Waypoints.ElementAt(i).Key.WorldCoords3;
        }
        if (_tileUnderMouseForPreview != null)
        {
            waypoints[waypoints.Length - 1] = _tileUnderMouseForPreview.WorldCoords3;
        }
        
        _pathPreview.Generate(waypoints, NavPathPreview.EPathPreviewDisplayType.Directional,OnPreviewPathComplete);
    }

    private void OnPreviewPathComplete(NavPathPreview p)
    {
        // CBTotalDistanceChanged fires only when the reported length differs from the stored one.
        if (TotalDistance != p.TotalDistance)
        {
            TotalDistance = p.TotalDistance;
            if (CBTotalDistanceChanged != null)
            {
                CBTotalDistanceChanged(this);
            }
        }
    }

    /// <summary>
    /// Only tile coordinates are saved, as "X/Y" text in swp elements; the action callbacks are not
    /// written.
    /// </summary>
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);

        foreach (var wpkvp in Waypoints.Keys)
        {
            writer.WriteElementString("swp", wpkvp.X + "/" + wpkvp.Y);
        }
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;
        Waypoints.Clear();

        // Waypoints come back in file order with null actions.
        XmlNodeList tileIndeces = element.SelectNodes("descendant::swp");
        foreach (XmlNode t in tileIndeces)
        {   
            string[] split = t.InnerXml.Trim().Split('/');
            
            // Entries without a slash are logged and skipped; non-numeric parts make int.Parse
            // throw, and a repeated tile makes Add throw.
            if (split.Length < 2)
            {
                Debug.LogError(this + " :: Error Loading Waypoint Tile Indeces From Save File. Length Mismatch");
                continue;
            }
            
            int xIndex = int.Parse(split[0]);
            int yIndex = int.Parse(split[1]);
            Waypoints.Add(MF.Core.GM.PlanetMap.GetTile(xIndex, yIndex), null);
        }
    }
}
