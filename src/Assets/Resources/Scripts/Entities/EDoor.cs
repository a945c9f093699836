/*
 * Door structure that chooses its facing from adjacent man-made wall cells, blocks walking while
 * locked, and tints its light mesh red or green to show the lock state. Placement validation and
 * placement both inspect the Structure layer of neighbouring cells through ValidNeighborCell.
 * Colonists passing through trigger the open and close animations, each with a one-shot sound. A
 * door created with the started_damaged property gets no animation component and ignores colonist
 * traffic. The lock colour is reapplied whenever the game object reports changed material
 * properties, so it survives other property-block writes.
 */
using MF;
using UnityEngine;

public class EDoor : EStructure
{
    private bool _locked;
    private bool _startDamaged;
    private CAnimation _animation;
    private MaterialPropertyBlock _matColorBlock;
    private string _audioOpen = "Audio/FX/sfx_DoorOpen";
    private string _audioClose = "Audio/FX/sfx_DoorClose";

    public EDoor() :
        base()
    {
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _locked = false;
        _allowEnableDisable = false;
        // Read once at load. It decides in OnCreated whether an animation component is added, so
        // it must be set before creation.
        _startDamaged = GetPropertyValue<bool>("started_damaged");
    }

    public override void OnCreated()
    {
        base.OnCreated();

        // Only intact doors animate. The colonist enter and exit handlers return early for damaged
        // doors, so they never reach the missing component.
        if(!_startDamaged)
            _animation = AddComponent(new CAnimation(), true) as CAnimation;

        _matColorBlock = new MaterialPropertyBlock();
        GameObjectComp.CBMaterialPropertiesChanged += OnMatPropertiesChanged;
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        UpdateLockStateVisuals();

        return true;
    }

    // Locked Property
    public bool Locked
    {
        get
        {
            return _locked;
        }
        set
        {
            // Assigning the current value does nothing, which avoids a redundant walkability
            // refresh of the cell.
            if(value != _locked)
            {
                _locked = value;
                // Walkability is the inverse of the lock, and the primary cell then recomputes its
                // own walkable state.
                _walkable = !_locked;
                UpdateLockStateVisuals();
                _primaryCell.UpdateWalkable();
            }
        }
    }

    private void UpdateLockStateVisuals()
    {
        foreach (var kvp in GameObjectComp.Materials)
        {
            foreach (var mat in kvp.Value)
            {
                UpdateMaterialBlock(kvp.Key, _matColorBlock);
            }
        }
    }

    public override void PlaceEntity(Cell c,  bool updateVisuals)
    {
        // Facing is recomputed from the target cell before the base placement. A wall cell to the
        // north or south turns the door East; otherwise it stays North.
        _facingDirection = CalcFacingDirection(c);
        base.PlaceEntity(c, updateVisuals);
    }

    private Enums.EFacingDirection CalcFacingDirection(Cell c)
    {
        Cell        left, right;
        Enums.EFacingDirection facing;

        // Default direction
        facing = Enums.EFacingDirection.North;

        // Directions the door can swing
        left = c.GetNeighbor(Enums.ECellNeighorDirection.South);
        right = c.GetNeighbor(Enums.ECellNeighorDirection.North);

        // If manmade wall nghbrs exist in the proper place, swing east or west. If no nghbrs, then swing north or south
        if (ValidNeighborCell(left) || ValidNeighborCell(right))
            facing = Enums.EFacingDirection.East;

        return facing;
    }

    private bool ValidNeighborCell(Cell c)
    {
        CellLayer   cellLayer;

        if (c == null)
            return false;

        cellLayer = c.GetCellLayer(Enums.ECellLayer.Structure);
        foreach(GameEntity e in cellLayer.Entities)
        {
            // Only other entities on the WallManMade link layer count as wall neighbours.
            if (e != this && e.LinkLayer == "WallManMade")
            {
                // A door in this neighbour only counts when the neighbour is its primary cell, so
                // a door's outer footprint cells do not anchor another door.
                if(e is EDoor && e.PrimaryCell != c)
                    continue;

                // Another door can link to this door if their primary cell is the same
                return true;
            }
        }

        return false;
    }

    public override float OnColonistEnterCellIntent(GameEntity entity, Cell c)
    {
        CAudioOneShot   audioShot;

        if (!GenUtil.IsEntityBuilt(this) || _startDamaged)
            return 0;

        // see if we're entering the primary cell, as well
        if(_footprintCells.ContainsKey(c) && _footprintCells[c] == EFootprintCellType.Walkable)
            return 0;

        // ONLY SWING OPEN IF ENTERING THE PRIMARY CELL, NOT A BORDER CELL
        _animation.Play("anm_dooropen", 0.1f, 1f);
        // The door only opens when the entered cell is not a walkable footprint cell. Each opening
        // adds a fresh one-shot audio component.
        audioShot = AddComponent(new CAudioOneShot(_audioOpen), true) as CAudioOneShot;
        audioShot.SetProperties(0.8f, false, true);

        // A built, undamaged door returns 0.5 when it opens and 0 in every other case.
        return 0.5f;
    }

    public override void OnColonistExitCell(GameEntity entity)
    {
        CAudioOneShot audioShot;
        
        if (!GenUtil.IsEntityBuilt(this) || _startDamaged)
            return;

        // A built, undamaged door plays the close animation on any exit, whichever cell was left.
        _animation.Play("anm_doorclose", 0.1f, 1f);
        audioShot = AddComponent(new CAudioOneShot(_audioClose), true) as CAudioOneShot;
        audioShot.SetProperties(0.8f, false, true);
    }

    public override bool IsValidPosition(Vector3 position)
    {
        Cell c = MF.Core.GM.WorldMgr.GetFacility().CellAt(position);
        bool foundValidLocation = false;

        // First, look at E/W Borders and place facing N/S
        if (ValidNeighborCell(c.GetNeighbor(Enums.ECellNeighorDirection.East))
            && ValidNeighborCell(c.GetNeighbor(Enums.ECellNeighorDirection.West)))
        {
            // Walls on both the east and west sides give a North facing.
            _facingDirection = Enums.EFacingDirection.North;
            foundValidLocation = true;
        }
            
        
        // Second, look at N/S Borders and place facing E/W
        if (ValidNeighborCell(c.GetNeighbor(Enums.ECellNeighorDirection.North))
            && ValidNeighborCell(c.GetNeighbor(Enums.ECellNeighorDirection.South)))
        {
            // Walls on both the north and south sides give East. When both pairs are walls, this
            // later check wins, so East overrides North.
            _facingDirection = Enums.EFacingDirection.East;
            foundValidLocation = true;
        }

        // The facing stays updated even when the base check then rejects the position.
        if (foundValidLocation && base.IsValidPosition(position))
            return true;

        return false;
    }

    private void OnMatPropertiesChanged(Renderer renderer, MaterialPropertyBlock matPropertyBlock)
    {
        UpdateMaterialBlock(renderer, matPropertyBlock);
    }

    private void UpdateMaterialBlock(Renderer renderer, MaterialPropertyBlock matPropertyBlock)
    {
        // Only the renderer named mesh_lights shows the lock state; every other renderer is left
        // as is.
        if (renderer.gameObject.name != "mesh_lights")
            return;

        matPropertyBlock.SetColor("_MainColor", _locked ? Color.red : Color.green);
        renderer.SetPropertyBlock(matPropertyBlock);
    }
}
