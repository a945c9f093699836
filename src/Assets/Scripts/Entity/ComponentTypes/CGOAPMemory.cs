using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// Holds this agent's world state and the sensors that refresh it before planning.
/// </summary>
public class CGOAPMemory : EntityComponent
{
	protected GOAPState _worldState;

	// sensors that update this agent's memory.
	private List<GDGOAPSensor> _sensors;

	public CGOAPMemory() : base()
	{ }

	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
		_worldState = GOAPState.Instantiate(null);
		_sensors = new List<GDGOAPSensor>();
	}

	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);
		_worldState.Recycle();
		_worldState = null;
		foreach(GDGOAPSensor sensor in _sensors)
        {
			sensor.Destroy();
        }
		_sensors.Clear();
	}

	/// <summary>
	/// Only colonist agents get sensors: one new instance of every sensor type, bound to the agent.
	/// Each call adds another set.
	/// </summary>
	public void LoadSensors()
    {
		CGOAPAgent agent = _parent.FindComponent<CGOAPAgent>();
		if (agent.ParentColonist == null)
		{
			return;
		}

		List<GameData> sensors = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDGOAPSensor));

		foreach(GameData gd in sensors)
        {
			GDGOAPSensor sensor = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(gd.Name) as GDGOAPSensor;

			sensor.Agent = agent;
			sensor.InitSensor();
			_sensors.Add(sensor);
		}
	}

	public GOAPState State
    {
        get { return _worldState; }
    }

	public void UpdateSensors()
    {
		foreach(GDGOAPSensor sensor in _sensors)
        {
			// If the sensor is only for one profession, check it. If it isn't then we should not update it at all.
			if(!sensor.ShouldRunForCurrentProfession())
            {
				continue; // this sensor shouldn't be updated at all.
            }
			// Check if we should still be updating this sensor.
			if(sensor.UseUpdateTimer && Singleton<GameManager>.Instance.TimeMgr.TotalTimeSecondsRaw < sensor.NextUpdateTime)
            {
				continue;
            }
			
			sensor.Update(1.0f);
			sensor.SetNextUpdateTime();
        }
    }
}
