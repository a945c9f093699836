/*
 * Loads one or more model prefabs from the game data resource store, based on a resource path and
 * a connection type, and hands out fresh copies of them by index. Loading happens either in the
 * two-argument constructor or at the end of SetFromXml, which first reads the path, connect type
 * and scale. Load picks the path suffixes for the connection type, and AttemptResourceLoad appends
 * each prefab it finds to _loadedModels. Clone returns the same object, so every entity built from
 * this definition shares one loaded list.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;

public class CGraphicModel : EntityComponent
{
	public enum EConnectedType
	{
		Single,			// Resource has no variation.
		Cardinal,		// Resource has 16 variations attempting to be loaded, each additional resource I.D. is a one-hot encoded 4 bit value.
		Full,			// Resource has full variations.
		SelectRnd		// Select One Of
	}

	private string _resourcePath;
	private EConnectedType _connectedType;
	private List<GameObject> _loadedModels;

	private float _modelScale;


	public CGraphicModel() : base()
	{
		_resourcePath = String.Empty;
		_connectedType = EConnectedType.Single;
		_loadedModels = new List<GameObject>();

		_modelScale = 1.0f;
	}

	public CGraphicModel(string resourcePath, EConnectedType connectType)
	{
		_resourcePath = resourcePath;
		_connectedType = connectType;
		_loadedModels = new List<GameObject>();
		
		_modelScale = 1.0f;

		Load();
	}



	public string ResourcePath
    {
        get { return _resourcePath; }
        set { _resourcePath = value; }
    }

	public float ModelScale
    {
        get { return _modelScale; }
    }

	public int LoadedModelsCount
    {
        get { return _loadedModels.Count; }
    }

	public EConnectedType ConnectType
    {
        get { return _connectedType; }
    }

	public GameObject GetInstance(int index = 0)
    {
		// Valid indexes run from 0 to LoadedModelsCount - 1; an out-of-range index logs an error
		// and returns null, so callers must handle null.
		if(index < 0 || index >= _loadedModels.Count)
        {
			Debug.LogError($"{this} :: Error Getting GameObject Instance At Index({index}). Index out of bounds. Loaded Model Count: {_loadedModels.Count}");
			return null;
        }
		GameObject newModel = GameObject.Instantiate(_loadedModels[index]); // imporant, need to instantiate a copy, otherwise it can be unloaded from cache with resource manager later.
		newModel.name = _loadedModels[index].name;
		return newModel;
    }

	private void Load()
    {

		// Each case builds candidate paths as the base path plus "_" and a suffix; for example, a
		// Cardinal model at "walls/fence" tries "walls/fence_0" through "walls/fence_15".
		switch(_connectedType)
        {
			case EConnectedType.Single:
				{
					AttemptResourceLoad(_resourcePath);
					break;
				}
			case EConnectedType.Cardinal:
				{
					for (int i = 0; i < 16; i++) // 16 variations, 4 bits, cardinal directions.
					{
						string variationPath = _resourcePath + "_" + i;
						AttemptResourceLoad(variationPath);
					}
					break;
				}
			case EConnectedType.Full:
				{
					// load every single resource if it exists.
					for (int i = 0; i < NumUtil.sumBitMask.Length; i++)
					{
						string variationPath = _resourcePath + "_" + NumUtil.sumBitMask[i];
						AttemptResourceLoad(variationPath);
					}
					break;
				}
			case EConnectedType.SelectRnd:
				{
					// load sequential variations until one is missing.
					for (int i = 0; Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>(_resourcePath + "_" + i) != null; i++)
					{
						// The loop condition has already checked that this suffix exists, so
						// loading stops at the first gap; with "_0", "_1" and "_3" present, only
						// two models load.
						AttemptResourceLoad(_resourcePath + "_" + i);
					}
					break;
				}
		}
    }

	/// <summary>
	/// A missing resource is logged and left out, so later variations shift down one index; if "_3"
	/// is missing in Cardinal mode, "_4" ends up at index 3 for GetInstance.
	/// </summary>
	private bool AttemptResourceLoad(string resourcePath)
    {
		GameObject model = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>(resourcePath);
		if (model == null)
		{
			Debug.LogError($"{this} :: No Graphic Resource Found At Path: {resourcePath}");
			return false;
		}

		_loadedModels.Add(model);

		return true;
	}

	public override bool SetFromXml(XmlElement element)
	{
		if(!base.SetFromXml(element))
        {
			return false;
        }

        // A missing resource_path fails the whole parse, while connect_type and model_scale fall
        // back to Single and 1.0.
        if (!XmlUtil.XmlNodeStringValue(element, "resource_path", out _resourcePath)) {
			Debug.LogError(this + " :: Error Parsing Resource Path");
			return false;
		}


		object value = null;
		if(XmlUtil.XmlNodeEnumValue(element, "connect_type", typeof(EConnectedType), out value))
        {
			_connectedType = (EConnectedType)value;
        }
        else
        {
			_connectedType = EConnectedType.Single;
        }

		if (!XmlUtil.XmlNodeFloatValue(element, "model_scale", out _modelScale))
		{
			_modelScale = 1.0f;
		}

		// Loading only into an empty list keeps a repeated call from appending the same models a
		// second time.
		if (_loadedModels.Count == 0)
		{
			Load();
		}

		return true;
	}

	public override EntityComponent Clone()
	{
		return this; // graphic models are shared, not cloned.
	}
}
