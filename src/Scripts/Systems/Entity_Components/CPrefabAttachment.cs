/*
 * Spawns a prefab from a CAttachObject component onto a bone of a CAttachPoint component, both
 * found on the same parent by the IDs given to the constructor. The prefab can then be hidden or
 * shown, and it is destroyed when the component is removed.
 */
using System.Xml.Serialization;
using System;
using UnityEngine;

public class CPrefabAttachment : EntityComponent{
	GameObject		_go;
	EntityAttachment _attachInfo;
	bool			_hidden;

	string			_attachPointID;
	string			_attachObjectID;

	public CPrefabAttachment(string AttachPointID, string AttachObjectID){
		_attachPointID = AttachPointID;
		_attachObjectID = AttachObjectID;
	}

	public override void OnAddedToEntity(){
		base.OnAddedToEntity();

		CAttachPoint attachPoint = ParentAsEntity.FindComponent<CAttachPoint>(_attachPointID);
		CAttachObject attachObject = ParentAsEntity.FindComponent<CAttachObject>(_attachObjectID);

		//this component shouldn't be created unless it has both points
		if(attachPoint == null || attachObject == null){
			Parent.RemoveComponent(this);
			return;
		}

		// Nothing spawns when the parent has no game object or the bone is not found, and Hide and
		// Show then do nothing.
		if(ParentAsEntity.GameObjectComp.GameObject != null){
			Transform boneTrans = attachPoint.GetBoneTransform();
			if(boneTrans != null){
				_go = attachObject.SpawnAttachObject();
				_go.transform.parent = boneTrans;
				_go.transform.localPosition = attachObject.OffsetPosition;
				// OffsetRotation is read as Euler angles in degrees, relative to the bone.
				_go.transform.localRotation = Quaternion.Euler(attachObject.OffsetRotation);
				_go.transform.localScale = Vector3.one;
			}
		}
	}

	public override void OnRemovedFromEntity(GameData OldParent){
		if(_go != null){
			UnityEngine.Object.Destroy(_go);
			_go = null;
		}
	}

	public bool Hidden{ get{ return _hidden; } }

	public void Hide(){
		if(_go == null || _hidden) return;
		_hidden = true;
		_go.SetActive(false);
	}

	public void Show(){
		if(_go == null || !_hidden) return;
		_hidden = false;
		_go.SetActive(true);
	}
}
