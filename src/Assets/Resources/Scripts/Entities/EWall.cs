using UnityEngine;

/// <summary>
/// A wall: bounds rooms, and takes the wall material of the room next to it (the room floor's 'wall_material'
/// property, a Resources path to a Material) once built.
/// </summary>
public class EWall : EStructure
{
    private Material _roomMaterial;

    public EWall() : base()
    {
        _cellLayer = Enums.ECellLayer.Structure;
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _roomMaterial = null;
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
        {
            return false;
        }

        ApplyRoomMaterial();
        return true;
    }

    /// <summary>
    /// Looks again at the rooms beside the wall and applies the wall material of the first one that has one;
    /// with none, the model's own materials come back.
    /// </summary>
    public void UpdateRoomMaterials()
    {
        Material material = FindRoomWallMaterial();
        if (material == _roomMaterial)
        {
            return;
        }

        bool hadRoomMaterial = _roomMaterial != null;
        _roomMaterial = material;

        if (_roomMaterial == null && hadRoomMaterial)
        {
            UpdateVisuals();    // a fresh model instance carries its own materials
        }
        else
        {
            ApplyRoomMaterial();
        }
    }

    private Material FindRoomWallMaterial()
    {
        if (_primaryCell == null || MF.Core.GM.RoomMgr == null)
        {
            return null;
        }

        foreach (Cell neighbor in _primaryCell.NeighborsCardinal)
        {
            if (neighbor == null)
            {
                continue;
            }

            GDRoom room = MF.Core.GM.RoomMgr.GetRoomAtCell(neighbor);
            if (room == null || room.Floor == null || string.IsNullOrEmpty(room.Floor.WallMaterial))
            {
                continue;
            }

            Material material = MF.Core.GM.DB.GetResource<Material>(room.Floor.WallMaterial);
            if (material != null)
            {
                return material;
            }
        }
        return null;
    }

    private void ApplyRoomMaterial()
    {
        if (_roomMaterial == null || !GenUtil.IsEntityBuilt(this))
        {
            return;
        }

        _gameObject.SetMaterial(_roomMaterial);
    }
}
