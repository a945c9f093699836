using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colonist will construct a vehicle using a vehicle assembler
/// </summary>
internal class GPActionConstructVehicle : GDGOAPAction
{
    // blackboard key holding the vehicle assembler component
    private static string vehicleAssemblyCompId = "ACTHC_ConstructVehicle_AssComp";

    public GPActionConstructVehicle() : base()
    { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        this._effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    /// <summary>
    /// Generate the precondition state to fulfill this action based on a given goal state
    /// </summary>
    /// <param name="goalState">Goal State we want to generate preconditions for</param>
    /// <returns></returns>
    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // set next precondition state to have valid inventory
        var assComp = GetValidVehicleAssembler();
        if (assComp != null)
        {
            _preconditions.Set("HasItems", assComp.BuildMaterials);
            // The assembler is stored only when one is found. CheckProceduralPreconditions,
            // GetSettings and YieldPerform all read it from the blackboard.
            Agent.Blackboard.Set(vehicleAssemblyCompId, assComp);
        }

        return base.GeneratePreconditions(goalState);
    }

    /// <summary>
    /// Check procedural preconditions prior to performing this action
    /// </summary>
    /// <param name="goalState">GOAP goal state</param>
    /// <returns></returns>
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(vehicleAssemblyCompId) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    /// <summary>
    /// Gets the settings used by the post perform method to perform this action.
    /// </summary>
    /// <param name="goalState"></param>
    /// <returns>The settings.</returns>
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var assComp = Agent.Blackboard.Get(vehicleAssemblyCompId) as CVehicleAssembly;
        if (assComp != null)
        {
            // Prepare settings for movement to the destination and the item
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = assComp.ParentAsEntity;
            _settings.RequireInRange = true;
            // The colonist stands on the assembler's material delivery cell chosen for the agent's
            // current position.
            _settings.TargetPosition = assComp.MaterialDeliveryCell(Agent.WorldPosition).WorldPosition;
            _settings.ReservedEntity = assComp.ParentAsEntity;

            return _settings;
        }
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CVehicleAssembly assComp = Agent.Blackboard.Get(vehicleAssemblyCompId) as CVehicleAssembly;
        if (assComp == null)
        {
            AbortAction();
            yield break;
        }

        // deliver the carried materials
        assComp.DeliverMaterials(Agent.ParentColonist);

        // wait some time before finishing up
        yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this) * 2.5f);

        ActionComplete();
    }

    private CVehicleAssembly GetValidVehicleAssembler()
    {
        // Find a vehicle assembler ready for material delivery
        HashSet<EntityComponent> vehicleAssemblers = MF.Core.GM.ComponentsMgr.FindComponents<CVehicleAssembly>() as HashSet<EntityComponent>;
        if (vehicleAssemblers == null || vehicleAssemblers.Count == 0)
        {
            return null;
        }

        // The foreach casts every element to CVehicleAssembly, so the set must hold only that
        // type.
        foreach (CVehicleAssembly vAssembler in vehicleAssemblers)
        {
            if (!GenUtil.IsEntityBuilt(vAssembler.ParentAsEntity))
            {
                continue;
            }

            if (!GenUtil.IsEntityOperational(vAssembler.ParentAsEntity))
            {
                continue;
            }

            if (!CanReserve(vAssembler.ParentAsEntity))
            {
                continue;
            }

            // Readiness for this particular colonist is checked last, after the built, operational
            // and reservation checks.
            if (!vAssembler.ReadyForMaterialsDeliveryBy(Agent.ParentColonist))
            {
                continue;
            }

            return vAssembler;
        }

        return null;
    }
}
