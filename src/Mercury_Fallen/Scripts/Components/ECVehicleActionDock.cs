/*
 * Brings the vehicle back into the facility. If it already stands on the facility tile or next to
 * it, it docks at once. Otherwise it subscribes to path completion on its nav agent and targets
 * the facility's closest interaction point, docking when the move ends. The subscription is
 * removed on both stop and completion.
 */
using UnityEngine;

using MF.Core;

public class CVehicleActionDock : CVehicleAction
{
    CNavAgent           _nav;
    ESurfaceVehicle     _vehicle;

    public override void OnActionStarted()
    {
        base.OnActionStarted();

        _vehicle = _parent as ESurfaceVehicle;

        if (_vehicle == null)
            return;

        // Check to see if we ready to dock
        if (IsReadyToDock())
        {
            // Dock Instantly
            if (_vehicle != null)
                Singleton<GameManager>.Instance.PlanetMapData.DockVehicle(_vehicle);

            // An instant dock finishes the action inside OnActionStarted, before StartAction
            // returns.
            ActionComplete();
        }
        else
        {
            _nav = _parent.FindComponent<CNavAgent>();
            _nav.CBPathMoveComplete += OnPathMovementComplete;

            // Movement is left to the vehicle's own targeting; this action only waits for the nav
            // agent's completion callback.
            _vehicle.SetTargetLocation(GM.PlanetMap.FacilityEntity.ClosestInteractionPoint(_vehicle.ActiveTile, _vehicle));
        }
    }

    public override void OnActionStopped()
    {
        base.OnActionStopped();

        if (_nav != null)
            _nav.CancelMovement();

        Cleanup();
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();

        Cleanup();
    }

    void Cleanup()
    {
        if (_nav != null)
            _nav.CBPathMoveComplete -= OnPathMovementComplete;
    }

    void OnPathMovementComplete(CNavAgent obj)
    {
        if (IsReadyToDock())
        {
            // The docked notice is pushed only when the player can't see the vehicle: off camera
            // and with the planet map UI closed.
            if (ParentAsEntity != null && !ParentAsEntity.GameObjectComp.VisibleInCameraView() && !GM.PlanetMapUI.Visible)
                GM.UIMgr.PushNotification("notice_world_vehicledocked", null, ParentAsEntity.DisplayName);

            GM.PlanetMap.DockVehicle(_vehicle);
            ActionComplete();
        }
        else
        {
            // A failed arrival only logs; the action stays running and the subscription stays in
            // place.
            Debug.LogError(this + " :: Docking Moved Vehicle to Adjacent Facility Tile, But For Some Reason We Aren't Ready To Dock?!?");
        }
    }

    /// <summary>
    /// Ready means standing on the facility tile or on any non-null neighbour of it.
    /// </summary>
    bool        IsReadyToDock()
    {
        // Check to see if vehcile is on same tile as facility or next to faclity
        if (_vehicle.ActiveTile == GM.PlanetMap.FacilityTile)
            return true;

        foreach (PlanetMapTile tile in _vehicle.ActiveTile.Neighbors)
        {
            if (tile == null)
                continue;

            if (tile == GM.PlanetMap.FacilityTile)
                return true;
        }

        return false;
    }
}
