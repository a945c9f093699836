/*
 * An instant action that starts the story of a POI on the vehicle's current tile and then
 * completes.
 */
using UnityEngine;



public class CVehicleActionInvestigatePOI : CVehicleAction
{
    /// <summary>
    /// Allowed only when the base checks pass, the vehicle has no current action, and its tile
    /// holds an ESurfacePOI.
    /// </summary>
    public override bool CanStartAction()
    {
        if (!base.CanStartAction())
            return false;
        
        //ayway a surface vehicle
        var vehicle = _parent as ESurfaceVehicle;
        if (vehicle.CurrentAction != null)
            return false;

        foreach(var e in vehicle.ActiveTile.Entities)
		{
			if (e is ESurfacePOI)
				return true;
        }
        return false;
    }

    public override void OnActionStarted()
    {
        //check there is a POI on the tile we're on
        var vehicle = _parent as ESurfaceVehicle;
        ESurfacePOI poiEntity = null;
        // The loop doesn't break, so when a tile has several POIs the last one in the list is
        // used.
        foreach(var e in vehicle.ActiveTile.Entities)
		{
			if (e is ESurfacePOI)
				poiEntity = e as ESurfacePOI;
        }

        if (poiEntity == null)
        {
            ActionComplete();
            return;
        }

        //start the pois story
        poiEntity.StartStory(vehicle);

        // Clears the clicked selection before the action completes.
        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);
        ActionComplete();
    }
}
