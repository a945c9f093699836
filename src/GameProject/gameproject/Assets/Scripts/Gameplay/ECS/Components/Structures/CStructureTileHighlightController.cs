/*
 * Shows which cells around a structure hold power or water conduits before the structure is
 * placed. On attach it checks the parent's components for electric or water use. If either
 * applies, it sets up a cell highlighter and follows the transform's position changes. Each time
 * the structure enters a new cell, the highlight is rebuilt over its border and footprint; once
 * the entity is placed, the highlighter is removed and position tracking stops. ShouldAddToEntity
 * applies the same tests, so callers can skip entities that need none of this.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CStructureTileHighlightController : EntityComponent
{
    #region Members
    CCellHighlighter _highlighter = null;

    Cell _currentCell = null;

    GameObject _powerHighlightPrefab = null;
    GameObject _waterHighlightPrefab = null;
    GameObject _waterAndPowerHighlightPrefab = null;

    bool _highlightPowerConnections = false;
    bool _highlightWaterConnections = false;
    bool _highlightDecor = false;
    #endregion

    #region Constructor
    public CStructureTileHighlightController() { }

    #endregion

    #region Static
    /// <summary>
    /// An electric consumer, creator or surface connector qualifies, as does a resource generator
    /// or consumer whose type is Water; anything else returns false.
    /// </summary>
    public static bool ShouldAddToEntity(GameEntity e)
    {
        //Any Structure That Consumes Power, Creates, Or Is Like A Generator Or Has A ToSurfaceConnection
        if(e.FindComponent<CElectricConsumer>() != null ||
            e.FindComponent<CElectricCreator>() != null ||
            e.FindComponent<CElectricFacilityToSurfaceConnector>() != null)
        {
            return true;
        }

        CResourceGen resGenComponent = e.FindComponent<CResourceGen>();
        if (resGenComponent != null)
        {
            if (resGenComponent.ResourceType == Enums.EResourceType.Water)
                return true;
        }

        CResourceConsumer resConsumer = e.FindComponent<CResourceConsumer>();
        if (resConsumer != null)
        {
            if (resConsumer.ResourceType == Enums.EResourceType.Water)
                return true;
        }

        return false;
    }
    #endregion

    #region EntityComponent

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
    }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

        //1. Check If We Need To Do Power Connections
        if (_parent.FindComponent<CElectricConsumer>() != null ||
            _parent.FindComponent<CElectricCreator>() != null ||
            _parent.FindComponent<CElectricFacilityToSurfaceConnector>() != null)
        {
            // Uses the same tests as ShouldAddToEntity, split into a power flag and a water flag.
            _highlightPowerConnections = true;
        }
        else
        {
            _highlightPowerConnections = false;
        }
        
        //2. Check If We Need To Do Water Connections
        CResourceGen resGenComponent = _parent.FindComponent<CResourceGen>();
        if (resGenComponent != null)
        {
            if (resGenComponent.ResourceType == Enums.EResourceType.Water)
                _highlightWaterConnections = true;
        }
        // The consumer is checked only when the generator did not already set the water flag.
        if (!_highlightWaterConnections)
        {
            CResourceConsumer resConsumer = _parent.FindComponent<CResourceConsumer>();
            if(resConsumer != null)
            {
                if (resConsumer.ResourceType == Enums.EResourceType.Water)
                    _highlightWaterConnections = true;
            }
        }

        // With neither flag set, no highlighter is created and no events are hooked.
        if (!_highlightWaterConnections && !_highlightPowerConnections)
            return;

        _powerHighlightPrefab = MF.Core.GM.DB.GetResource<GameObject>("Misc/GroundPowerHighlight");
        _waterHighlightPrefab = MF.Core.GM.DB.GetResource<GameObject>("Misc/GroundWaterHighlight");
        _waterAndPowerHighlightPrefab = MF.Core.GM.DB.GetResource<GameObject>("Misc/GroundPowerAndWaterHighlight");

        // An existing highlighter is looked up by this name before a new one is added.
        _highlighter = _parent.FindComponent<CCellHighlighter>("CStructureTileHighlightController_highlight");
        if (_highlighter == null)
        {
            _highlighter = _parent.AddComponent(new CCellHighlighter(), true) as CCellHighlighter;
        }
        
        _highlighter.SetGlobalScale(0.5f);
        _highlighter.SetPrefab(MF.Core.GM.DB.GetResource<GameObject>("Misc/GroundPowerHighlight"));

        // Position updates drive UpdateHighlight, and placement ends them.
        ParentAsEntity.Transform.CBPositionChanged += OnPositionChanged;

        ParentAsEntity.CBEntityPlaced += OnParentEntityPlaced;
    }

    void OnParentEntityPlaced(GameEntity entity)
    {
        // Removing the highlighter and unhooking position changes together end all highlighting
        // once the entity is placed.
        if (_highlighter != null)
            _parent.RemoveComponent(_highlighter);

        ParentAsEntity.Transform.CBPositionChanged -= OnPositionChanged;
    }

    void OnPositionChanged(CTransform transform, Vector3 position)
    {
        Cell newCell = MF.Core.GM.WorldMgr.GetFacility().CellAt(position);
        // Only a change of cell triggers a rebuild, so small moves within one cell cost nothing.
        if(newCell != _currentCell)
        {
            _currentCell = newCell;

            //Update
            UpdateHighlight();
        }
    }

    void UpdateHighlight()
    {
        if (!_highlightPowerConnections && !_highlightWaterConnections)
            return;

        _highlighter.ClearHighlightTiles();

        Dictionary<Cell, EFootprintCellType> footprint = ParentAsEntity.CalcFootprintCells(ParentAsEntity.PrimaryCell);
        List<Cell> borderCells = ParentAsEntity.CalcBorderCells(footprint);
        // Except returns the footprint cells not already in the border list, so each cell appears
        // once: border cells first, then the remaining footprint cells.
        borderCells.AddRange(footprint.Keys.Except(borderCells));

        foreach (Cell cell in borderCells)
        {
            // A null cell counts as having no conduit, and each flag also gates its own check.
            bool hasPowerConduit = (_highlightPowerConnections) ? cell != null && cell.FindGameEntity("power_conduit") != null : false;
            bool hasWaterConduit = (_highlightWaterConnections) ? cell != null && cell.FindGameEntity("water_conduit") != null : false;

            // The prefab is set before each add, choosing combined, power or water by the conduits
            // present; cells with neither are left unhighlighted.
            if(hasPowerConduit && hasWaterConduit)
            {
                _highlighter.SetPrefab(_waterAndPowerHighlightPrefab);
                _highlighter.AddHighlightCell(cell, Color.white, Color.white);
            }
            else if(hasPowerConduit)
            {
                _highlighter.SetPrefab(_powerHighlightPrefab);
                _highlighter.AddHighlightCell(cell, GColors.PowerConduitMax, GColors.PowerConduitMax);
            }
            else if(hasWaterConduit)
            {
                _highlighter.SetPrefab(_waterHighlightPrefab);
                _highlighter.AddHighlightCell(cell, GColors.WaterConduitMax, GColors.WaterConduitMax);
            }
        }
    }
    #endregion
}
