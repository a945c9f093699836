/*
 * Plans and performs harvesting of a ripe crop by a colonist agent. OnLoaded reads the allowed
 * crop type names. GeneratePreconditions scans every crop grower, picks the first that passes
 * IsValidGrower and stores it on the agent blackboard, where CheckProceduralPreconditions,
 * GetSettings and YieldPerform read it back under the same key. OnMoveToTarget rechecks the grower
 * on arrival. YieldPerform repeats the harvest animation until a roll yields an inventory, then
 * drops or stores that harvest and calls DoHarvest on the grower.
 */
using System;
using System.Collections;
using MF.Core;

public class GPActionHarvestCrop : GDGOAPAction
{
    /// <summary>
    /// Type names split from the "allowed_crops" property. A grower qualifies only if its current
    /// crop is one of these types or derives from one. The field stays null when the property is
    /// absent.
    /// </summary>
    private string[] _allowedCropTypes;
    
    public GPActionHarvestCrop()
    {
        
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        if (HasPropertyValue("allowed_crops"))
        {
            // A value such as "TypeA/TypeB" gives two names, and each is resolved later with
            // Type.GetType.
            _allowedCropTypes = ExtString.CleanXmlStr(GetPropertyValue<string>("allowed_crops")).Split('/');
        }
    }
    
    public override GOAPState GetEffects(GOAPState goalState)
    {
        // Declaring DoWork lets this action satisfy a goal that asks for DoWork, like the other
        // work actions that set the same effect.
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        CCropGrower targetGrower = GetValidGrower();
        // The blackboard is written only when a grower is found.
        if (targetGrower != null)
        {
            Agent.Blackboard.Set(BB_CROPTARGETTOHARVEST_ID, targetGrower);
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // A plan is rejected when no grower target is on the blackboard.
        CCropGrower cg = Agent.Blackboard.Get(BB_CROPTARGETTOHARVEST_ID) as CCropGrower;
        if (cg == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    /// <summary>
    /// Returns the first grower in component-manager order that passes IsValidGrower, or null. No
    /// distance ordering is applied.
    /// </summary>
    private CCropGrower GetValidGrower()
    {
        //find crops that are completed and harvestable.
        var list = Singleton<GameManager>.Instance.CompMgr.FindComponents<CCropGrower>();
        if (list != null)
        {
            foreach (EntityComponent comp in list)
            {
                CCropGrower cg = (CCropGrower) comp;
                if (IsValidGrower(cg))
                {
                    return cg;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The checks stop at the first failure, in this order: parent entity, a current crop, an
    /// allowed crop type, readiness, operational state, built state, reservation, roster, and
    /// finally a path from the agent to the work position.
    /// </summary>
    private bool IsValidGrower(CCropGrower cg)
    {
        if (cg.ParentAsEntity == null)
        {
            return false;
        }

        if (cg.CurrentCrop == null)
        {
            return false;
        }

        bool allowedCrop = false;
        foreach (string cropType in _allowedCropTypes)
        {
            // Type.GetType returns null for a name it cannot resolve, and such entries are
            // skipped. IsAssignableFrom lets subclasses of an allowed type match.
            Type allowedType = Type.GetType(cropType);
            if (allowedType != null && allowedType.IsAssignableFrom(cg.CurrentCrop.GetType()))
            {
                allowedCrop = true;
                break;
            }
        }

        if (!allowedCrop)
        {
            return false;
        }
        
        if (!cg.ReadyForHarvest())
        {
            return false;
        }

        if (!GenUtil.IsEntityOperational(cg.ParentAsEntity))
        {
            return false;
        }

        if (!GenUtil.IsEntityBuilt(cg.ParentAsEntity))
        {
            return false;
        }

        if (!CanReserve(cg.ParentAsEntity))
        {
            return false;
        }

        if (!RosterCheck(cg.ParentAsEntity))
        {
            return false;
        }

        if (!CNavAgent.IsPathPossible(Agent.WorldPosition, cg.WorkPosition(), 0))
        {
            return false;
        }
        return true;
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        // Without a target the base settings are returned unchanged, so no destination or
        // reservation is set.
        CCropGrower targetGrower = Agent.Blackboard.Get(BB_CROPTARGETTOHARVEST_ID) as CCropGrower;
        if (targetGrower == null)
        {
            UnityEngine.Debug.Log(this + " :: GetSettings. No valid target.");
            return base.GetSettings(goalState);
        }
        // The grower's parent is both the target and the reserved entity, while movement goes to
        // the grower's own work position and interact spot.
        _settings.TargetEntity = targetGrower.ParentAsEntity;
        _settings.UseYieldPerform = true;
        _settings.RequireInRange = true;
        _settings.InteractSpot = targetGrower.InteractSpot();
        _settings.TargetPosition = targetGrower.WorkPosition();
        _settings.ReservedEntity = targetGrower.ParentAsEntity;
        _settings.AnimationID = "Idle";
        return base.GetSettings(goalState);
    }

    public override void OnMoveToTarget(GOAPActionSettings settings)
    {
        base.OnMoveToTarget(settings);
        // Conditions checked at planning time may have changed during the walk, so the grower is
        // validated again and the action is aborted if it no longer qualifies.
        if (settings.TargetEntity == null)
        {
            AbortAction();
            return;
        }

        CCropGrower cg = settings.TargetEntity.FindComponent<CCropGrower>();
        if (!IsValidGrower(cg))
        {
            AbortAction();
        }
    }

    #region "YIELD PERFORM"
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CCropGrower cg = Agent.Blackboard.Get(BB_CROPTARGETTOHARVEST_ID) as CCropGrower;
        if (cg == null)
        {
            UnityEngine.Debug.Log(this + " :: YieldPerform. Target is null. Abort.");
            AbortAction();
            yield break;
        }
        Inventory resultInv = null;
        // Each pass plays the harvest animation and rolls a result. The loop ends only once
        // HarvestOutput returns an inventory, so a plain Fail simply retries.
        while (true)
        {
            yield return new YTPlayAndWaitAnimation(Agent.ParentAsEntity, cg.AnimHarvest);
            var successResult = Agent.ActionSuccessResult(this);
            switch (successResult)
            {
                case Enums.EActionSuccessResult.Fail:
                {
                    // A failed attempt still grants a quarter of the normal experience.
                    Agent.UpdateActionExperience(this, 0.25f);
                    break;
                }
                case Enums.EActionSuccessResult.Success:
                {
                    resultInv = cg.HarvestOutput(Agent.ParentColonist, false);
                    Agent.UpdateActionExperience(this, 1f);
                    break;
                }
                case Enums.EActionSuccessResult.CriticalFail:
                {
                    // A critical fail harvests with the flag set and pushes a UI notice naming the
                    // colonist and the grower's parent. Unlike the other outcomes, it grants no
                    // experience.
                    resultInv = cg.HarvestOutput(Agent.ParentColonist, true);
                    GM.UIMgr.PushNotification("notice_world_harvestfail", null,
                        Agent.ParentColonist.ColonistData.ColonistName, cg.Parent.DisplayName);
                    break;
                }
            }
            if (resultInv != null)
            {
                break;
            }
        }
        
        // The harvest goes to the closest walkable cell beside the grower when the grower asks for
        // ground drops and such a cell exists. Otherwise it goes into the agent's inventory.
        if (cg.DropHarvestOnGround)
        {
            Cell cell = cg.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition);
            if (cell != null)
            {
                GM.InventoryMgr.DropOnFloor(cell, resultInv);
            }
            else
            {
                Agent.Inventory.Additems(resultInv);
            }
        }
        else
        {
            Agent.Inventory.Additems(resultInv);
        }

        // DoHarvest is called only after the output has been placed.
        cg.DoHarvest();
        ActionComplete();
    }

    /// <summary>
    /// Blackboard key shared by planning, settings and perform, so they all see the same grower.
    /// </summary>
    private static string BB_CROPTARGETTOHARVEST_ID = "ACTHarvestCrop_GrowerTarget";
    #endregion
}
