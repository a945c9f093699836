/*
 * Ties a scanner entity's power draw to whether its work spot is in use. On creation it asks the
 * power manager for a consumption request sized by power_needed from XML. It then hooks the first
 * unreserved interact spot named "sitscan": occupying that spot activates the request, and leaving
 * it deactivates it. Loading a saved entity recreates the request but hooks no spot.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class CSurfaceScanner : EntityComponent
{		
	//################################################
	// INSTANCE VARIABLES
	//################################################	
	// Work Properties
	private CInteractSpot _workSpot;
	
	// Power
	private PowerConsumptionRequest _powerRequest;
	/// <summary>
	/// Set only by SetFromXml, where a missing power_needed node leaves it at zero.
	/// </summary>
	private int _powerNeeded;
	
	//################################################
	// CONSTRUCTORS
	//################################################
	public CSurfaceScanner() : base()
	{
	}
	//################################################
	// OVERRIDE METHODS
	//################################################
	public override string SectionUIClass { get { return "UISectionSurfaceScanner"; } }
	public override string SectionUIHeaderStrID { get { return "uisecheader.scancontrol"; } }
	public override string SectionGuideTopicID { get { return "guidetopic_pois"; } }
	
	//################################################
	// PROPERTIES
	//################################################
	
	//################################################
	// ENTITY COMPONENT METHODS
	//################################################
	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
	}
	
	public override void OnParentEntityLoaded()
	{
		base.OnParentEntityLoaded();
		
		// Create Power Request
		_powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
	}
	
	public override void OnParentEntityCreated()
	{
		base.OnParentEntityCreated();

		// Create Power Request
		_powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
		
		// Work Spots
		List<CInteractSpot> interactComps = ParentAsEntity.GetInteractSpots();
		// Takes the first matching spot and stops, so any further "sitscan" spots are not watched.
		// If none matches, _workSpot stays null and WorkSpot returns null.
		foreach(CInteractSpot spot in interactComps)
		{
			if (!spot.Reserved && spot.UniqueName == "sitscan")
			{
				_workSpot = spot;
				_workSpot.CBOccupied += OnWorkSpotOccupied;
				_workSpot.CBUnccupied += OnWorkSpotUnOccupied;
				break;
			}
		}		
	}
	
	/// <summary>
	/// Both spot handlers rely on _powerRequest, which OnParentEntityCreated creates before hooking
	/// the spot.
	/// </summary>
	private void OnWorkSpotOccupied(CInteractSpot spot, GameEntity occupant)
	{
		// Power up
		_powerRequest.Active = true;
	}
	
	private void OnWorkSpotUnOccupied(CInteractSpot spot, GameEntity occupant)
	{
		_powerRequest.Active = false;
	}
	
	public CInteractSpot WorkSpot()
	{
		return _workSpot;
	}

	public override bool SetFromXml(XmlElement element)
	{
		if (!base.SetFromXml(element))
		{
			return false;
		}
		
		if (!XmlUtil.XmlNodeIntValue(element, "power_needed", out _powerNeeded))
		{
			_powerNeeded = 0;
		}
		
		return true;
	}
}
