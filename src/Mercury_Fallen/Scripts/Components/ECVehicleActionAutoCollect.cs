/*
 * Hands the vehicle to its GOAP AI while the action runs. Starting limits the agent to collecting
 * from outposts and depositing items; stopping cancels navigation and clears the allowed-action
 * list. A save writes only an empty marker element, and only while this is the vehicle's active
 * action. Loading force-starts the action.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CVehicleActionAutoCollect : CVehicleAction
{
    CNavAgent   nav;

    public override void    OnActionStarted()
    {
        base.OnActionStarted();

        var vehicle = _parent as ESurfaceVehicle;

        if (vehicle == null)
            return;

        //// Begin selection of next outpost to visit
        nav = _parent.FindComponent<CNavAgent>();
        
        // Start Outpost AI Monitoring
        List<GDGOAPAction> recoverItemsActions = new List<GDGOAPAction>() { 
            Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("action_vehiclecollectfromoutpost") as GDGOAPAction,
            Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("action_vehicledeposititems") as GDGOAPAction };

        vehicle.AIController.GOAPAgent.SetAllowableActions(recoverItemsActions);

    }

    public override void    OnActionStopped()
    {
        base.OnActionStopped();

        nav.CancelMovement();

        var vehicle = _parent as ESurfaceVehicle;

        if (vehicle == null)
            return;

        // An empty list leaves the GOAP agent with no permitted actions once collecting ends.
        vehicle.AIController.GOAPAgent.SetAllowableActions(new List<GDGOAPAction>());
    }

    #region GameData Save / Load

    public override void                OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);

        // An inactive instance writes nothing beyond the base data.
        if (!IsActiveAction())
            return;

        WriteSaveStartElement(writer);

        writer.WriteEndElement();
    }

    public override void                OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        // Forced start skips the start checks, so a restored collection resumes regardless of
        // current power or passengers.
        StartAction(true);
    }

    #endregion
}
