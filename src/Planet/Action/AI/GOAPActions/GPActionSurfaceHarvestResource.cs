/*
 * Has a surface vehicle mine a resource on its first waypoint tile into its inventory, one unit
 * per second, down to a depth cap taken from its current vehicle action. GeneratePreconditions
 * stores the harvestable and that cap on the blackboard, GetSettings moves to the resource tile,
 * and YieldPerform runs a looping animation and sound while mining. AbortAction and ActionComplete
 * both run Cleanup first, so the animation stops and the audio component is removed whichever way
 * the action ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionSurfaceHarvestResource : GDGOAPAction
{
    const string BB_RESOURCE_TARGET = "ACTSurfaceHarvestResource_TargetResource";
    /// <summary>
    /// Stored next to the target so YieldPerform mines to the same depth that was checked during
    /// planning.
    /// </summary>
    const string BB_HARVEST_MAXDEPTH = "ACTSurfaceHarvestResource_HarvestMaxDepth";

    /// <summary>
    /// Looping mining sound that YieldPerform adds to the vehicle and Cleanup removes.
    /// </summary>
    private CAudioOneShot _actionAudio;

    public GPActionSurfaceHarvestResource() : base() { }

    public override string ActionDescription()
    {
        var resTarget = Agent.Blackboard.Get(BB_RESOURCE_TARGET) as CSurfaceHarvestable;
        if (resTarget != null)
        {

            // Shows the display name of the item whose ID matches the resource's ResourceID, and
            // falls back to DisplayName when there is no target or item.
            var resItem = MF.Core.GM.DB.FindDataByType<GDItem>(resTarget.ResourceID);
            if (resItem != null)
            {
                return string.Format(Description, resItem.DisplayName);
            }
        }

        return DisplayName;
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        var vehicle = Agent.Parent as ESurfaceVehicle;
        // Nothing is stored unless the vehicle has a current action; a CVehicleActionMineTile
        // supplies its own MaxHarvestDepth, otherwise Surface is used.
        if (vehicle != null && vehicle.CurrentAction != null)
        {
            // Determine the maximum depth to which we can harvest.
            Enums.ESurfaceResDepth maxHarvestDepth = Enums.ESurfaceResDepth.Surface;

            if (vehicle.CurrentAction is CVehicleActionMineTile)
            {
                maxHarvestDepth = (vehicle.CurrentAction as CVehicleActionMineTile).MaxHarvestDepth;
            }

            // A full inventory stores no target.
            if (vehicle.Inventory.IsFull)
            {
                return base.GeneratePreconditions(goalState);
            }

            var waypoints = vehicle.FindComponent<CSurfaceUnitWaypoints>();
            // Only the tile of the first waypoint is searched.
            if (waypoints.Waypoints.Count > 0)
            {
                var targetTile = waypoints.Waypoints.First().Key;

                // Set target resource
                foreach (var entity in targetTile.Entities)
                {
                    if (entity is ESurfaceResource)
                    {
                        var harvestable = (entity as ESurfaceResource).Harvestable;
                        // The first resource entity on the tile with any amount within the depth
                        // cap becomes the target; a resource whose stock lies only deeper than the
                        // cap is skipped.
                        if (harvestable != null && harvestable.ResourceAmountUpToDepth(maxHarvestDepth) > 0)
                        {
                            Agent.Blackboard.Set(BB_RESOURCE_TARGET, harvestable);
                            Agent.Blackboard.Set(BB_HARVEST_MAXDEPTH, maxHarvestDepth);
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.Log(this + " :: Error Generating Preconditions. No Waypoints Defined.");
            }
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(BB_RESOURCE_TARGET) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var resource = Agent.Blackboard.Get(BB_RESOURCE_TARGET) as CSurfaceHarvestable;
        if (resource != null)
        {
            var resourceEntity = resource.Parent as ESurfaceResource;
            if (resourceEntity != null)
            {
                _settings.UseYieldPerform = true;
                _settings.TargetPosition = resourceEntity.ActiveTile.WorldCoords3;
                _settings.RequireInRange = true;
            }
        }

        return base.GetSettings(goalState);
    }

    public override void AbortAction()
    {
        // Cleanup runs before the base call so the animation and sound also end when the action is
        // aborted.
        Cleanup();
        base.AbortAction();
    }

    public override void ActionComplete()
    {
        Cleanup();
        base.ActionComplete();
    }

    private void Cleanup()
    {
        var vehicle = Agent.Parent as ESurfaceVehicle;
        if (vehicle != null)
        {
            vehicle.StopAnimationSequence();

            if (_actionAudio != null)
            {
                vehicle.RemoveComponent(_actionAudio);
                // Nulled so that later Cleanup calls skip the removal.
                _actionAudio = null;
            }
        }
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        var sh = Agent.Blackboard.Get(BB_RESOURCE_TARGET) as CSurfaceHarvestable;
        var ve = Agent.Parent as ESurfaceVehicle;
        if(sh == null || ve == null)
        {
            AbortAction();
            yield break;
        }

        // Get Max Depth Allowed
        Enums.ESurfaceResDepth maxMineDepth = (Enums.ESurfaceResDepth)Agent.Blackboard.Get(BB_HARVEST_MAXDEPTH);

        // Trigger Animation
        ve.TriggerAnimationSequence("anim_vaction_mine_in", "anim_vaction_mine_loop", "anim_vaction_mine_out");

        // Trigger SFX
        _actionAudio = ve.AddComponent(new CAudioOneShot("Audio/FX/sndfx_loop_minelaser"), true) as CAudioOneShot;
        _actionAudio.SetProperties(1.0f, true, false);

        // Each pass waits one second, then stops if the agent inventory is full or nothing is left
        // within the cap; otherwise it mines one unit and adds it only when MineToDepth reports
        // success. With 3 units left and 2 free slots, the loop gains 2 units and breaks on the
        // third pass, after about 3 s.
        while (true)
        {
            yield return new YTWaitForSeconds(1f);
            if(Agent.Inventory.IsFull || sh == null || sh.ResourceAmountUpToDepth(maxMineDepth) <= 0)
            {
                break;
            }

            if(sh.MineToDepth(maxMineDepth, 1))
            {
                Agent.Inventory.AddItem(sh.ResourceID, 1);
            }
        }

        // The notification is pushed only when the resource ran out within the cap, not when the
        // inventory filled; its button opens the planet map section and centres the camera on the
        // vehicle's tile.
        if(sh == null || sh.ResourceAmountUpToDepth(maxMineDepth) <= 0)
        {
            MF.Core.GM.UIMgr.PushNotification("notice_pm_vehiclefinishedmining", delegate (GDNotifyEvent data, UIHUDNoticeButton button)
            {
                MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.ShowToSection("planet_map");
                MF.Core.GM.PlanetMapCamera.SetPosition(ve.ActiveTile.WorldCoords3);
            }, ve.DisplayName);
        }
        ActionComplete();
    }
}
