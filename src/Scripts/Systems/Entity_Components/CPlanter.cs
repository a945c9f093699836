/*
 * Shows the chosen plant as graphics on the parent entity. Each 'plantspot' point gets its own
 * instance of the plant entity, parented to that point. SetPlant resolves a crop ID to a
 * GDCropPlant and then to its EPlant. Every parent visuals update destroys and respawns the
 * instances. The plant name is saved under 'ccrop' and restored on load.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CPlanter : EntityComponent{
	List<GameEntity> _cropEntities;
	EPlant _currentPlant;

	public CPlanter(){
		
	}

	public override string SectionUIClass{ get{ return "UISectionPlanter"; } }
	public override string SectionUIHeaderStrID{ get{ return "uisecheader.planter"; } }

	public override void OnAddedToEntity(){
		base.OnAddedToEntity();
		_cropEntities = new List<GameEntity>();
		// Graphics are rebuilt through this callback, so a plant restored by OnLoadGame appears on
		// the next parent visuals update.
		ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
	}

	public EPlant CurrentPlant{ get{ return _currentPlant; } }

	private void OnParentUpdateVisuals(GameEntity e){
		SpawnPlantGraphic();
	}

	private void SpawnPlantGraphic(){
		// Old instances are destroyed first, so repeated updates never stack copies on a point.
		ClearCurrentPlant();
		if(_currentPlant == null) return;

		List<GameObject> points = ParentAsEntity.GameObjectComp.GetPointsByID("plantspot");
		foreach(GameObject point in points){
			GameEntity e = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(_currentPlant.Name) as GameEntity;
			e.UpdateVisuals();
			e.SetPosition(point.transform.position, false);
			e.Transform.Scale = Vector3.one * 1.0f;
			e.GameObjectComp.SetTransform(e.Transform);
			e.GameObjectComp.GameObject.transform.SetParent(point.transform, true);
			
			 _cropEntities.Add(e);
		}
	}

	public void SetPlant(string plantCropID){
		// A null ID is the only way to clear the plant, because the EPlant overload ignores null.
		if(plantCropID == null){
			ClearCurrentPlant();
			_currentPlant = null;
			return;
		}

		if(_currentPlant != null && _currentPlant.Name == plantCropID) return; //ignore identical duplicates

		GDCropPlant cropPlant = MF.Core.GM.DB.FindDataByType<GDCropPlant>(plantCropID);
		// An unknown crop ID leaves the current plant unchanged.
		if(cropPlant == null) return;

		EPlant e = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<EPlant>(cropPlant.EntityID);
		SetPlant(e);
	}

	public void SetPlant(EPlant plant){
		if(plant == null) return;
		_currentPlant = plant;
		SpawnPlantGraphic();

	}

	private void ClearCurrentPlant(){
		if(_cropEntities.Count == 0) return;
		foreach(GameEntity e in _cropEntities){
			e.Destroy();
		}
		_cropEntities.Clear();
	}

	public override void OnSaveGame(System.Xml.XmlWriter writer){
		base.OnSaveGame(writer);
		WriteSaveStartElement(writer);
		// An empty element means no plant, and OnLoadGame skips it on reload.
		writer.WriteElementString("ccrop", _currentPlant != null ? _currentPlant.Name : string.Empty);
		writer.WriteEndElement();
	}

	public override void OnLoadGame(System.Xml.XmlNode node){
		base.OnLoadGame(node);
		XmlElement e = node as XmlElement;
		XmlNode n = e.SelectSingleNode("ccrop");
		if(!string.IsNullOrEmpty(n.InnerXml)){
			_currentPlant = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<EPlant>(n.InnerXml);
		}
	}


}
