/*
 * Draws the crop held by a CCropGrower on the same parent. It spawns one crop entity per 'crop'
 * point of a GameEntity or per cell of a GDZone, scaled by growth progress, and adds withered or
 * diseased effects plus a damage shader value. Planting and visuals updates rebuild the graphics
 * and start a routine that rescales them every five seconds. Harvesting stops that routine, plays
 * a sound and destroys everything spawned. OnParentEntityCreated must run before any event
 * handler, since it finds the grower and subscribes to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System;
using UnityEngine;

[RequiredEntityComponent(typeof(CCropGrower))]
public class CPlantGrower : EntityComponent{
	CCropGrower 	_grower;
	CAudioOneShot 	_audio;
	const string 	PLANT_AUDIO_NAME = "CPlantGrower_Audio";
	const string	_audioHarvestPath = "Audio/FX/sfx_harvestplantcrop";

	List<GameEntity> 	_cropEntities;
	EEffect[]			_healthEffects;
	MaterialPropertyBlock _matPropertyBlock;

	YieldRoutine		_graphicsUpdateRoutine;

	

	public CPlantGrower(){
		
	}

	public override void OnParentEntityCreated(){
		base.OnParentEntityCreated();
		_grower = _parent.FindComponent<CCropGrower>();
		_grower.CBCropPlanted += OnGrowerPlanted;
		_grower.CBCropHarvested += OnGrowerHarvested;
	}

	public override string SectionUIClass{ get{ return "UISectionCropPlant"; } }
	public override string SectionUIHeaderStrID{ get{ return "uisecheader.cropplant"; } }
	public override string SectionGuideTopicID{ get{ return "guidetopic_cropmanagement"; } }

	public override void OnAddedToEntity(){
		// Template objects get no setup, so their crop list stays null.
		if(this._parent.IsTemplateObject) return;

		_cropEntities = new List<GameEntity>();
		if (
			!(this._parent is GameEntity) && !(this._parent is GDZone))
        {
            Debug.LogError(this+" :: Error on added to entity. This component should only be attached to GameEntity types.");
            this._parent.RemoveComponent(this);
            return;
        }
		_audio = this._parent.FindComponent<CAudioOneShot>(PLANT_AUDIO_NAME);
		if(_audio == null){
			// An existing CAudioOneShot with this name is reused; otherwise a new one is added.
			_audio = _parent.AddComponent(new CAudioOneShot(), true) as CAudioOneShot;
		}
		_matPropertyBlock = new MaterialPropertyBlock();
		if(ParentAsEntity != null){
			ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdatedVisuals);
		}
	}

	public override void OnRemovedFromEntity(GameData OldParent){
		if(_graphicsUpdateRoutine != null){
			_graphicsUpdateRoutine.Cancel();
			_graphicsUpdateRoutine = null;
		}
		if(OldParent is GameEntity){
			(OldParent as GameEntity).UnregisterUpdateVisualsCallback(OnParentUpdatedVisuals);
		}
		ClearCropEntities();
		ClearEffectEntities();
	}

	private void OnParentUpdatedVisuals(GameEntity entity){
		// Entities that GenUtil.IsEntityBuilt rejects show no crop graphics.
		if(!GenUtil.IsEntityBuilt(entity)) return;
		UpdateVisuals();
	} 

	private void OnGrowerPlanted(CCropGrower grower){
		if(_grower.CurrentCrop == null){
			Debug.LogError(this+" :: OnGrowerPlanted: Current Crop Is Null!");
			return;
		}

		// The subscription comes before the mode check, so condition changes reach
		// UpdateDamageEffects even when crop graphics were not spawned.
		_grower.CurrentCrop.CBConditionStateChanged += OnCropConditionChanged;

		if(MF.Core.GM.GameMgr.Mode != GameMode.GameWorld) return; //don't spawn graphics if we are not in game world (ie: farm screen)

		UpdateVisuals();
	}

	private void UpdateVisuals(){
		// A running rescale routine is cancelled before a new one starts, so at most one routine
		// touches the crop entities.
		if(_graphicsUpdateRoutine != null && !_graphicsUpdateRoutine.Completed()){
			_graphicsUpdateRoutine.Cancel();
			_graphicsUpdateRoutine = null;
		}
		SpawnCropGraphics();
		UpdateDamageEffects();
		_graphicsUpdateRoutine = new YieldRoutine(GraphicsUpdateRoutine(), false); 
	}

	private void OnCropConditionChanged(GDCrop crop, GDStateInfo state){
		UpdateDamageEffects();
	}

	private void OnGrowerHarvested(CCropGrower grower){
		if(_graphicsUpdateRoutine != null){
			_graphicsUpdateRoutine.Cancel();
			_graphicsUpdateRoutine = null;
		}

		_audio.SetClip(_audioHarvestPath);
		_audio.Play(false);

		ClearCropEntities();
		ClearEffectEntities();
	}

	private void ClearCropEntities(){
		while(_cropEntities.Count > 0){
			GameEntity e = _cropEntities[0];
			_cropEntities.RemoveAt(0);
			e.Destroy();
		}
	}

	private void ClearEffectEntities(){
		if(_healthEffects == null) return;

		for(int i = 0; i<_healthEffects.Length; i++){
			if(_healthEffects[i] != null){
				_healthEffects[i].Destroy();
				_healthEffects[i] = null;
			}
		}
	}


	private void SpawnCropGraphics(){
		if(_grower.CurrentCrop == null || !(_grower.CurrentCrop is GDCropPlant)) return;

		// Non-plant crops leave existing entities in place; only a GDCropPlant clears and respawns
		// them.
		ClearCropEntities();

		GDCropPlant plantCrop = _grower.CurrentCrop as GDCropPlant;

		GameEntity owner = _parent as GameEntity;
		if(owner != null){
			List<GameObject> points = owner.GameObjectComp.GetPointsByID("crop");
			foreach(GameObject point in points){
				SpawnCropEntity(plantCrop, point.transform.position, point.transform);
			}
		}

		GDZone zone = _parent as GDZone;
		if(zone != null){
			// All zone crop entities are parented to the first cell's game object, and each is
			// placed at its own cell's world position.
			Cell cell0 = zone.Cells.First();
			foreach(Cell c in zone.Cells){
				SpawnCropEntity(plantCrop, c.WorldPosition, cell0.CellGameObject.transform);
			}
		}
	}

	private void SpawnCropEntity(GDCropPlant plantCrop, Vector3 position, Transform parentTransform){
		GameEntity e = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(plantCrop.EntityID) as GameEntity; 
		e.UpdateVisuals();

		e.SetPosition(position, false);
		e.SetRotation(Quaternion.Euler(0, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f));
		e.Transform.Scale = Vector3.one * CropScale;
		e.GameObjectComp.SetTransform(e.Transform);
		e.GameObjectComp.GameObject.transform.SetParent(parentTransform, true);
		
		_cropEntities.Add(e);
	}

	private void UpdateDamageEffects(){
		// Old effects are destroyed first. The effect array is sized from the point count on first
		// use and then reused.
		ClearEffectEntities();

		if(_grower.CurrentCrop == null) return;

		if(_grower.CurrentCrop.CropState.Name == "si_crop_withered"){
			// When ParentAsEntity is null, an empty point list is used, so no effect spawns, but
			// the damage value is still set to 1 on the crops.
			List<GameObject> points = ParentAsEntity != null ? ParentAsEntity.GameObjectComp.GetPointsByID("crop") : new List<GameObject>();
			if(_healthEffects == null){
				_healthEffects = new EEffect[points.Count];
			}
			for(int i = 0; i<points.Count; i++){
				GameObject point = points[i];
				EEffect e = MF.Core.GM.DB.GetInstanceOf<EEffect>("pfx_cropwithered"); 
				e.UpdateVisuals();
				e.SetPosition(point.transform.position, true);
				e.GameObjectComp.GameObject.transform.SetParent(point.transform, true);
				_healthEffects[i] = e;
			}
			UpdateDamageVisual(1.0f);
		}

		if(_grower.CurrentCrop.CropState.Name == "si_crop_diseased"){
			List<GameObject> points = ParentAsEntity != null ? ParentAsEntity.GameObjectComp.GetPointsByID("crop") : new List<GameObject>();
			if(_healthEffects == null){
				_healthEffects = new EEffect[points.Count];
			}
			for(int i = 0; i<points.Count; i++){
				GameObject point = points[i];
				EEffect e = MF.Core.GM.DB.GetInstanceOf<EEffect>("pfx_cropdiseased"); 
				e.UpdateVisuals();
				e.SetPosition(point.transform.position, true);
				e.GameObjectComp.GameObject.transform.SetParent(point.transform, true);
				_healthEffects[i] = e;
			}
			UpdateDamageVisual(1.0f);
		}
	}

	private void UpdateDamageVisual(float dmgAmt){
		foreach(GameEntity e in _cropEntities){
			foreach(KeyValuePair<Renderer, Material[]> kvp in e.GameObjectComp.Materials){
				if(kvp.Key == null || kvp.Key.gameObject == null) continue;
				foreach(Material mat in kvp.Value){
					if(mat.HasProperty ("_DamageAmount")){
						// The renderer's current block is read first so its other properties are
						// kept; only renderers with a material that has _DamageAmount are touched.
						kvp.Key.GetPropertyBlock(_matPropertyBlock);
            			_matPropertyBlock.SetFloat("_DamageAmount", dmgAmt);
						kvp.Key.SetPropertyBlock(_matPropertyBlock);
					}
				}
			}
		}
	}

	private float CropScale{
		get{
			if(_grower.CurrentCrop == null){
				return 0.01f;
			}
			float minScale = 0.15f;
			float maxScale = 1.0f;
			// Maps progress linearly onto 0.15 to 1.0, so progress 0.5 gives 0.15 + 0.85 * 0.5 =
			// 0.575; with no crop the scale is 0.01.
			return minScale + (maxScale - minScale) * _grower.GrowProgressPercent;
		}
	}

	public CCropGrower CropGrower{ get{ return _grower; } }

	private System.Collections.IEnumerator GraphicsUpdateRoutine(){
		// Runs while a crop exists and GrowProgressPercent is below its GrowTime. Each pass waits
		// 5 seconds and then one frame per entity, and the loop stops as soon as the crop is
		// cleared.
		while(_grower.CurrentCrop != null && _grower.GrowProgressPercent < _grower.CurrentCrop.GrowTime){
			yield return new YTWaitForSeconds(5.0f);
			if(_grower.CurrentCrop == null || _cropEntities == null) yield break;
			float currScale = CropScale;
			foreach(GameEntity e in _cropEntities){
				yield return null;
				if(_grower.CurrentCrop == null) yield break;
				e.Transform.Scale = Vector3.one * currScale;
				e.GameObjectComp.SetTransform(e.Transform);
			}
			
		}
		
	}

	public override bool SetFromXml(XmlElement element){
		if(!base.SetFromXml(element)) return false;
		
		return true;
	}
}
