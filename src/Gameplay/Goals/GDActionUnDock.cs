/*
 * Takes the agent's parent vehicle out of its bay. The planner sees this action as giving the
 * "VehicleUnDocked" effect, and it runs as a coroutine. When it runs, a vehicle still in the bay
 * is spawned on the tile north of the facility, and the action then completes. A vehicle that is
 * already out completes with no spawn.
 */
using System.Collections;
using MF.Core;
using UnityEngine;

public class GDActionUnDock : GDGOAPAction
{
    public GDActionUnDock() : base()
    { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("VehicleUnDocked", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        return base.GeneratePreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // The action aborts instead of completing when the parent is not a GDVehicle, so the
        // planner is never told it undocked something that isn't a vehicle.
        GDVehicle gdVehicle = Agent.Parent as GDVehicle;
        if (gdVehicle == null)
        {
            Debug.Log(this + " :: Agent Parent is null or not a vehicle");
            AbortAction();
            yield break;
        }
        
        if (GM.PlanetMap.IsVehicleInBay(gdVehicle))
        {
            GM.PlanetMap.SpawnVehicle(gdVehicle, GM.PlanetMap.FacilityTile.North.WorldCoords3);
        }

        ActionComplete();
    }
}
