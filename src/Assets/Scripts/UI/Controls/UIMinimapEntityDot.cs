/*
 * A minimap dot that follows one game entity. It takes the entity's map colour, places itself with
 * the same world-to-minimap scaling as the view outline, shows the entity's name as a tooltip, and
 * removes itself when the entity is destroyed. SetEntity wires all of this and needs a minimap
 * whose world size is already set. OnDestroy removes each subscription made there. A colonist may
 * get its data later, so hooking its name change can wait until that data arrives.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using MF;

public class UIMinimapEntityDot : UIElementBase {
	public Image DotImage;

	private UIMiniMap _miniMap;
	private GameEntity _trackEntity;
	
	private RectTransform _rectTransform;
	
	Vector3 _previousPosition;
	
	/// <summary>
	/// Seconds between position checks.
	/// </summary>
	private float _updateTime = 0.2f;
	private YieldRoutine _minimapEntityUpdate;

	public void SetEntity(GameEntity entity, UIMiniMap minimap) {
		// A null entity destroys the dot at once instead of leaving a dot that tracks nothing.
		if (entity == null) {
			Debug.Log(this + " :: SetEntity Failed. Entity is null!");
			Destroy(gameObject);
			return;
		}
		_trackEntity = entity;
		_miniMap = minimap;
		_rectTransform = GetComponent<RectTransform>();
		_minimapEntityUpdate = new YieldRoutine(UpdateMinimapEntity(),false);
		
		this.TooltipData.Type = ToolTipType.WordWrap;
		
		// A colonist without data yet waits for CBColonistDataSet before hooking its name change.
		if (entity is EColonist) {
			EColonist colonist = entity as EColonist;
			if (colonist.ColonistData != null) {
				colonist.ColonistData.CBNameChanged += OnColonistNameChanged;
			}
			else {
				colonist.CBColonistDataSet += OnColonistEntityDataSet;
			}
		}
		else if (entity is ESurfaceVehicle) {
			ESurfaceVehicle vehicle = entity as ESurfaceVehicle;
			vehicle.VehicleData.CBCustomNameChanged += OnVehicleNameChanged;
		}
		
		DotImage.color = entity.UIMapColor;
		
		UpdateTooltip();
		
		_trackEntity.CBDestroyed += OnEntityDestroyed;
	}
	
	void OnColonistEntityDataSet(EColonist ec, GDColonist gdc) {
		// Unhooks first so each dot handles the data-set event only once.
		ec.CBColonistDataSet -= OnColonistEntityDataSet;
		ec.ColonistData.CBNameChanged += OnColonistNameChanged;
		UpdateTooltip();
	}
	
	public override void OnDestroy() {
		base.OnDestroy();
		if (_trackEntity != null) {
			_trackEntity.CBDestroyed -= OnEntityDestroyed;
			if (_trackEntity is EColonist) {
				EColonist colonist = _trackEntity as EColonist;
				// Both colonist hooks are removed because either one may still be attached,
				// depending on whether the data arrived.
				colonist.CBColonistDataSet -= OnColonistEntityDataSet;
				if (colonist.ColonistData != null) {
					colonist.ColonistData.CBNameChanged -= OnColonistNameChanged;
				}
			}
			else if (_trackEntity is ESurfaceVehicle) {
				ESurfaceVehicle vehicle = _trackEntity as ESurfaceVehicle;
				if (vehicle.VehicleData != null) {
					vehicle.VehicleData.CBCustomNameChanged -= OnVehicleNameChanged;
				}
			}
		}
		_trackEntity = null;
		if (_minimapEntityUpdate != null) {
			_minimapEntityUpdate.Cancel();
			_minimapEntityUpdate =null;
		}
	}
	
	public GameEntity Entity { get { return _trackEntity; } }
	
	void OnEntityDestroyed(GameData gm) {
		Destroy(gameObject);
	}
	
	void OnVehicleNameChanged(GDVehicle arg1, string arg2) {
		UpdateTooltip();
	}
	
	void OnColonistNameChanged(GDColonist arg1, string arg2) {
		UpdateTooltip();
	}
	
	void UpdateTooltip() {
		if (_trackEntity is EColonist) {
			EColonist colonist = _trackEntity as EColonist;
			if (colonist.ColonistData != null) {
				this.TooltipData.Text = colonist.ColonistData.ColonistName;
			}
		}
		else if (_trackEntity is ESurfaceVehicle) {
			ESurfaceVehicle vehicle = _trackEntity as ESurfaceVehicle;
			this.TooltipData.Text = vehicle.DisplayName;
		}
	}

	IEnumerator UpdateMinimapEntity() {

		while(true) {
			// Moves only when the entity has moved. Example: world z 30 on a world 60 deep with a
			// 100-tall image gives local y 50.
			if (_previousPosition != _trackEntity.Transform.Position) {
				Vector3 position = _trackEntity.Transform.Position;
				
				_previousPosition = position;
				_rectTransform.localPosition = new Vector2(
					(position.x) / _miniMap.WorldPhysicalSize.x * _miniMap.MinimapImageWidth,
					(position.z) / _miniMap.WorldPhysicalSize.y * _miniMap.MinimapImageHeight
				);
			}
			
			// Checks every _updateTime seconds rather than every frame.
			yield return new YTWaitForSeconds(_updateTime);
		}
	}
}
