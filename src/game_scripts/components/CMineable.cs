/*
 * Tracks how much mining work an entity has absorbed and turns that work into whole units of a
 * resource item. Workers call Mine repeatedly. Each call adds work and returns the units newly
 * unlocked by it. It also notifies CBProgressChanged listeners and pushes the progress fraction
 * into the parent's "_DamageAmount" shader property. Once the work total is reached it destroys
 * the parent, and a deep-mine entity leaves a dirt floor behind. Totals come from the XML
 * definition; only work progress and mining selection go through save games.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CMineable : EntityComponent {
	private string _resourceItem = null;
	private int _resourceTotal = 0;
	private int _workTotal = 0;
	private int _workProgress = 0;
	private bool _deepMining = false;
	private bool _deepMiningSelected = false;
	private GameEntity _deepMineVisualEffect = null;
	private MaterialPropertyBlock _matPropertyBlock;

	public CMineable () {
		_matPropertyBlock = new MaterialPropertyBlock();
	}

	public Action<CMineable> CBProgressChanged;

	public override string SectionUIClass {
		get { return "UISectionMining"; }
	}
	public override string SectionUIHeaderStrID {
		get { return "uisecheader.mining"; }
	}
	public override string SectionGuideTopicID {
		get { return "guidetopic_mining"; }
	}

	public string ResourceDroppedID {
		get { return _resourceItem; }
	}

	/// <summary>
	/// Floor of the progress fraction times the total, so it rises from 0 to ResourceTotal as work
	/// accumulates, and reads 0 once the parent is destroyed. Example: total 7 with progress 3 of
	/// 10 gives floor(2.1) = 2.
	/// </summary>
	public int ResourceRemaining {
		get {
			if (ParentAsEntity == null || ParentAsEntity.Destroyed) {
				return 0;
			}
			return Mathf.FloorToInt(WorkProgressPercent * _resourceTotal);
		}
	}

	public int ResourceTotal {
		get { return _resourceTotal; }
	}

	public int WorkProgress {
		get { return _workProgress; }
	}

	public float WorkProgressPercent {
		get { return (_workProgress/(float)_workTotal); }
	}

	public int WorkTotal {
		get { return _workTotal; }
	}

	public bool DeepMining {
		get { return _deepMining; }
	}

	/// <summary>
	/// Applies the current progress to the materials now and again whenever the game object reports
	/// changed material properties, so the damage value survives other code rewriting the property
	/// blocks.
	/// </summary>
	public override void OnParentEntityCreated() {
		base.OnParentEntityCreated();
		UpdateParentDamageMaterial();
		ParentAsEntity.GameObjectComp.CBMaterialPropertiesChanged += OnMaterialPropertiesChanged;
	}
	public override void OnRemovedFromEntity(GameData OldParent) {
		base.OnRemovedFromEntity(OldParent);
		if (_deepMineVisualEffect != null) {
			_deepMineVisualEffect.Destroy();
		}
	}

	public void StartMining() {
		if (_deepMining && _deepMineVisualEffect == null) {
			_deepMineVisualEffect = MF.Core.GM.DB.GetInstanceOf("pfx_deepminesmoke") as GameEntity;
			if (_deepMineVisualEffect != null) {
				_deepMineVisualEffect.UpdateVisuals();
				_deepMineVisualEffect.SetRotation(Quaternion.Euler(270,0,0));
				_deepMineVisualEffect.SetPosition(ParentAsEntity.Transform.Position);
			}
		}
	}

	public void StopMining() {
		if (_deepMineVisualEffect != null) {
			_deepMineVisualEffect.Destroy();
		}
	}

	// returns the amount of resource produced by this work
	public int Mine(EColonist colonist, float workAmt) {
		if (_parent == null || !(_parent is GameEntity)) {
			return 0;
		}
		int resPerWork = 0;
		float prevWorkPercent = (_workProgress/(float)_workTotal);
		int resPrev = Mathf.FloorToInt(prevWorkPercent * _resourceTotal);

		// workAmt is rounded to a whole number, so a call with less than 0.5 work adds no
		// progress.
		_workProgress += Mathf.RoundToInt(workAmt);
		// Units come from the difference of floored totals before and after the work, so
		// fractional progress carries over between calls. Example: total 5, work total 20:
		// progress 0 to 3 gives floor(0.75) = 0, returning 0; then 3 to 5 gives floor(1.25) = 1,
		// returning 1.
		if (resPrev < ResourceRemaining) {
			resPerWork = ResourceRemaining - resPrev;
		}
		if (CBProgressChanged != null) {
			CBProgressChanged(this);
		}

		UpdateParentDamageMaterial();

		if (_workProgress >= _workTotal) {
			if (_deepMining) {
				// change this back to floor
				Cell cell = ParentAsEntity.PrimaryCell;
				ParentAsEntity.Destroy();
				GameEntity dirt = cell.SpawnEntity("floor_dirt");
				dirt.UpdateVisuals();
			}
			else {
				ParentAsEntity.Destroy();
			}
		}
		return resPerWork;
	}

	void OnMaterialPropertiesChanged(Renderer r, MaterialPropertyBlock mp) {
		UpdateParentDamageMaterial();
	}

	/// <summary>
	/// Reads each renderer's current block first so its other properties are kept. It sets
	/// "_DamageAmount" when any of that renderer's materials declares it, then writes the block
	/// back. One block instance is reused for all renderers.
	/// </summary>
	void UpdateParentDamageMaterial() {
		foreach (KeyValuePair<Renderer, Material[]> kvp in ParentAsEntity.GameObjectComp.Materials) {
			kvp.Key.GetPropertyBlock(_matPropertyBlock);
			foreach (Material m in kvp.Value) {
				if (m.HasProperty("_DamageAmount")) {
					_matPropertyBlock.SetFloat("_DamageAmount", WorkProgressPercent);
					break;
				}
			}
			kvp.Key.SetPropertyBlock(_matPropertyBlock);
		}
	}

	public override bool SetFromXml(XmlElement element) {
		if (!base.SetFromXml(element)) {
			return false;
		}

		if (!XmlUtil.XmlNodeBoolValue(element, "deep_mine", out _deepMining)) {
			_deepMining = false;
		}
		if (!XmlUtil.XmlNodeStringValue(element, "resource_item", out _resourceItem)) {
		}
		if (!XmlUtil.XmlNodeIntValue(element, "amount", out _resourceTotal)) {
			_resourceTotal = 0;
		}
		if (!XmlUtil.XmlNodeIntValue(element, "work_amount", out _workTotal)) {
			_workTotal = 10;
		}

		return true;
	}
	public override void OnSaveGame(XmlWriter writer) {
		base.OnSaveGame(writer);
		WriteSaveStartElement(writer);

		// Either selection type is saved as one "mselect" flag; OnLoadGame picks the type again
		// from _deepMining, which is set from the XML definition, not the save.
		if (Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(ParentAsEntity, SelectionManager.EMultiSelectType.Mining) ||
			Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(ParentAsEntity, SelectionManager.EMultiSelectType.DeepMining)) {
			writer.WriteElementString("mselect","True");
		}
		else {
			writer.WriteElementString("mselect","False");
		}
		writer.WriteElementString("wp",_workProgress.ToString());

		writer.WriteEndElement();
	}
	public override void OnLoadGame(XmlNode node) {
		base.OnLoadGame(node);

		XmlElement element = node as XmlElement;
		bool isSelected = false;
		XmlUtil.XmlNodeBoolValue(element, "mselect", out isSelected);
		
		if (isSelected) {
			Singleton<GameManager>.Instance.SelectionMgr.AddToSelection(ParentAsEntity, _deepMining ? SelectionManager.EMultiSelectType.DeepMining : SelectionManager.EMultiSelectType.Mining);
		}
		if (!XmlUtil.XmlNodeIntValue(element, "wp", out _workProgress)) {
			_workProgress = 0;
		}
	}
}
