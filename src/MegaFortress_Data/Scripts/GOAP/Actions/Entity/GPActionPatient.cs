using System.Collections;
using System.Collections.Generic;

/// <summary>
/// GOAP action that keeps a colonist in a med bed until health is full and no ailments remain, with
/// hunger and fatigue paused meanwhile.
/// </summary>
public class GPActionPatient : GDGOAPAction
{
    public GPActionPatient() 
    {

    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Make sure we need medical attention before we even try to go to a med bay
        if (Agent.ParentColonist.ColonistData.Health.CurrentPercent > 0.8f && Agent.ParentColonist.ColonistData.Ailments().Count == 0)
        {
            return false;
        }

        // Check if any colonists are currently using the medbed, there needs to be one prefer to go for our turn
        bool validEntity = false;
        // This passes once some other colonist has a current action other than this one. With no
        // other colonists, or all of them idle or patients, it returns false.
        foreach(GDColonist colonist in Singleton<GameManager>.Instance.ColonistMgr.Colonists)
        {
            if(colonist.ColonistEntity == Agent.ParentColonist)
            {
                continue;
            }

            GOAPActionState colonistActionState = colonist.ColonistEntity.GOAPAgent.CurrentAction;
            if(colonistActionState != null && colonistActionState.Action.Name != Name)
            {
                validEntity = true;
                break;
            }
        }

        if(validEntity == false)
        {
            return false;
        }

        // Find Any Med Bays
        EMedBed medBed = GetMedBed();

        if (medBed == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        // GetMedBed runs again here, so the bed can differ from the one checked in the
        // preconditions.
        EMedBed medBed = GetMedBed();
       
        // Place patient into med bed, reserve bed
        if(medBed != null)
        {
            _settings.TargetEntity = medBed;
            _settings.ReservedEntity = medBed;
            _settings.AnimationID = "Patient";
            _settings.InteractSpot = medBed.PatientSpot;
            _settings.UseYieldPerform = true;
            _settings.RequireInRange = true;
            // GetMedBed returns only beds with a walkable border cell, so this was non-null when
            // the bed was picked.
            _settings.TargetPosition = medBed.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
        }    

        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // Pause Colonist Need Change Rate
        if (Agent.ParentColonist.ColonistData.Hunger != null)
        {
            Agent.ParentColonist.ColonistData.Hunger.PauseChangeRate();
        }

        if (Agent.ParentColonist.ColonistData.Fatigue != null)
        {
            Agent.ParentColonist.ColonistData.Fatigue.PauseChangeRate();
        }

        // Wait until health or ailments are taken care of
        while (Agent.ParentColonist.ColonistData.Health.Current < Agent.ParentColonist.ColonistData.Health.Max || Agent.ParentColonist.ColonistData.Ailments().Count > 0)
        {
            // If the medbed isn't operational abort
            if(settings.TargetEntity != null && !GenUtil.IsEntityOperational(settings.TargetEntity)) 
            {
                // Resume Colonist Need Change Rate
                if (Agent.ParentColonist.ColonistData.Hunger != null)
                {
                    Agent.ParentColonist.ColonistData.Hunger.ResumeChangeRate();
                }

                if (Agent.ParentColonist.ColonistData.Fatigue != null)
                {
                    Agent.ParentColonist.ColonistData.Fatigue.ResumeChangeRate();
                }

                AbortAction();
                yield break;
            }
            yield return new YTWaitForSeconds(0.5f);
        }

        // Resume Colonist Need Change Rate
        if (Agent.ParentColonist.ColonistData.Hunger != null)
        {
            Agent.ParentColonist.ColonistData.Hunger.ResumeChangeRate();
        }

        if (Agent.ParentColonist.ColonistData.Fatigue != null)
        {
            Agent.ParentColonist.ColonistData.Fatigue.ResumeChangeRate();
        }

        ActionComplete();
        yield break;
    }

    EMedBed GetMedBed()
    {
        List<EMedBed> medBeds = Singleton<GameManager>.Instance.WorldMgr.FindFacilityEntities<EMedBed>();
        if (medBeds == null || medBeds.Count == 0)
        {
            return null;
        }

        // The first qualifying bed in list order is returned, not the nearest.
        foreach (EMedBed c in medBeds)
        {
            if (GenUtil.IsEntityOperational(c)  == false 
                   || GenUtil.IsEntityBuilt(c) == false
                   || c.HasNeededResources() == false
                   || CanReserve(c) == false 
                   )
            {
                continue;
            }
            // Multiple beds can point to the same patient and doctor spot so we need to make sure someone else isn't using the bed
            if (c.PatientSpot == null || c.DoctorSpot == null)
            {
                continue;
            }

            // A spot occupied by this agent still qualifies, so a colonist already lying there
            // keeps its bed.
            if (c.PatientSpot.Occupied && c.PatientSpot.Occupant != Agent.ParentColonist)
            {
                continue;
            }


            if (c.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
            {
                continue;
            }

            return c;
        }

        return null;
    }
}
