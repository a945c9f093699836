/*
 * Plans and performs planting the current crop in a crop grower component, limited to the crop
 * types in the action's allowed_crops property. GeneratePreconditions finds a grower, stores it
 * and its crop on the blackboard, and turns the seeds available in the world into a HasItems
 * precondition. CheckProceduralPreconditions needs both entries. GetSettings walks the agent to
 * the grower's work position and reserves it, and OnMoveToTarget checks the grower again.
 * YieldPerform plays the planting animation with a seed particle effect, plants the crop and takes
 * one seed.
 */
using System.Collections;
using UnityEngine;

public class GPActionPlantCrop : GDGOAPAction
{
    /// <summary>
    /// Crop types passed to ReadyForPlanting; the field stays null when the allowed_crops property
    /// is absent.
    /// </summary>
    string[] _allowedCropTypes;

    private const string BB_Grower_ID = "ACTPlantCrop_CCropGrower";
    private const string BB_CropData_ID = "ACTPlantCrop_GDCropData";

    public GPActionPlantCrop()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        if (HasPropertyValue("allowed_crops"))
        {
            // The cleaned value is split on '/', so a value such as "a/b" yields two entries.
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
        CCropGrower targetCrop = ValidCropGrower(Agent, this);
        if (targetCrop != null)
        {
            // Only a grower whose current crop exists and is not active is stored; otherwise
            // neither blackboard entry is written here.
            if (targetCrop.CurrentCrop != null && !targetCrop.CurrentCrop.Active)
            {


                Agent.Blackboard.Set(BB_Grower_ID, targetCrop);

                // If the seed isn't allocated yet, we need to set it
                if (!string.IsNullOrEmpty(targetCrop.CurrentCrop.SeedItemID))
                {
                    // The seeds needed are capped by what exists in the world. Needing 4 with 2 in
                    // the world requires 2. With 0 in the world, no HasItems is set and the crop
                    // data is not stored, so CheckProceduralPreconditions rejects the plan.
                    int numSeedsNeeded = targetCrop.NumSeedsToPlant();
                    int numAvail = Mathf.Min(MF.Core.GM.InventoryMgr.ItemQuantityInWorld(targetCrop.CurrentCrop.SeedItemID), numSeedsNeeded);

                    if (numAvail > 0)
                    {
                        Inventory inv = new Inventory();
                        inv.IncrementItem(targetCrop.CurrentCrop.SeedItemID, numAvail);
                        _preconditions.Set("HasItems", inv);
                        Agent.Blackboard.Set(BB_CropData_ID, targetCrop.CurrentCrop);
                    }
                }

            }
        }

        GOAPState state = base.GeneratePreconditions(goalState);

        return state;
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Both entries are needed. The crop data is written only when a seed item exists and some
        // seeds are available, so a crop without a seed item fails here.
        if (Agent.Blackboard.Get(BB_Grower_ID) == null || Agent.Blackboard.Get(BB_CropData_ID) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

   

    public CCropGrower ValidCropGrower(CGOAPAgent agent, GDGOAPAction action)
    {
        // Returns the first grower in the component manager's order that passes IsValidGrower, not
        // the nearest one.
        var potentials = GameManager.Instance.CompMgr.FindComponents<CCropGrower>();
        if (potentials != null)
        {
            foreach (CCropGrower item in potentials)
            {
                if (!IsValidGrower(item))
                {
                    continue;
                }

              
                return item;
            }
        }

        return null;
    }

    private bool IsValidGrower(CCropGrower cg)
    {
        // A grower qualifies only if it is ready for planting for this agent and the allowed crop
        // types, can be reserved, and passes RosterCheck.
        if (cg.ReadyForPlanting(Agent, _allowedCropTypes))
        {
            if (!CanReserve(cg.Parent))
            {
                return false;
            }

            if (!RosterCheck(cg.Parent))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    public override void OnMoveToTarget(GOAPActionSettings settings)
    {
        base.OnMoveToTarget(settings);
        if (settings.TargetEntity == null)
        {
            AbortAction();
            return;
        }

        // Repeats the planning-time check in the move-to-target step and aborts if the grower is
        // no longer ready, reservable or allowed by the roster.
        CCropGrower cg = settings.TargetEntity.FindComponent<CCropGrower>();
        if (!IsValidGrower(cg))
        {
            AbortAction();
        }
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CCropGrower targetCrop = Agent.Blackboard.Get(BB_Grower_ID) as CCropGrower;
        if (targetCrop == null)
        {
            return base.GetSettings(goalState);
        }

        // Planting Settings
        _settings.UseYieldPerform = true;
        _settings.TargetEntity = targetCrop.ParentAsEntity;
        _settings.RequireInRange = true;
        _settings.InteractSpot = targetCrop.InteractSpot();
        _settings.TargetPosition = targetCrop.WorkPosition();
        _settings.ReservedEntity = targetCrop.ParentAsEntity;

         _settings.AnimationID = "Idle";


        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CCropGrower cg = Agent.Blackboard.Get(BB_Grower_ID) as CCropGrower;
        if (cg == null)
        {
            AbortAction();
            yield break;
        }

        CAttachPoint seedsPoint = Agent.ParentColonist.FindComponent<CAttachPoint>("utility");
        GameObject seedParticleEffect = null;
        if (seedsPoint != null)
        {
            // The seed effect is spawned and parented to the utility attach point's bone at zero
            // local offset, so it moves with that bone during the animation.
            GameObject bReset = MF.Core.GM.DB.GetResource<GameObject>("Effects/PFX_DropSeeds");
            seedParticleEffect = Object.Instantiate(bReset);
            if (seedParticleEffect != null)
            {
                seedParticleEffect.transform.SetParent(seedsPoint.GetBoneTransform());
                seedParticleEffect.transform.localPosition = Vector3.zero;
            }
        }

        yield return new YTPlayAndWaitAnimation(Agent.ParentAsEntity, cg.AnimPlant);

        // Planting happens only after the animation has finished playing.
        cg.PlantCurrentCrop(Agent);

        GDCrop cropData = Agent.Blackboard.Get(BB_CropData_ID) as GDCrop;
        if(cropData != null && !string.IsNullOrEmpty(cropData.SeedItemID))
        {
            // Exactly one seed item is taken, whatever count the HasItems precondition asked for.
            Agent.Inventory.TakeItem(cropData.SeedItemID, 1);
        }

        Agent.UpdateActionExperience(this, 1f);

        // The effect exists only when the attach point was found and the instance was created, so
        // it is destroyed only in that case.
        if (seedParticleEffect != null)
        {
            Object.Destroy(seedParticleEffect);
        }

        // Complete the action, we've established the job
        ActionComplete();
        yield break;
    }
}
