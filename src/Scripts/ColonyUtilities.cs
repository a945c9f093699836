/*
 * Tracks, per resource type, the generator and consumer components of world entities and
 * periodically totals their output, consumption and power fuel, raising the change callbacks only
 * when a total moves. The constructor subscribes to the WorldManager entity add and remove events,
 * which fill and prune the per-type lists. Start launches a YieldRoutine loop that recomputes
 * consumption, waits a frame, then recomputes generator output and fuel. Each per-type list is
 * created together with its zero total entry, so the update passes can index the totals directly.
 * Destroy unsubscribes, clears everything and cancels the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ColonyUtilities
{
  /// <summary>
  /// Lists are keyed by the component's ResourceType and are not removed once created, so a type
  /// seen once keeps a possibly empty list.
  /// </summary>
  private Dictionary<Enums.EResourceType, List<CResourceGen>> _resGenerators;
  private Dictionary<Enums.EResourceType, List<CResourceConsumer>> _resConsumers;
  private Dictionary<Enums.EResourceType, float> _bufferPercents;
  /// <summary>
  /// Per type, the sum of ResourceLevel over the consumers that UpdateConsumerData counts.
  /// </summary>
  private Dictionary<Enums.EResourceType, int> _resConsumptionAmounts;
  /// <summary>
  /// Per type, the sum of MaxResourceOutput over enabled generators that can currently output,
  /// refreshed by UpdateGeneratorData.
  /// </summary>
  private Dictionary<Enums.EResourceType, int> _resMaxOutputAmounts;
  private float _fuelLevelPercent;
  private YieldRoutine _updateRoutine;
  // reference to world manager
  private WorldManager _worldMgr;

  public Action<ColonyUtilities, Enums.EResourceType, float> CBBufferPercentChanged;
  public Action<ColonyUtilities, Enums.EResourceType, int> CBTotalConsumptionChanged;
  public Action<ColonyUtilities, Enums.EResourceType, int> CBTotalOutputChanged;
  public Action<ColonyUtilities, Enums.EResourceType, float> CBPowerFuelPercentChanged;

	public ColonyUtilities(WorldManager wm)
	{
    _worldMgr = wm;
    _resGenerators = new Dictionary<Enums.EResourceType, List<CResourceGen>>();
    _resConsumers = new Dictionary<Enums.EResourceType, List<CResourceConsumer>>();
    _resMaxOutputAmounts = new Dictionary<Enums.EResourceType, int>();
    _resConsumptionAmounts = new Dictionary<Enums.EResourceType, int>();
    _bufferPercents = new Dictionary<Enums.EResourceType, float>();
    _fuelLevelPercent = 0;
    // These subscriptions are undone in Destroy, which must run before the WorldManager outlives
    // this object's use.
    wm.OnEntityAddedCB += OnWorldEntityAdded;
    wm.OnEntityRemovedCB += OnWorldEntityRemoved;
	}
  
  /// <summary>
  /// Returns null for a type no generator was ever registered under; otherwise it returns the
  /// dictionary's own list, which may be empty after removals.
  /// </summary>
  public List<CResourceGen> ResourceGenerators(Enums.EResourceType ResourceType)
  {
    if (!_resGenerators.ContainsKey(ResourceType)) return null;
    return _resGenerators[ResourceType];
  }
  public List<CResourceConsumer> ResourceConsumers(Enums.EResourceType ResourceType)
  {
    if (!_resConsumers.ContainsKey(ResourceType)) return null;
    return _resConsumers[ResourceType];
  }

  // fuel is only tracked for power generators
  public float PowerFuelLevelPercent { get { return _fuelLevelPercent; } }

  /// <summary>
  /// Returns 0 for unknown types; the value is only as fresh as the last update pass.
  /// </summary>
  public int TotalResourceConsumption(Enums.EResourceType ResourceType)
  {
    if (!_resConsumptionAmounts.ContainsKey(ResourceType)) return 0;
    return _resConsumptionAmounts[ResourceType];
  }

  public int TotalResourceMaxOutput(Enums.EResourceType ResourceType)
  {
    if (!_resMaxOutputAmounts.ContainsKey(ResourceType)) return 0;
    return _resMaxOutputAmounts[ResourceType];
  }

  public float BufferPercent(Enums.EResourceType ResourceType)
  {
    if (_bufferPercents.ContainsKey(ResourceType)) return _bufferPercents[ResourceType];
    return 0;
  }

  private void OnWorldEntityAdded(GameEntity e)
  {
    // Blueprints are left out of every list until they are real entities.
    if (e.IsBuildBlueprint) return;

    // detect resource generators
    CResourceGen resGen = e.FindComponent<CResourceGen>();
    // Only one generator component per entity is looked up, while consumers may be several.
    if (resGen != null)
    {
      if (_resGenerators.ContainsKey(resGen.ResourceType))
      {
        // The Contains check keeps a component from being listed twice if the same entity is
        // reported added again.
        if (!_resGenerators[resGen.ResourceType].Contains(resGen)) _resGenerators[resGen.ResourceType].Add(resGen);
      }
      else
      {
        _resGenerators.Add(resGen.ResourceType, new List<CResourceGen>());
        // The total entry is created with the list so UpdateGeneratorData can read
        // _resMaxOutputAmounts[type] without a missing-key error.
        _resMaxOutputAmounts.Add(resGen.ResourceType, 0);
        _resGenerators[resGen.ResourceType].Add(resGen);
      }
    }

    // detect resource consumers
    List<CResourceConsumer> resConsumers = e.FindComponents<CResourceConsumer>();
    if (resConsumers != null && resConsumers.Count > 0)
    {
      foreach (CResourceConsumer rc in resConsumers)
      {
        if (_resConsumers.ContainsKey(rc.ResourceType))
        {
          if (!_resConsumers[rc.ResourceType].Contains(rc)) _resConsumers[rc.ResourceType].Add(rc);
        }
        else
        {
          _resConsumers.Add(rc.ResourceType, new List<CResourceConsumer>());
          _resConsumptionAmounts.Add(rc.ResourceType, 0);
          _resConsumers[rc.ResourceType].Add(rc);
        }
      }
    }
  }

  /// <summary>
  /// Removal leaves the type's key and total in place; the next update recomputes the sum from the
  /// shorter list and raises the callback if it differs.
  /// </summary>
  private void OnWorldEntityRemoved(GameEntity e)
  {
    // remove resource generator
    CResourceGen resGen = e.FindComponent<CResourceGen>();
    if (resGen != null)
    {
      if (_resGenerators.ContainsKey(resGen.ResourceType)) _resGenerators[resGen.ResourceType].Remove(resGen);
    }

    // remove resource consumers
    List<CResourceConsumer> resConsumers = e.FindComponents<CResourceConsumer>();
    if (resConsumers != null)
    {
      foreach (CResourceConsumer rc in resConsumers)
      {
        if (_resConsumers.ContainsKey(rc.ResourceType)) _resConsumers[rc.ResourceType].Remove(rc);
      }
    }
  }

  public void Start()
  {
    // Cancelling the previous routine first keeps only one update loop running when Start is
    // called again.
    if (_updateRoutine != null) _updateRoutine.Cancel();
    _updateRoutine = new YieldRoutine(YieldUpdate());
  }

  public void Stop()
  {
    if (_updateRoutine != null)
    {
      _updateRoutine.Cancel();
      _updateRoutine = null;
    }
  }

  IEnumerator YieldUpdate()
  {
    while (true)
    {
      // Consumers and generators are refreshed on separate frames, splitting the work.
      UpdateConsumerData();
      yield return null;
      UpdateGeneratorData();

      // Waits between 1.5 and 2 seconds, since Random.value lies between 0 and 1.
      yield return new YTWaitForSeconds(1.5f + UnityEngine.Random.value * 0.5f);
    }
  }

  private void UpdateConsumerData()
  {
    foreach (Enums.EResourceType resType in _resConsumers.Keys)
    {
      List<CResourceConsumer> res = _resConsumers[resType];
      int numRes = 0;
      for (int i = 0; i < res.Count; i++)
      {
        CResourceConsumer con = res[i];
        // Example: consumers at 5, 3 and 2 where the 2 has no resource connection give a total of
        // 8.
        if (con == null || con.Parent == null || !con.Parent.Enabled || !con.HasResourceConnection())
          continue;
        numRes += con.ResourceLevel;
      }

      // The callback fires only when the recomputed sum differs from the stored one.
      if (numRes != _resConsumptionAmounts[resType])
      {
        _resConsumptionAmounts[resType] = numRes;
        if (CBTotalConsumptionChanged != null) CBTotalConsumptionChanged(this, resType, _resConsumptionAmounts[resType]);
      }
    }
  }

  private void UpdateGeneratorData()
  {
    float totalFuel = 0.0f;
    float totalFuelCapacity = 0.0f;

    foreach (Enums.EResourceType resType in _resGenerators.Keys)
    {
      int numOutput = 0;
      foreach (CResourceGen res in _resGenerators[resType])
      {
        if (res == null || res.Parent == null || !res.Parent.Enabled)
          continue;
        // resources only contribute to the total amount if they have enough fuel and resources to use
        if (!res.CanOutputResource()) continue;
        
        numOutput += res.MaxResourceOutput;
      }

      if (numOutput != _resMaxOutputAmounts[resType])
      {
        _resMaxOutputAmounts[resType] = numOutput;
        if (CBTotalOutputChanged != null) CBTotalOutputChanged(this, resType, _resMaxOutputAmounts[resType]);
      }
    }

    // update fuel level for power
    if(_resGenerators != null && _resGenerators.ContainsKey(Enums.EResourceType.Power))
    {
      // Fuel sums every listed power generator, including disabled ones and those that cannot
      // output, unlike the output total above.
      foreach (CResourceGen res in _resGenerators[Enums.EResourceType.Power])
      {
        totalFuel += res.CurrentFuelLevel;
        totalFuelCapacity += res.MaxFuelLevel;
      }
    }
    // Example: two power generators holding 30 and 50 of 100 each give 80 / 200 = 0.4; no capacity
    // gives 0.
    float newFuelPercent = totalFuelCapacity > 0.0f ? totalFuel / totalFuelCapacity : 0.0f;
    if(newFuelPercent != _fuelLevelPercent)
    {
      _fuelLevelPercent = newFuelPercent;
      if (CBPowerFuelPercentChanged != null)
        CBPowerFuelPercentChanged(this, Enums.EResourceType.Power, _fuelLevelPercent);
    }
  }

  /// <summary>
  /// Clears any referenced data pertaining to units in the game. Used for when we load a game, so everything is recrated from scractch
  /// </summary>
  public void ClearActiveData()
  {
    // Totals are cleared alongside their lists so the list-and-total pairing holds when entities
    // are re-added.
    _resConsumers.Clear();
    _resConsumptionAmounts.Clear();
    _resGenerators.Clear();
    _resMaxOutputAmounts.Clear();
    _bufferPercents.Clear();
  }

  public void Destroy()
  {
    Debug.Log(this + " :: Destroy.");

    _worldMgr.OnEntityAddedCB -= OnWorldEntityAdded;
    _worldMgr.OnEntityRemovedCB -= OnWorldEntityRemoved;

    ClearActiveData();

    // With these collections null, the instance cannot be started or queried again after Destroy.
    _resConsumers = null;
    _resGenerators = null;
    _bufferPercents = null;

    CBBufferPercentChanged = null;
    CBPowerFuelPercentChanged = null;
    CBTotalConsumptionChanged = null;
    CBTotalOutputChanged = null;

    if (_updateRoutine != null)
    {
      _updateRoutine.Cancel();
      _updateRoutine = null;
    }
  }
}
