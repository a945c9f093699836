/*
 * Puts a tired colonist to bed. Planning picks a bed, preferring the colonist's assigned bed, and
 * stores it on the blackboard. The procedural check and GetSettings read it back to reserve the
 * bed and walk to a walkable border cell. While sleeping, hunger and fatigue stop changing on
 * their own, and fatigue is lowered each second by the bed's refill rate plus a bonus for room
 * efficiency. On waking the colonist is placed on a walkable footprint cell and gains attribute
 * effects from the bed and from the room type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MF.Core;
using UnityEngine;
public class GPActionSleepInBed : GDGOAPAction
{
    private const string BB_BED_TARGET = "ACTSleepInBed_TargetBed";

    public GPActionSleepInBed () : base()
    {

    }

    /// <summary>
    /// Cost is _cost plus up to another _cost, scaled by how rested the colonist is. For example,
    /// _cost 10 with fatigue at 0.8 of max adds round(10 * 0.2) = 2 for a total of 12. Full fatigue
    /// costs exactly 10, and zero fatigue costs 20.
    /// </summary>
    public override int GetBaseCost()
    {
        GDAttribute tiredness = Agent.ParentColonist.ColonistData.Fatigue;
        if (tiredness == null)
        {
            return base.GetBaseCost();
        }
        // the higher the tiredness, the less costly this is
        int modifier = Mathf.RoundToInt((float)_cost * (1f - (tiredness.Current / tiredness.Max)));
        return _cost + modifier;
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);

        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // The bed is chosen during precondition generation. The blackboard is written only when a
        // bed is found, and CheckProceduralPreconditions rejects the action while the key is
        // empty.
        _preconditions.Set("DropItems", true);
        EBed targetBed = GetValidBed();
        if (targetBed != null)
        {
            Agent.Blackboard.Set(BB_BED_TARGET, targetBed);
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (!Agent.ParentColonist.ColonistData.Fatigue.RequireFullfillmentAction)
        {
            return false;
        }

        if (Agent.Blackboard.Get(BB_BED_TARGET) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        EBed bedTarget = Agent.Blackboard.Get(BB_BED_TARGET) as EBed;
        if (bedTarget == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.UseYieldPerform = true;
        _settings.TargetEntity = bedTarget;
        _settings.ReservedEntity = bedTarget;
        _settings.RequireInRange = true;

        // The colonist walks to the bed's walkable border cell closest to it, and the "bed1" spot
        // is used for interaction.
        _settings.TargetPosition = bedTarget.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
        _settings.InteractSpot = bedTarget.GetInteractSpot("bed1");

        _settings.AnimationID = "Sleep";
        _settings.AttachPointID = "head";
        _settings.AttachObjectID = "sleep_z";

        return base.GetSettings(goalState);
    }

    private EBed GetValidBed()
    {
        List<EBed> facilityEntities = GameManager.Instance.WorldMgr.FindFacilityEntities<EBed>();
        if (facilityEntities == null || facilityEntities.Count == 0)
        {
            return null;
        }

        // Assigned Bed First, If possible
        EBed test = facilityEntities.Where(b => b.FindComponent<CAssignable>().IsAssignedTo(Agent.ParentColonist.ColonistData)).FirstOrDefault();
        if (test != null && CanReserve(test, null) && test.ClosestWalkableBorderCell(Agent.WorldPosition) != null)
        {
            return test;
        }

        // Return available bed by distance and sleep quality
        facilityEntities = facilityEntities.Where(b => b != null).Where(b => b.Enabled && GenUtil.IsEntityBuilt(b) && CanReserve(b) && b.ClosestWalkableBorderCell(Agent.WorldPosition) != null).OrderBy(b => Vector3.Distance(b.Transform.Position, Agent.ParentColonist.Transform.Position)).ThenBy(b => b.SleepQuality).ToList();
        foreach (EBed checkBed in facilityEntities)
        {
            CAssignable assignable = checkBed.FindComponent<CAssignable>();
            // Beds assigned to anyone are skipped, so an unassigned colonist only takes free beds.
            if (assignable.AssignedEntities.Count > 0)
            {
                continue;
            }

            return checkBed;
        }

        return null;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        EBed bed = Agent.Blackboard.Get(BB_BED_TARGET) as EBed;
        if (bed == null)
        {
            AbortAction();
            yield break;
        }

        GDColonist colonistData = Agent.ParentColonist.ColonistData;
        GDRoom room = GM.RoomMgr.GetRoomAtCell(bed.PrimaryCell);

        // Pause hunger and tiredness
        colonistData.Fatigue.PauseChangeRate();
        colonistData.Hunger.PauseChangeRate();
        // Sleep lasts until fatigue reaches zero, with no time limit. Each second lowers fatigue
        // by EnergyRefillRate plus up to 25% more for room efficiency; Mathf.Lerp clamps the
        // efficiency to 0..1. For example, rate 4 at efficiency 0.5 lowers fatigue by 4 + 0.5 =
        // 4.5.
        while (colonistData.Fatigue.Current > 0)
        {
            yield return new YTWaitForSeconds(1f);
            float refillAmt = bed.EnergyRefillRate;
            if (room != null)
            {
                refillAmt += Mathf.Lerp(0f, bed.EnergyRefillRate * 0.25f, room.Efficiency);
            }

            colonistData.Fatigue.DecrementValue(refillAmt);
        }

        // Resume hunger and tiredness
        colonistData.Fatigue.ResumeChangeRate();
        colonistData.Hunger.ResumeChangeRate();

        // Every walkable footprint cell is assigned in turn, so the colonist ends up on the last
        // one enumerated.
        foreach (KeyValuePair<Cell, EFootprintCellType> entry in settings.TargetEntity.Footprint)
        {
            if (entry.Value == EFootprintCellType.Walkable)
            {
                Agent.ParentColonist.SetPosition(entry.Key.WorldPosition);
            }
        }

        // Fatigue -Sleeping Places: Beds
        if (bed.SleepEffectId != null)
        {
            colonistData.AddAttributeEffect(bed.SleepEffectId);
        }

        // Comfort -Sleeping Places: Room Effect
        if (room != null && room.FloorNameID == "rm_floor_bedroom")
        {
            // The effect key is built from the decor level, lowercased. A DecorLevel printing as
            // "High" gives "ae_slept_room_high", which is applied only if that data exists. A
            // bedroom with no matching data adds nothing, and every other place adds the
            // not-in-room effect.
            string room_compfort_key = "ae_slept_room_" + room.DecorLevel.ToString().ToLower();
            if (GM.DB.HasGameData(room_compfort_key))
            {
                colonistData.AddAttributeEffect(room_compfort_key);
            }
        }
        else
        {
            colonistData.AddAttributeEffect("ae_slept_notinroom");
        }

        ActionComplete();
    }
}
