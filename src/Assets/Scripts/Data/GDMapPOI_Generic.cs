using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MF;

/// <summary>
/// A map POI whose outcome is rolled against the minimum job levels it requires of the party.
/// </summary>
public class GDMapPOI_General : GDMapPOI
{
    public enum ESuccessResult
    {
        CriticalFailure, // worst
        Failure, // bad
        Success, // good
        CriticalSuccess // best
    }

    // Minimum Job Roles The Party Members Should Have For This POI
    private Dictionary<GDJobRole, int> _requiredJobLevel;

    public GDMapPOI_General()
    {
        
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        // Map POI details
        _requiredJobLevel = new Dictionary<GDJobRole, int>();
        // Role ids that match no GDJobRole are logged and skipped. A repeated role keeps the last
        // value.
        var jobDict = GetPropertyValue<Dictionary<string, object>>("min_job_roles");

        foreach(var pair in jobDict)
        {
            GDJobRole role = MF.Core.GM.DB.FindDataByType<GDJobRole>(pair.Key, false);
            if(role == null)
            {
                Debug.LogError(_name + " :: Error Loading Min Job Role Value. '" + pair.Key + "' not a valid job role");
                continue;
            }
            _requiredJobLevel[role] = System.Convert.ToInt32(pair.Value);
        }
    }

    /// <summary>
    /// Potential risk inherent in the spot
    /// </summary>
    /// <returns>The risk percent.</returns>
    public float BaseRiskPercent()
    {
        // Final risk percent is determined by the highest job level required
        // /14 -hardcoded value = 14 rank trainer

        float minJobLevel = _requiredJobLevel.Select(v => v.Value).DefaultIfEmpty(0).Max<int>(); // highest job level required across all required jobs
        // The highest required level divided by 14, clamped to 0..1. A top requirement of 7 gives
        // 0.5, and no requirements gives 0.
        return Mathf.Clamp01(minJobLevel <= 0 ? 0 : minJobLevel / 14f);
    }

    /// <summary>
    /// Calculates for each required job: Wanted job level - highest party job level
    /// Also takes into account any positive modifiers party members have
    /// </summary>
    /// <returns>The risk percent.</returns>
    /// <param name="colonists">Colonists.</param>
    public float FinalRiskPercent(List<EColonist> colonists)
    {
        // Each level the best party member is above a requirement lowers risk by 0.05, and each
        // level below raises it. Example: base 0.5, requirement 7, best level 4 gives 0.5 + 0.15 =
        // 0.65. The result is not clamped.
        float riskModification = 0;

        foreach (var pair in _requiredJobLevel)
        {
            // Determine highest level of job pair.Key (In role deficit)
            int highestLevel = 0;
            foreach (EColonist colonist in colonists)
            {
                int jobLevel = (int)colonist.ColonistData.JobRolesController.JobRoleLevel(pair.Key.Name);

                if (jobLevel > highestLevel)
                {
                    highestLevel = jobLevel;
                }
            }

            // Calculate difference and set as a modification. Negative values mean our highest job level satisfies the requirement
            riskModification += (highestLevel - pair.Value) * 0.05f;

        }

        return BaseRiskPercent() - riskModification;
    }




    public override void TriggerPOI(ESurfaceVehicle vehicle)
    {
        base.TriggerPOI(vehicle);
    }

    /// <summary>
    /// Translation key is "&lt;this&gt;.&lt;name&gt;.&lt;suffix&gt;". An unhandled value returns
    /// the placeholder string.
    /// </summary>
    public string SuccessResultString(GDMapPOI_General.ESuccessResult result)
    {
        string resultString = "?!?!?";

        switch(result)
        {
            case GDMapPOI_General.ESuccessResult.CriticalSuccess:
            	resultString = string.Format("{0}.{1}.critsuccess", this, _name).Translate();
            	break;
            case GDMapPOI_General.ESuccessResult.Success:
                resultString = string.Format("{0}.{1}.success", this, _name).Translate();
                break;
            case GDMapPOI_General.ESuccessResult.CriticalFailure:
                resultString = string.Format("{0}.{1}.critfail", this, _name).Translate();
                break;
            case GDMapPOI_General.ESuccessResult.Failure:
                resultString = string.Format("{0}.{1}.fail", this, _name).Translate();
                break;
        }

        return resultString;
    }

    public GDMapPOI_General.ESuccessResult SuccessResult(ESurfaceVehicle vehicle)
    {
        CVehiclePassengers passengers = vehicle.FindComponent<CVehiclePassengers>();
        List<EColonist> colonists = new List<EColonist>();
        // Empty passenger slots are skipped.
        foreach(var p in passengers.Passengers )
        {
            if(p == null)
                continue;
            colonists.Add(p.Parent as EColonist);
        }

        float finalRiskPercent = FinalRiskPercent(colonists);
        // Risk 0.2 gives an 80% success roll. A success turns critical on a second roll of 4% (5%
        // of 80), and a failure on a roll of 1% (5% of 20).
        float successPercent = (1-finalRiskPercent) * 100;
        if (NumUtil.RandomChanceTriggerPercent(successPercent))
        {
            // can be a critical success?
            if (NumUtil.RandomChanceTriggerPercent(successPercent * 0.05f))
            {
                return GDMapPOI_General.ESuccessResult.CriticalSuccess;
            }

            return GDMapPOI_General.ESuccessResult.Success;
        }

        if (NumUtil.RandomChanceTriggerPercent((100-successPercent) * 0.05f))
        {
            return GDMapPOI_General.ESuccessResult.CriticalFailure;
        }

        return GDMapPOI_General.ESuccessResult.Failure;
    }


}
