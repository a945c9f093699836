/*
 * Plans a work action that refills crop growers. It collects the nutrient haul requests of allowed
 * plant crops and the food haul requests of allowed fish crops, then sets them as the HaulToOrder
 * precondition, which GPActionHaulTo satisfies by echoing that list as its effect. The same list
 * is stored on the blackboard so CheckProceduralPreconditions can reject a plan when nothing was
 * found. YieldPerform only waits briefly, because the delivery itself happens in the action that
 * satisfies HaulToOrder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class GPActionHaulCropNutrient : GDGOAPAction
{
    private static string BB_HAULNUTRIENTLIST_ID = "ACTHC_HaulCropNutrient";

    /// <summary>
    /// Type names split from the "allowed_crops" property. They are matched against each grower's
    /// current crop type.
    /// </summary>
    private string[] _allowedCropTypes;

    public GPActionHaulCropNutrient()
    {
        
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        if (HasPropertyValue("allowed_crops"))
        {
            _allowedCropTypes = ExtString.CleanXmlStr(GetPropertyValue<string>("allowed_crops")).Split('/');
        }
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // When the list is empty, neither the precondition nor the blackboard entry is set.
        List<CHaulItems> refeedList = BuildHaulList();
        if (refeedList.Count > 0)
        {
            _preconditions.Set("HaulToOrder", refeedList);
            Agent.Blackboard.Set(BB_HAULNUTRIENTLIST_ID, refeedList);
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(BB_HAULNUTRIENTLIST_ID) == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    private List<CHaulItems> BuildHaulList()
    {
        var allCrops = GM.ComponentsMgr.FindComponents<CCropGrower>();
        List<CHaulItems> hauls = new List<CHaulItems>();
        // A crop is kept when it is of an allowed type, passes the roster check, is operational
        // and built, and has a haul request with items still available to haul.
        foreach (CCropGrower cg in allCrops)
        {
            if (cg.CurrentCrop == null)
            {
                continue;
            }

            bool allowedCrop = false;
            foreach (string cropType in _allowedCropTypes)
            {
                // The null-conditional makes an unresolvable type name count as not matching.
                if (Type.GetType(cropType)?.IsAssignableFrom(cg.CurrentCrop.GetType()) == true)
                {
                    allowedCrop = true;
                    break;
                }
            }

            if (!allowedCrop)
            {
                continue;
            }

            if (!RosterCheck(cg.ParentAsEntity))
            {
                continue;
            }
            if (!GenUtil.IsEntityOperational(cg.ParentAsEntity))
            {
                continue;
            }
            if (!GenUtil.IsEntityBuilt(cg.ParentAsEntity))
            {
                continue;
            }

            // Plant and fish crops each contribute their own request, and a crop of neither type
            // adds nothing.
            GDCropPlant plant = cg.CurrentCrop as GDCropPlant;
            if (plant != null)
            {
                if (plant.NutrientItemHaulRequest == null || 
                    plant.NutrientItemHaulRequest.ItemsAvailableToHaul().Empty)
                {
                    continue;
                }
                
                hauls.Add(plant.NutrientItemHaulRequest);
            }
            GDCropFish fishPond = cg.CurrentCrop as GDCropFish;
            if (fishPond != null)
            {
                if (fishPond.FoodItemHaulRequest == null ||
                    fishPond.FoodItemHaulRequest.ItemsAvailableToHaul().Empty)
                {
                    continue; 
                }
                
                hauls.Add(fishPond.FoodItemHaulRequest);
            }
            
        }

        return hauls;
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // Waits a fifth of the agent's work delay before completing: a 5 second delay gives a 1
        // second wait.
        yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this) * 0.2f);
        ActionComplete();
    }
}
