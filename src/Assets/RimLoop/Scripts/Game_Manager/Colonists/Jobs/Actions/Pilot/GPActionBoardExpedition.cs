/*
 * Sends a colonist to the boarding facility and boards it onto its assigned vehicle. The
 * procedural check requires an unboarded passenger with a target vehicle that has no CHaulItems
 * component, plus an elevator facility with a walkable border cell; GetSettings repeats that
 * lookup to target and reserve the facility, and YieldPerform boards after a short wait.
 */
using System.Collections;
using UnityEngine;

public class GPActionBoardExpedition : GDGOAPAction
{
    public GPActionBoardExpedition() : base()
    {

    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (!base.CheckProceduralPreconditions(goalState))
            return false;

        CVehiclePassenger passenger = Agent.ParentColonist.ColonistData.PassengerData;
        // Vehicles carrying a CHaulItems component are excluded from this action.
        if (passenger == null || passenger.IsBoarded() || passenger.TargetVehicle == null || passenger.TargetVehicle.FindComponent<CHaulItems>() != null)
            return false;

        // I dont want to do this every tick, but we cant target the boarding dock until Procedural Pre conditions pass.
        EStructure targetBoardingDock = MF.Core.GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");
        if (targetBoardingDock == null || targetBoardingDock.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
            return false;

        return true;
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        // This Entity can fail if the Boarding Dock doesnt exist in the game world!
        EStructure targetBoardingDock = MF.Core.GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");
        // If the facility is gone since the check, base settings are returned without a target.
        if (targetBoardingDock == null || targetBoardingDock.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.UseYieldPerform = true;
        _settings.TargetEntity = targetBoardingDock;
        _settings.RequireInRange = true;
        _settings.TargetPosition = targetBoardingDock.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
        _settings.ReservedEntity = targetBoardingDock;

        return _settings;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        yield return new YTWaitForSeconds(1);

        // Passenger data is read again after the wait, since it may have changed; a vehicle
        // without CVehiclePassengers aborts too.
        CVehiclePassenger passenger = Agent.ParentColonist.ColonistData.PassengerData;
        if (passenger == null || passenger.TargetVehicle == null)
        {
            AbortAction();
            yield break;
        }

        CVehiclePassengers vehicle = passenger.TargetVehicle.FindComponent<CVehiclePassengers>();

        if (vehicle == null)
        {
            AbortAction();
            yield break;
        }

        // Boarding is delegated to the vehicle's passenger component.
        vehicle.BoardPassenger(passenger);

        ActionComplete();
    }
}
