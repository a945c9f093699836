/*
 * Keeps a registry of entity components. Each added component gets a sequential instance ID and is
 * indexed by that ID and by its exact runtime type in two parallel maps. If it has an update
 * frequency, it also goes into a per-frame update list. Template components get an ID and are
 * announced, but they stay out of the type indexes and the update list. Update drives realtime
 * components every frame and throttles Low, Medium and High components with three shared timers.
 * Reset empties every index and restarts IDs at zero.
 */
using System;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class ComponentsManager : IManager, IManagerUpdate
{
	private Dictionary<int, EntityComponent> _components = null;
	private List<CGraphicModel> _graphicComponents = null;
	private List<EntityComponent> _updateComponents = null;
	/// <summary>
	/// Both type maps are keyed by GetType(), the exact runtime type, so a lookup for a base type
	/// does not find instances of its subclasses.
	/// </summary>
	private Dictionary<Type, HashSet<EntityComponent>> _componentsByTypeListSimple = null;
	private Dictionary<Type, Dictionary<int, EntityComponent>> _componentsByTypeList = null;

	private int _nextInstanceID = 0;
	
	// Component Update Frequencies
	private float lowFrequencyMax = 1f;
	/// <summary>
	/// Each max is the interval in seconds between throttled updates for its tier and is also the
	/// delta handed to those components: 1 s for Low, 0.25 s for Medium and 0.05 s for High.
	/// </summary>
	private float medFrequencyMax = 0.25f;
	private float highFrequencyMax = 0.05f;
	
	private float lowFrequncyCounter = 0f;
	private float medFrequencyCounter = 0f;
	private float highFrequencyCounter = 0f;
	
	public Action<EntityComponent> CBComponentAdded;
	public Action<EntityComponent> CBComponentRemoved;

	public ComponentsManager()
	{
		_components = new Dictionary<int, EntityComponent>();
		_componentsByTypeListSimple = new Dictionary<Type, HashSet<EntityComponent>>();
		_graphicComponents = new List<CGraphicModel>();
		_updateComponents = new List<EntityComponent>();
		_componentsByTypeList = new Dictionary<Type, Dictionary<int, EntityComponent>>();
		
		_nextInstanceID = 0;
	}

	public EntityComponent AddComponent(EntityComponent component, bool isTemplate)
	{
		if (component == null)
		{
			Debug.LogError(this + " :: Error Adding Component. Component is null.");
			return null;
		}
		else if (component.Parent == null)
		{
			Debug.LogError(this + " :: Error Adding Component(" + component.TypeName + "). Component Parent Is null!");
			return null;
		}

		// IDs come from a counter that only grows until Reset, so within a session each added
		// component gets its own key in _components.
		component.InstanceID = _nextInstanceID;

		_nextInstanceID++;
		_components.Add(component.InstanceID, component);

		// The type bucket is created even for templates, so a later FindComponents on that type
		// returns this shared, possibly empty set rather than a fresh one.
		if (!_componentsByTypeList.ContainsKey(component.GetType()))
		{
			_componentsByTypeList.Add(component.GetType(), new Dictionary<int, EntityComponent>());
		}

		if (!isTemplate)
		{
			_componentsByTypeList[component.GetType()].Add(component.InstanceID, component);
		}

		if (!_componentsByTypeListSimple.ContainsKey(component.GetType()))
		{
			_componentsByTypeListSimple.Add(component.GetType(), new HashSet<EntityComponent>());
		}

		if (!isTemplate)
		{
			_componentsByTypeListSimple[component.GetType()].Add(component);
		}
		
		// OnLoaded runs after indexing, so the component can already be found by ID and type when
		// it and the added callback run.
		component.OnLoaded();
		
		if (CBComponentAdded != null)
		{
			CBComponentAdded(component);
		}

		if (!isTemplate && component.UpdateFrequency != Enums.CUpdateFrequency.None)
		{
			_updateComponents.Add(component);
		}

		return component;
	}

	private CGraphicModel FindGraphicsComponent(string ResourcePath)
	{
		for (int i = 0; i < _graphicComponents.Count; i++)
		{
			CGraphicModel graphicsComp = _graphicComponents[i];
			if (graphicsComp != null && graphicsComp.ResourcePath == ResourcePath)
			{
				return graphicsComp;
			}
		}

		return null;
	}

	public EntityComponent FindComponent<T>(EntityComponent comp) where T : EntityComponent
	{
		foreach (KeyValuePair<int, EntityComponent> pair in _components)
		{
			if (pair.Value == comp)
			{
				// Returns comp cast to T only if that very reference is registered; otherwise, or
				// if the cast fails, the result is null.
				return comp as T;
			}
		}

		return null;
	}

	public HashSet<EntityComponent> FindComponents<T>() where T : EntityComponent
	{
		if (_componentsByTypeListSimple.ContainsKey(typeof(T)))
		{
			// The returned set is the live internal bucket, so adding to or removing from it
			// changes the registry; an unknown type gets a new empty set on each call.
			return _componentsByTypeListSimple[typeof(T)];
		}

		return new HashSet<EntityComponent>();
	}

	public void RemoveComponent(EntityComponent component, bool forceRemoveGraphicComponent = false)
	{
		if (component.GetType().Equals(typeof(CCurrencyCapProvider)))
		{
		}

		_components.Remove(component.InstanceID);
		
		if (component.UpdateFrequency != Enums.CUpdateFrequency.None)
		{
			_updateComponents.Remove(component);
		}

		if (_componentsByTypeList.ContainsKey(component.GetType()))
		{
			_componentsByTypeList[component.GetType()].Remove(component.InstanceID);
		}
		if (_componentsByTypeListSimple.ContainsKey(component.GetType()))
		{
			_componentsByTypeListSimple[component.GetType()].Remove(component);
		}

		if (forceRemoveGraphicComponent && component is CGraphicModel)
		{
			_graphicComponents.Remove((CGraphicModel)component);
		}

		if (CBComponentRemoved != null)
		{
			CBComponentRemoved(component);
		}
	}

	public void UpdateRaw(float deltaTime)
	{
	}

	public void Update(float deltaTime)
	{
		lowFrequncyCounter += deltaTime;
		medFrequencyCounter += deltaTime;
		highFrequencyCounter += deltaTime;
		
		// Example with 0.02 s frames: the High counter reaches 0.06 on the third frame and exceeds
		// 0.05, so every High component gets Update(0.05), and the counter is set to 0 after the
		// loop, dropping the extra 0.01.
		for (int i = 0; i < _updateComponents.Count; i++)
		{
			EntityComponent component = _updateComponents[i];
			
			if (component != null)
			{
				if (component.UpdateFrequency == Enums.CUpdateFrequency.Realtime)
				{
					_updateComponents[i].Update(deltaTime);
				}
				else
				{
					switch (component.UpdateFrequency)
					{
						case Enums.CUpdateFrequency.Low:
							if (lowFrequncyCounter > lowFrequencyMax)
							{
								component.Update(lowFrequencyMax);
							}
							break;
						case Enums.CUpdateFrequency.Medium:
							if (medFrequencyCounter > medFrequencyMax)
							{
								component.Update(medFrequencyMax);
							}
							break;
						case Enums.CUpdateFrequency.High:
							if (highFrequencyCounter > highFrequencyMax)
							{
								component.Update(highFrequencyMax);
							}
							break;
					}
				}
			}
		}

		// Counters are reset only after every component has been checked, so all components of a
		// tier fire in the same frame.
		if (lowFrequncyCounter > lowFrequencyMax)
		{
			lowFrequncyCounter = 0f;
		}

		if (medFrequencyCounter > medFrequencyMax)
		{
			medFrequencyCounter = 0f;
		}

		if (highFrequencyCounter > highFrequencyMax)
		{
			highFrequencyCounter = 0f;
		}
	}
	
	public void OnGameModeChange(GameMode mode)
	{
	}
	
	public void Reset()
	{
		_components.Clear();
		_componentsByTypeList.Clear();
		_componentsByTypeListSimple.Clear();
		_graphicComponents.Clear();
		_updateComponents.Clear();
		CBComponentAdded = null;
		CBComponentRemoved = null;
		_nextInstanceID = 0;
	}
}
