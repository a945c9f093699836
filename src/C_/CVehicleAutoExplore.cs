/*
 * Hands a surface vehicle to its GOAP agent for automatic exploring. On start the agent may use
 * only the auto-explore and biome-scan actions. On stop, movement is cancelled and the allowed
 * action list is emptied. Saving writes an element only for the active action, and loading
 * restarts it.
 */
using System.Xml;
using System.Collections.Generic;

using UnityEngine;

public class CVehicleAutoExplore : CVehicleAction
{
	ESurfaceVehicle _vehicle;
	CNavAgent		nav;

	public override void OnActionStarted()
    {
        base.OnActionStarted();
		
		_vehicle = _parent as ESurfaceVehicle;
		if (_vehicle == null)
			return;

		nav = _parent.FindComponent<CNavAgent>();

        //tell the vehicle AI which actions it is allowed to perform
       	List<GDGOAPAction> available = new List<GDGOAPAction>();
		available.Add(Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("action_vehicleautoexplore") as GDGOAPAction);
		available.Add(Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("action_vehiclebiomescan") as GDGOAPAction);
		// The agent chooses between these two actions on its own, and this class does no per-tick
		// work.
		_vehicle.AIController.GOAPAgent.SetAllowableActions(available);
    }

    public override void OnActionStopped()
    {
        base.OnActionStopped();
        nav.CancelMovement();

		ESurfaceVehicle v = _parent as ESurfaceVehicle;
		// A parent that isn't an ESurfaceVehicle returns here, leaving the agent's list untouched.
		if (v == null)
			return;

		//clear the allowable actions
		_vehicle.AIController.GOAPAgent.SetAllowableActions(new List<GDGOAPAction>());
	}

	#region Xml Saving & Loading

	public override void OnSaveGame(XmlWriter writer)
	{
		base.OnSaveGame(writer);

		if (!IsActiveAction())
			return;

		WriteSaveStartElement(writer);
		writer.WriteEndElement();
	}

	public override void OnLoadGame(XmlNode node)
	{
		base.OnLoadGame(node);

		StartAction(true);
	}
	#endregion
}
