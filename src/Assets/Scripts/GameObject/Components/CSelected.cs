/*
 * Shows a selection marker tile over the parent entity's primary cell while this component is
 * attached. The tile prefab comes from the selection manager, chosen by the multi-select type
 * given at construction. It is spawned when the component is added and destroyed when it is
 * removed.
 */
using UnityEngine;

public class CSelected : EntityComponent
{		
	//################################################
	// INSTANCE VARIABLES
	//################################################
	private GameObject _selectGraphic;
	private SelectionManager.EMultiSelectType _selectionType;
	
	//################################################
	// CONSTRUCTORS
	//################################################
	public CSelected(SelectionManager.EMultiSelectType selectionType) : base()
	{
		_selectGraphic = null;
		_selectionType = selectionType;
	}
	//################################################
	// OVERRIDE METHODS
	//################################################

	//################################################
	// PROPERTIES
	//################################################
	
	//################################################
	// ENTITY COMPONENT METHODS
	//################################################
	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
		
		SpawnSelectGraphic();
    }
	
	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);
		
		if (_selectGraphic != null)
		{
			GameObject.Destroy(_selectGraphic);
			_selectGraphic = null;
		}
	}

	private void OnCellVisualsUpdated(Cell c)
	{
		SpawnSelectGraphic();
	}

	//################################################
	// METHODS
	//################################################
	private void SpawnSelectGraphic()
	{
		// These guards skip destroyed parents and planet entities and allow at most one marker per
		// component. Calling again, as OnCellVisualsUpdated does, does nothing once a marker
		// exists.
		if (Parent == null || Parent.Destroyed || _selectGraphic != null || Parent is PlanetEntity)
		{
			return;
		}

		_selectGraphic = GameObject.Instantiate(GameManager.Instance.SelectionMgr.MultiSelectTilePrefab(_selectionType));

        // Floor and power conduit are far more precise than they visually are
        float cellSize = ParentAsEntity.PrimaryCell.GetBounds().size.y;
        Cell cell = ParentAsEntity.PrimaryCell;
        // Floors, conduits and plant-harvest markers sit just above the ground at height 0.03 on
        // layer 0. Everything else gets its marker at height 2.1 on layer 13. Only x and z are
        // taken from the cell's world position.
        if ((_parent is EFloor) || (_parent is EPowerConduit) || (_parent is EWaterConduit) || (_selectionType == SelectionManager.EMultiSelectType.HarvestPlant))
        {
            _selectGraphic.transform.position = new Vector3(cell.WorldPosition.x, 0.03f, cell.WorldPosition.z);
            _selectGraphic.layer = 0;
        }
        else
        {
            _selectGraphic.transform.position = new Vector3(cell.WorldPosition.x, 2.1f, cell.WorldPosition.z);
            _selectGraphic.layer = 13;
        }
	}
}
