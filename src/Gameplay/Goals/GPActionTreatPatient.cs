/*
 * A doctor colonist treats whoever lies in a medical bed. GetMedBed finds the first built,
 * supplied bed with a patient and a doctor spot this agent can use, for both the procedural check
 * and the settings. The coroutine first removes ailments one at a time, each after its treatment
 * time. It then heals in ticks whose outcome comes from the agent's success roll. It repeats until
 * the patient spot empties, and aborts if the patient dies or the bed runs out of resources.
 */
using System.Collections;
using System.Collections.Generic;
using static Enums;
using MF.Core;

public class GPActionTreatPatient : GDGOAPAction
{
    public GPActionTreatPatient() : base()
    {

    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (GetMedBed() == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        EMedBed medBed = GetMedBed();
        if (medBed != null)
        {
            _settings.TargetEntity = medBed;
            _settings.InteractSpot = medBed.DoctorSpot;
            _settings.ReservedEntity = medBed;
            _settings.RequireInRange = true;
            _settings.UseYieldPerform = true;
            _settings.TargetPosition = medBed.DoctorSpot.PointPosition;
            _settings.AnimationID = "InteractPanel";
        }

        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // The agent must already hold the doctor spot here. Any other occupant aborts the action.
        EMedBed medBed = settings.TargetEntity as EMedBed;
        if (medBed == null)
        {
            ExtString.Log("{0} :: Failed. Bed object is null.", _name);
            AbortAction();
            yield break;
        }
        if (medBed.DoctorSpot.Occupant != Agent.ParentColonist)
        {
            ExtString.Log("{0} :: Failed. Doctor spot already occupied by someone else.", _name);
            AbortAction();
            yield break;
        }

        EColonist patient = medBed.PatientSpot.Occupant as EColonist;
        if (patient == null)
        {
            ExtString.Log("{0} :: Failed. No Patient in bed.", _name);
            AbortAction();
            yield break;
        } 

        while (medBed.PatientSpot.Occupied)
        {
            // The ailment list is re-read on each pass of the outer loop.
            List<GDAilment> ailments = patient.ColonistData.Ailments();
            while (ailments.Count > 0)
            {
                if (patient.ColonistData.IsDead || !medBed.HasNeededResources())
                {
                    AbortAction();
                    yield break;
                }

                GDAilment ailment = ailments[0];
                // Each ailment takes its own treatment time plus the agent's work delay.
                yield return new YTWaitForSeconds(ailment.TreatmentTime + Agent.ActionWorkTimeDelay(this));
                // The ailment is removed only if it is still first after the wait, so the list
                // changing during the wait does not remove the wrong entry.
                if (ailments.Count > 0 && ailments[0] == ailment)
                {
                    ailments.RemoveAt(0);
                    patient.ColonistData.RemoveAttributeEffect(ailment.Name);
                }

                Agent.UpdateActionExperience(this);
            }

            // Healing continues until health is full, with the death and resources checks repeated
            // on every tick.
            while (patient.ColonistData.Health.Current < patient.ColonistData.Health.Max)
            {
                if (patient.ColonistData.IsDead || !medBed.HasNeededResources())
                {
                    AbortAction();
                    yield break;
                }

                yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));

                // Success heals 2 and grants full experience. Fail grants a quarter of the
                // experience. CriticalFail applies a damage effect and sends a notice if that
                // kills the patient.
                switch (Agent.ActionSuccessResult(this))
                {
                    case EActionSuccessResult.Success:
                        patient.ColonistData.RepairDamage(2f);
                        Agent.UpdateActionExperience(this);
                        break;
                    case EActionSuccessResult.Fail:
                        Agent.UpdateActionExperience(this, 0.25f);
                        break;
                    case EActionSuccessResult.CriticalFail:
                        patient.ColonistData.AddAttributeEffect("dmg_critfail_patient");

                        if (patient.ColonistData.IsDead)
                        {
                            GM.UIMgr.PushNotification("notice_world_patientkilled", null, Agent.ParentColonist.ColonistData.ColonistName, patient.ColonistData.ColonistName);
                        }
                        break;
                }
            }

            // With no ailments and full health, the loop keeps checking every half second until
            // the patient leaves the bed, and only then completes.
            yield return new YTWaitForSeconds(0.5f);
        }

        ActionComplete();
    }

    private EMedBed GetMedBed()
    {
        List<EMedBed> beds = GameManager.Instance.WorldMgr.FindFacilityEntities<EMedBed>();
        if (beds == null || beds.Count == 0)
        {
            return null;
        }

        foreach (EMedBed medBed in beds)
        {
            // Beds are tried in list order. A bed is skipped if it is unbuilt, unsupplied, missing
            // either spot, has no patient, has a doctor spot this action cannot reserve, or has
            // its doctor spot held by another colonist.
            if (!GenUtil.IsEntityBuilt(medBed) || !medBed.HasNeededResources())
            {
                continue;
            }

            if (medBed.PatientSpot == null || medBed.DoctorSpot == null)
            {
                continue;
            }

            if (!medBed.PatientSpot.Occupied)
            {
                continue;
            }

            if (!CanReserve(medBed, medBed.DoctorSpot))
            {
                continue;
            }

            if (medBed.DoctorSpot.Occupied && medBed.DoctorSpot.Occupant != Agent.ParentColonist)
            {
                continue;
            }

            return medBed;
        }

        return null;
    }
}
