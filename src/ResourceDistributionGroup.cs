/*
 * Searches outward from a resource generator's occupied footprint cells along built conduits of
 * the matching layer, one ring of cells per Update call. Cells popped from the frontier have their
 * conduit level set to zero, and newly reached conduit cells are given a level. Structures on each
 * processed cell are checked for consumers of the same resource, which are collected once each and
 * announced through CBConsumerFound. Reset restarts the search from the generator, and Update
 * returns false once the frontier is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceDistributionGroup
{
	private Stack<Cell> _openSet;
	private List<Cell> _workingSet;
	
	private HashSet<Cell> _visited;
	private HashSet<CResourceConsumer> _consumersFound;

	private float _startResourceLevel;
	private float _currentResourceLevel;

	private CResourceGen _resGenerator;
	private Enums.EResourceType _resType;

	public Action<CResourceConsumer> CBConsumerFound;

	public ResourceDistributionGroup(float resLevel, CResourceGen resGenerator)
	{
		_startResourceLevel = resLevel;
		_currentResourceLevel = _startResourceLevel;
		
		_resGenerator = resGenerator;
		_resType = resGenerator.ResourceType;
		_openSet = new Stack<Cell>();
		_consumersFound = new HashSet<CResourceConsumer>();
		_workingSet = new List<Cell>();
		_visited = new HashSet<Cell>();
		// Reset seeds the frontier, so a new group is ready for its first Update.
		Reset();
	}

	public void Reset()
	{
		_openSet.Clear();
		_visited.Clear();
		_workingSet.Clear();
		_consumersFound.Clear();
		
		//add generators cell to the open set
		
		foreach(KeyValuePair<Cell, EFootprintCellType> kvp in _resGenerator.ParentAsEntity.Footprint)
		{
			// Only occupied footprint cells start the search; the generator's other footprint cell
			// types are skipped.
			if(kvp.Value == EFootprintCellType.Occupied)
			{
				_openSet.Push(kvp.Key);
			}
		}
	}

	public void Destroy()
	{
		_openSet.Clear();
		_openSet = null;
		_visited.Clear();
		_visited = null;
		_workingSet.Clear();
		_workingSet = null;
		_consumersFound.Clear();
		_consumersFound = null;

		_resGenerator = null;

		CBConsumerFound = null;
	}

	public HashSet<CResourceConsumer> ConsumersFound
	{
		get
		{
			return _consumersFound;
		}
	}


	/// <summary>
	/// Returns true while newly reached cells wait for the next call, and false when none are left
	/// or Destroy has run. The frontier is first drained into the working set, so cells pushed
	/// during this call are handled in the next call, not this one.
	/// </summary>
	public bool Update()
	{
		if(_openSet == null)
		{
			return false;
		}

		while(_openSet.Count > 0)
		{
			Cell c = _openSet.Pop();
			_workingSet.Add(c);
			
			NotifyConduitExit(c);
		}
		
		foreach(Cell c in _workingSet)
		{
			PushAdjacentCells(c);
			DeliverResourceCheck(c);
		}
		
		_workingSet.Clear();
		
		if(_openSet.Count == 0)
		{
			return false;
		}

		return true;
	}

	private void DeliverResourceCheck(Cell c)
	{
		//if the cell has a structure on it, see if it can accept more resource from this
		//generator. if it can, then do it

		CellLayer structLayer = c.GetCellLayer(Enums.ECellLayer.Structure);

		if(structLayer.EntityCount > 0)
		{
			foreach(GameEntity structure in structLayer.Entities)
			{
				// The structure counts for this cell only if its footprint marks the cell
				// occupied, avoid or require-wall.
				if(structure.Footprint[c] == EFootprintCellType.Occupied || structure.Footprint[c] == EFootprintCellType.Avoid || structure.Footprint[c] == EFootprintCellType.RequireWall)
				{
					//get all consumers from this structure, if it has any
					try
					{
						lock(structure.Components)
						{
							foreach(EntityComponent ec in structure.Components)
							{
								CResourceConsumer consumer = ec as CResourceConsumer;
								
								if(consumer == null)
								{
									continue;
								}
								
								//test if this thing is an active consumer
								if(ValidConsumerForDelivery(consumer))
								{
									CBConsumerFound?.Invoke(consumer);
									
									if (!_consumersFound.Contains(consumer))
									{
										_consumersFound.Add(consumer);
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						Debug.LogError(this + " :: Error During Resource Delivery Check. Details: " + e.ToString());
					}
				}
			}
		}
	}

	private bool ValidConsumerForDelivery(CResourceConsumer consumer)
	{
		if(consumer.ResourceType != _resGenerator.ResourceType)
		{
			return false;
		}

		if(consumer.ParentAsEntity == null)
		{
			return false;
		}

		if(!GenUtil.IsEntityBuilt(consumer.ParentAsEntity))
		{
			return false;
		}

		if(!consumer.Parent.Enabled)
		{
			return false;
		}
		
		EStructure structure = consumer.Parent as EStructure;

		if(structure != null && structure.DurabilityBelowDisableThreshold())
		{
			return false;
		}
		
		// Because found consumers are rejected here, CBConsumerFound fires at most once per
		// consumer until Reset.
		if (_consumersFound.Contains(consumer))
		{
			return false;
		}

		return true;
	}

	private void PushAdjacentCells(Cell c)
	{
		//for each cell adjacent (non-diagonal) if it's a conduit then push it onto the stack

		for(int i=1;i<8;i+=2)
		{
			Cell aCell = c.GetNeighbor((Enums.ECellNeighorDirection)i);
			
			if(aCell == null)
			{
				continue;
			}

			if(aCell.GetCellLayer(ResTypeToLayer).EntityCount == 0)
			{
				continue;
			}

			// Neighbours are marked visited when pushed, so a conduit cell reachable from two
			// cells is queued only once.
			if(_visited.Contains(aCell))
			{
				continue;
			}

			// Only the first entity on the conduit layer decides whether the cell counts as built.
			if (!GenUtil.IsEntityBuilt(aCell.GetCellLayer(ResTypeToLayer).Entities[0]))
			{
				continue;
			}

			//add the cell to the open list
			_visited.Add(aCell);
			_openSet.Push(aCell);
			NotifyConduitEnter(aCell);
		}
		
		//add the cell to the closed list
		_visited.Add(c);
	}

	private Enums.ECellLayer ResTypeToLayer
	{
		get
		{
			Enums.ECellLayer retVal = Enums.ECellLayer.PowerConduit;
			
			switch(_resType)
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
	}

	private void NotifyConduitExit(Cell c)
	{
		CellLayer layerConduit = c.GetCellLayer(ResTypeToLayer);

		if(layerConduit.EntityCount == 0)
		{
			return;
		}

		GameEntity e = layerConduit.Entities[0];

		if(e is EPowerConduit)
		{
			EPowerConduit conduit = e as EPowerConduit;

			if(conduit != null)
			{
				// A conduit leaving the frontier is set back to zero, so cells this group has
				// passed keep a level of zero.
				conduit.SetResourceLevel(0.0f);
			}
		}

		if (e is EWaterConduit)
		{
			EWaterConduit conduit = e as EWaterConduit;

			if (conduit != null)
			{
				conduit.SetResourceLevel(0.0f);
			}
		}
	}

	private void NotifyConduitEnter(Cell c)
	{
		CellLayer layerConduit = c.GetCellLayer(ResTypeToLayer);

		if(layerConduit.EntityCount == 0)
		{
			return;
		}

		GameEntity e = layerConduit.Entities[0];

		if(e is EPowerConduit)
		{
			EPowerConduit conduit = e as EPowerConduit;

			if(conduit != null)
			{
				// _currentResourceLevel is only ever set to the start level, so this value is
				// start over start, for example 50 / 50 = 1.
				conduit.SetResourceLevel(_currentResourceLevel / _startResourceLevel);
			}
		}

		if (e is EWaterConduit)
		{
			EWaterConduit conduit = e as EWaterConduit;

			if (conduit != null)
			{
				conduit.SetResourceLevel(_currentResourceLevel / _startResourceLevel);
			}
		}
	}
}
