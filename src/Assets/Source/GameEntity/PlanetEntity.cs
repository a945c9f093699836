/*
 * An entity that stands on a hex tile of the planet map. It keeps its active tile, reveals tiles
 * around it by vision range when it is placed or moves, and shows a hover icon while visible. It
 * saves its position, id and enabled state, and on load rebuilds the active tile from the stored
 * position and registers itself with the world manager. Revealing tiles needs GameWorld mode:
 * placement in any other mode waits for the mode-change callback.
 */
using System;
using System.Xml;
using System.Linq;
using UnityEngine;

public class PlanetEntity : GameEntity
{
    protected PlanetMapTile _activeTile;
    /// <summary>
    /// Below 0, nothing is revealed. At 0, only the active tile is revealed. Above 0, every tile
    /// within that range is revealed.
    /// </summary>
    protected int           _visionRange;
    protected bool          _hoverIconFade;
    protected bool          _hideUntilActiveTileExplored;

    /// <summary>
    /// Raised after exploration is updated, with the new active tile.
    /// </summary>
    public Action<PlanetEntity, PlanetMapTile> CBActiveTileChanged;

    public PlanetEntity()
    {
        _visionRange                = 0;
        _hoverIconFade              = true;
        _hideUntilActiveTileExplored= false;
    }

    #region Base GameData Methods

    public override void OnLoaded()
    {
        base.OnLoaded();
        if (HasPropertyValue("vision_range")) _visionRange = this.GetPropertyValue<int>("vision_range");
    }

    public override void OnCreated()
    {
        base.OnCreated();
    }

    #endregion

    #region Base GameEntity Methods

    public virtual void PlaceEntity(PlanetMapTile t, bool updateVisuals = true)
    {
        if ( t == null )
        {
            Debug.LogError(this + " :: Error Placing Entity. Planet Map Tile is null!");
            return;
        }
        _activeTile = t;
        t.PlaceEntity(this, updateVisuals);
        // Outside GameWorld mode the reveal is deferred: the else branch on the next line
        // subscribes OnGameModeChanged, which stays subscribed until Destroy.
        if (MF.Core.GM.GameMgr.Mode == GameMode.GameWorld) UpdateExploredTiles(_transform.Position); else
        MF.Core.GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
        if (CBEntityPlaced != null) CBEntityPlaced(this);
    }

    public override void Destroy()
    {
        base.Destroy();

        // Removes the mode-change handler that PlaceEntity may have added, so a destroyed entity
        // never reveals tiles.
        MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;

        MF.Core.GM.PlanetMapUI.RemoveEntityHoverIcon(this, "ui_ehi_poiunknown");
    }

    public virtual void OnActiveTileExplored()
    {

    }

    public override void Show()
    {
        base.Show();

        if (HasValidSpriteIcon) MF.Core.GM.PlanetMapUI.AddEntityHoverIcon(this, "ui_ehi_poiunknown", SpriteIcon);
    }

    public override void Hide()
    {
        base.Hide();

        if (HasValidSpriteIcon) MF.Core.GM.PlanetMapUI.RemoveEntityHoverIcon(this, "ui_ehi_poiunknown");
    }

    private void OnGameModeChanged(GameMode mode)
    {
        if (mode == GameMode.GameWorld) UpdateExploredTiles(_transform.Position);
    }

    public PlanetMapTile    ActiveTile      { get { return _activeTile; } }
    public virtual int      VisionRange     { get { return _visionRange; } }
    public bool             HoverIconFade   { get { return _hoverIconFade; } }

    public virtual void OnActiveTileChanged() {}

    public virtual PlanetMapTile ClosestTraversableTileFrom(PlanetMapTile fromTile, ESurfaceUnit traversalEntity)
    {
        if (ActiveTile == null) return null;
        if (traversalEntity == null)
        {
            // With no unit, a neighbour qualifies if the planet-surface graph has a path from it
            // to fromTile. Qualifying tiles are ordered by distance to fromTile. null is returned
            // when no neighbour qualifies.
            return ActiveTile.Neighbors.Where(n => n != null && CNavAgent.IsPathPossible(n.WorldCoords3, fromTile.WorldCoords3, GLookup.AI_GRAPHINDEX_PLANETSURFACE)).OrderBy(n => n.DistanceTo(fromTile)).FirstOrDefault();
        }     
        // With a unit, its own nav agent decides whether each neighbour can be reached.
        return ActiveTile.Neighbors.Where(n => n != null && traversalEntity.NavAgent.IsPathPossible(n.WorldCoords3)).OrderBy(n => n.DistanceTo(fromTile)).FirstOrDefault();
    }     

    public Vector3 ClosestInteractionPoint(PlanetMapTile fromTile, ESurfaceUnit traversalEntity)
    {
        PlanetMapTile closestTraversableTile = ClosestTraversableTileFrom(fromTile, traversalEntity);
        if ( closestTraversableTile == null ) return ExtVector3.InvalidGridPos();
        // The point is halfway between the chosen neighbour and this entity's tile: neighbour
        // (0,0,0) and active tile (2,0,0) give (1,0,0).
        Vector3 orientationPos = ActiveTile.WorldCoords3 - closestTraversableTile.WorldCoords3;
        orientationPos        *= 0.5f;
        return closestTraversableTile.WorldCoords3 + orientationPos;
    }
    #endregion

    #region Visuals

    public override bool UpdateVisuals()
    {
        // Hidden or destroyed entities build no graphic and report false.
        if (_hidden || _destroyed) return false;    

        // The link sum picks which model variant the graphic returns. It is 0 when there is no
        // active tile.
        int linkSum = _activeTile == null ? 0 : GenUtil.GetLinkSum(this, _activeTile, _graphic.ConnectType);

        GameObject instance = _graphic.GetInstance(NumUtil.LinkSumOrder[linkSum]);
        _gameObject.SetGameObject(instance);
        _gameObject.SetMaterialHighlight(false);
        _gameObject.SetLayer(GLookup.CAMERA_LAYER_PLANET);
        if (_graphic.ModelScale != 1)
        {
            _transform.Scale = Vector3.one * _graphic.ModelScale;
        }
        _gameObject.SetTransform(_transform);
        // Position changes drive tile tracking and exploration through OnPositionChanged.
        _transform.CBPositionChanged += OnPositionChanged;

        if (HasValidSpriteIcon) MF.Core.GM.PlanetMapUI.AddEntityHoverIcon(this, "ui_ehi_poiunknown", SpriteIcon);

        if (_updateVisualsCB != null) _updateVisualsCB.Invoke(this);
        return true;
    }

    #endregion

    private void OnPositionChanged(CTransform transform, Vector3 pos)
    {
        // Build blueprints are skipped: they move without changing their tile or revealing
        // anything. Exploration runs only when the tile actually changes.
        if ( !_isBuildBlueprint)
        {
            PlanetMapTile newTile = MF.Core.GM.PlanetMap.GetTileAtWorldPos(pos);
            if (_activeTile != newTile)
            {
                _activeTile = newTile;
                UpdateExploredTiles(pos);
            }   
        }
    }

    private void UpdateExploredTiles(Vector3 pos)
    {       
        // A negative range returns early, so OnActiveTileChanged and CBActiveTileChanged do not
        // fire either.
        if ( VisionRange < 0 )
        {
            return;
        }
        else if ( VisionRange == 0 )
        {
            MF.Core.GM.PlanetMap.SetTileExplored(_activeTile);
        }
        else
        {
            var tilesInRange = MF.Core.GM.PlanetMap.GetTilesInRange(_activeTile, VisionRange);
            foreach (var tile in tilesInRange) MF.Core.GM.PlanetMap.SetTileExplored(tile);
        }

        OnActiveTileChanged();
        if (CBActiveTileChanged != null) CBActiveTileChanged(this, _activeTile);
    }

    #region SaveGame

    public override void OnSaveGame(XmlWriter writer)
    {
        writer.WriteStartElement("pe");
        writer.WriteAttributeString("id", _name);
        writer.WriteAttributeString("iid", InstanceID.ToString());
        writer.WriteElementString("px", _transform.Position.x.ToString());
        // The world z coordinate is stored under "py", and OnLoadGame reads it back into z.
        writer.WriteElementString("py", _transform.Position.z.ToString());
        // Only a disabled state is written, so a missing element means enabled.
        if (!Enabled) writer.WriteElementString("enabled", Enabled.ToString());
        // Component elements are nested inside "pe" before it is closed.
        foreach (var component in Components) component.OnSaveGame(writer);
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        XmlElement element = node as XmlElement;
        XmlNode px = element.SelectSingleNode("px");
        XmlNode pz = element.SelectSingleNode("py");
        // Height is always restored as 0. float.Parse uses the current culture, matching the
        // ToString used when saving.
        var pos = new Vector3(float.Parse(px.InnerXml), 0, float.Parse(pz.InnerXml));
        SetPosition(pos, false);
        _gameObject.SetTransform(_transform);

        // tile
        var pt = HexCoords.FromPosition(pos);
        var ct = HexCoords.ToArrayIndex(pt);
        // The tile is rebuilt from the position, converted to hex coordinates and then to rounded
        // array indices, rather than stored.
        _activeTile = MF.Core.GM.PlanetMap.GetTile(Mathf.RoundToInt(ct.x), Mathf.RoundToInt(ct.y));

        // enabled
        bool enabled = true;
        // Enabled is assigned only when XmlNodeBoolValue returns true, so otherwise the current
        // value stays.
        if (XmlUtil.XmlNodeBoolValue(element, "enabled", out enabled)) Enabled = enabled;

        // attach facility to world
        WorldManager wm = Singleton<GameManager>.Instance.WorldMgr;
            wm.AddFacilityEntity(this);
        
        // The entity is registered with the world before this check, but a destroyed entity loads
        // no components.
        if (_destroyed) return;

        LoadComponents(element);
    }

    #endregion
}
