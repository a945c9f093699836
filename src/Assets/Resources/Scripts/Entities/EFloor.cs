/*
 * Floor or ground tile that reads walkability, height offset, wall material, ground flag and room
 * id from its properties, and checks whether it may sit in a cell. Outside facility camera mode, a
 * built floor in the game world colours itself by its primary cell's decor level and follows
 * changes to it. Returning to facility mode clears the highlight and stops listening. With
 * debugging on, placing a ground tile in the game world removes every other ground entity in its
 * cell.
 */
using MF;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EFloor : EStructure
{
    private static string PROP_WALKABLE = "walkable";
    private static string PROP_HEIGHT_OFFSET = "height_offset";
    private static string PROP_WALL_MATERIAL = "wall_material";
    private static string PROP_IS_GROUND = "is_ground";
    private static string PROP_ROOM = "room";

    private float               _floorHeight;
    private string              _roomId;
    private string              _wallMaterial;

    /// <summary>
    /// Static and shared by every floor, yet each constructor reloads it from the database.
    /// </summary>
    private static Material           Mat_FloorDataVisualization = null;
    private Dictionary<Renderer, Material[]> _existingMaterials;

    public EFloor() :
        base()
    {
        _cellLayer = Enums.ECellLayer.Floor;
        _walkable = true;
        _allowEnableDisable = false;

        Mat_FloorDataVisualization = MF.Core.GM.DB.GetResource<Material>("Materials/Misc/mat_GroundDataLayer");
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        
        // Missing properties fall back to walkable true and no wall material. The height offset
        // keeps its previous value, which is zero for a new floor.
        if (HasPropertyValue(PROP_WALKABLE))
            _walkable = GetPropertyValue<bool>(PROP_WALKABLE);
        else
            _walkable = true;

        if (HasPropertyValue(PROP_WALL_MATERIAL))
            _wallMaterial = GetPropertyValue<string>(PROP_WALL_MATERIAL);
        else
            _wallMaterial = null;

        if (HasPropertyValue(PROP_HEIGHT_OFFSET))
            _floorHeight = GetPropertyValue<float>(PROP_HEIGHT_OFFSET);

        // Setting is_ground moves the entity from the Floor layer to the Ground layer, which the
        // debug placement code tests.
        if (HasPropertyValue(PROP_IS_GROUND) && GetPropertyValue<bool>(PROP_IS_GROUND))
            _cellLayer = Enums.ECellLayer.Ground;

        if (HasPropertyValue(PROP_ROOM))
            _roomId = GetPropertyValue<string>(PROP_ROOM);
    }

    public override void OnCreated()
    {
        base.OnCreated();
    }

    public override void Destroy()
    {
        MF.Core.GM.CameraMgr.CBModeChanged -= OnCameraModeChanged;
        _primaryCell.CBDecorLevelChanged -= OnDecorLevelChanged;

        base.Destroy();
    }

    void OnCameraModeChanged(CameraManager cameraMgr, CameraManager.CameraMode mode)
    {
        // Ignored outside the game world and while the floor is still under construction; a floor
        // with no build info counts as built.
        if (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld || (BuildInfo != null && !BuildInfo.IsDoneWork()))
            return;

        if(mode == CameraManager.CameraMode.Facility)
        {
            _gameObject.SetMaterialHighlight(false);
            _primaryCell.CBDecorLevelChanged -= OnDecorLevelChanged;
        }
        else
        {
            _primaryCell.CBDecorLevelChanged += OnDecorLevelChanged;
            UpdateDecorColors();
        }
    }

    private void OnDecorLevelChanged(Cell cell)
    {
        UpdateDecorColors();
    }

    private void UpdateDecorColors()
    {
        // Color.Lerp clamps its factor to 0..1. Decor level -0.5 gives (1, 0.5, 0.5), 0.5 gives
        // (0.5, 1, 0.5), and any level beyond ±1 gives full red or full green.
        if (_primaryCell.DecorLevel < 0)
            _gameObject.SetMaterialHighlight(true, Color.Lerp(Color.white, Color.red, Mathf.Abs(_primaryCell.DecorLevel)));
        else
            _gameObject.SetMaterialHighlight(true, Color.Lerp(Color.white, Color.green, _primaryCell.DecorLevel));
    }

    public float WalkHeightOffset
    {
        get
        {
            return _floorHeight;
        }
    }

    public string RoomId
    {
        get
        {
            return _roomId;
        }
    }

    public string WallMaterial
    {
        get
        {
            return _wallMaterial;
        }
    }

    public override void PlaceEntity(Cell c, bool updateVisuals)
    {
        HandleDebugPlacement();

        base.PlaceEntity(c, updateVisuals);
    }

    private void HandleDebugPlacement()
    {
        // Experiment to help debug any possible ground overdraw
        if(MF.Core.GM.DebugMgr.DebugOn && (MF.Core.GM.GameMgr.Mode == GameMode.GameWorld) && (_cellLayer == Enums.ECellLayer.Ground))
        {
            // Destroy Any Other Ground Entity
            List<GameEntity> ents = _primaryCell.GetCellLayer(Enums.ECellLayer.Ground).Entities.Where(e => e != this).ToList();
            // Matches are copied into a list first, so the loop runs over that separate list
            // rather than the layer's live collection while entities are destroyed.
            foreach (GameEntity e in ents)
            {
                e.Destroy();
            }

            Debug.Log("Total Entities In Ground Layer: " + _primaryCell.GetCellLayer(Enums.ECellLayer.Ground).EntityCount);
        }
    }

    public override bool IsValidPosition(Vector3 position)
    {
        Cell        c = MF.Core.GM.WorldMgr.GetFacility().CellAt(position);
        EFloor      o;

        // Check to see if this cell is part of a deep mining selection
        if (Singleton<GameManager>.Instance.SelectionMgr.IsCellSelectedFor(c, SelectionManager.EMultiSelectType.DeepMining))
            return false;

        if(c.GetCellLayer(Enums.ECellLayer.Structure).EntityCount > 0)
        {
            foreach(GameEntity e in c.GetCellLayer(Enums.ECellLayer.Structure).Entities)
            {
                // Structures whose footprint marks this cell as anything other than Occupied do
                // not restrict the floor.
                if (e.Footprint.ContainsKey(c) && e.Footprint[c] != EFootprintCellType.Occupied)
                    continue;

                string requiredRoom = e.GetPropertyValue<string>("required_room");
                bool hideFloor = e.GetPropertyValue<bool>("hide_lower_layers");

                // The test reads as hideFloor OR (a required room exists AND this floor's room
                // differs), so a structure that hides lower layers blocks any floor.
                if (hideFloor || !string.IsNullOrEmpty(requiredRoom) && GetPropertyValue<string>("room") != requiredRoom)
                    return false;
            }
        }

        if (c.GetCellLayer(Enums.ECellLayer.Floor).EntityCount > 0)
        {
            o = (EFloor)c.GetCellLayer(Enums.ECellLayer.Floor).Entities[0];
            // An existing floor only allows a floor with the same name; an empty floor layer
            // imposes no limit.
            if (o.Name != _name)
                return false;
        }

        if (MF.Core.GM.DebugMgr.DebugOn && _cellLayer == Enums.ECellLayer.Ground)
            return true;

        return true;
    }
}
