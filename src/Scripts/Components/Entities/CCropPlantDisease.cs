/*
 * Disease on a crop-growing entity. A routine wakes every five seconds and marks the current crop
 * as diseased. With a 5% chance per tick, it adds a new copy of this component to one neighbouring
 * structure-layer entity whose plant grower has a crop and no disease yet. The component removes
 * itself when the parent lacks a CCropGrower or no longer holds a GDCropPlant crop, and the
 * routine is cancelled on removal.
 */
using System.Collections;
using UnityEngine;

public class CCropPlantDisease : EntityComponent
{
	private CCropGrower _grower = null;
	private YieldRoutine _cropDiseaseUpdateRoutine;

	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
		_cropDiseaseUpdateRoutine = new YieldRoutine(CropDiseaseUpdate(), false);
	}

	public override void OnParentEntityCreated()
	{
		base.OnParentEntityCreated();

		_grower = _parent.FindComponent<CCropGrower>();
		if (_grower == null)
		{
			Debug.LogError(this + " :: Missing CCropGrower Component On Parent Entitiy. Removing Self.");
			_parent.RemoveComponent(this);
		}
	}

	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);

		if (_cropDiseaseUpdateRoutine != null)
		{
			_cropDiseaseUpdateRoutine.Cancel();
			_cropDiseaseUpdateRoutine = null;
		}
	}

	private IEnumerator CropDiseaseUpdate()
	{
		while (true)
		{
			yield return new YTWaitForSeconds(5, false);

			// Looked up again here in case the routine ticks before OnParentEntityCreated has set
			// it.
			if (_grower == null) _grower = _parent.FindComponent<CCropGrower>();
			if (_grower.CurrentCrop == null || !(_grower.CurrentCrop is GDCropPlant))
			{
				_parent.RemoveComponent(this);
				yield break;
			}

			_grower.CurrentCrop.SetCropState("si_crop_diseased");

			// At 5% per five-second tick, spreading happens on average once every 20 ticks, which
			// is about 100 seconds.
			if (ParentAsEntity != null && NumUtil.RandomChanceTriggerPercent(5))
			{
				bool maxAdjacentReached = false;
				foreach (Cell bc in ParentAsEntity.BorderCells)
				{
					if (bc == null) continue;
					CellLayer cl = bc.GetCellLayer(Enums.ECellLayer.Structure);
					if (cl.EntityCount == 0) continue;

					foreach (GameEntity e in cl.Entities)
					{
						CPlantGrower plantGrower = e.FindComponent<CPlantGrower>();
						if (plantGrower != null && plantGrower.CropGrower != null && plantGrower.CropGrower.CurrentCrop != null && plantGrower.Parent.FindComponent<CCropPlantDisease>() == null)
						{
							plantGrower.Parent.AddComponent(new CCropPlantDisease());
							// The flag breaks both loops, so at most one neighbour is infected per
							// tick.
							maxAdjacentReached = true;
							break;
						}
					}
					if (maxAdjacentReached) break;
				}
			}
		}
	}
}
