/*
 * Runs a ResourceDistributionGroup for one resource generator as a coroutine that waits while the
 * game is paused, and reports the consumers it reaches. Init must be called before Run. Run
 * creates the group once, then steps it each tick until it finishes, is stopped, or this object is
 * destroyed. The found consumers are then passed to CBDistributionComplete, and the group is reset
 * for the next Run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GDResourceDistributer : GameData
{
	private YieldRoutine _updateTask;
	private CResourceGen _resGenerator;
	private ResourceDistributionGroup _distributer;

	private List<CResourceConsumer> _foundConsumers;

	public Action<GDResourceDistributer, CResourceConsumer> CBFoundConsumer;
	public Action<GDResourceDistributer, List<CResourceConsumer>> CBDistributionComplete;

	private bool _running;
	private float _updateSpeed;

	public GDResourceDistributer()
	{
		_running = false;
		// Each instance picks its own step delay between 0.1 and 0.15, which UpdateTask waits
		// between group steps.
		_updateSpeed = UnityEngine.Random.Range(0.1f,0.15f);
	}

	public void Init(CResourceGen resGen)
	{
		_resGenerator = resGen;
		_foundConsumers = new List<CResourceConsumer>();
	}
	
	public void Run()
	{
		if(_running)
		{
			return;
		}

		if(_resGenerator == null)
		{
			Debug.LogError(this + " :: Unable To Start. Resource Generator is null!");
			return;
		}

		if(_distributer == null)
		{
			// The group is kept across runs; only its search state is reset by Clear.
			_distributer = new ResourceDistributionGroup(_resGenerator.MaxResourceOutput, _resGenerator);
			_distributer.CBConsumerFound += OnGroupFoundConsumer;
		}

		_running = true;
		_updateTask = new YieldRoutine(UpdateTask(), false);
	}

	private void OnGroupFoundConsumer(CResourceConsumer consumer)
	{
		CBFoundConsumer?.Invoke(this, consumer);
	}

	public bool IsRunning
	{
		get
		{
			return _running;
		}
	}

	public void Clear()
	{
		_distributer.Reset();

		if(_updateTask != null)
		{
			_updateTask.Cancel();
			_updateTask = null;

		}

	}

    public override void Destroy()
    {

        if(_distributer != null)
		{
			_distributer.Destroy();
			_distributer = null;
		}
		
		if(_updateTask != null)
		{
			_updateTask.Cancel();
			_updateTask = null;
		}

		CBDistributionComplete = null;
		CBFoundConsumer = null;

		_resGenerator = null;

        base.Destroy();
    }

    private Enums.ECellLayer ResTypeToLayer(Enums.EResourceType resType)
	{
		Enums.ECellLayer retVal = Enums.ECellLayer.PowerConduit;

		switch(resType)
		{
			case Enums.EResourceType.Power:
				retVal = Enums.ECellLayer.PowerConduit;
				break;
			case Enums.EResourceType.Water:
				retVal = Enums.ECellLayer.WaterConduit;
				break;
		}

		return retVal;
	}

	private IEnumerator UpdateTask()
	{
		// Each loop pass advances the search by one ring of conduit cells; while the game is
		// paused, no step is taken.
		while(!Destroyed && _running && _distributer.Update())
		{
			while(GameManager.Instance.TimeMgr.GameSpeedMode == EGameSpeedMode.Paused)
			{
				yield return null;
			}

			yield return new YTWaitForSeconds(_updateSpeed, true);
		}

		_foundConsumers.Clear();
		// The consumers are copied into a separate list because Clear, called next, resets the
		// group and empties its set.
		_foundConsumers.AddRange(_distributer.ConsumersFound);

		CBDistributionComplete?.Invoke(this, _foundConsumers);
		Clear();

		// _running is cleared only after the callback and reset, so a Run called from inside
		// CBDistributionComplete returns without starting.
		_running = false;
	}

}
