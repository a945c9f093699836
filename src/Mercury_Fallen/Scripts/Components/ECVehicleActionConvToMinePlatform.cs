/*
 * Converts the vehicle into a remote mining outpost after the player confirms. It can start only
 * on a non-water tile that holds a surface resource and has no outpost. Starting opens an
 * OK/Cancel window: OK spawns an auto-completed outpost on the tile, then removes and destroys the
 * vehicle, while Cancel stops the action.
 */
using MF.Core;
using UnityEngine;

public class CVehicleActionConvToMinePlatform : CVehicleAction
{
    public override bool        CanStartAction()
    {
        if (!base.CanStartAction())
            return false;

        var vehicle = _parent as ESurfaceVehicle;

        // At Tile That Has Resource On It
        bool canMine = false;
        // A single ESurfaceResource anywhere on the tile is enough to allow mining.
        foreach (var ent in vehicle.ActiveTile.Entities)
        {
            if (ent is ESurfaceResource)
            {
                canMine = true;
                break;
            }
        }

        if (!canMine || vehicle.ActiveTile.IsWater || GM.PlanetMap.SurfaceOutpostAtTile(vehicle.ActiveTile))
            return false;

        return true;
    }

    public override void OnActionStarted()
    {
        base.OnActionStarted();

        var vehicle = _parent as ESurfaceVehicle;

        // Ask if player wants to convert to outpost
        var winOk = GM.UIMgr.SpawnOKCancelWin("CVehicleActionConvToMinePlatform.confirm".Translate(vehicle.DisplayName), UIWinOKCancel.EWinOkCancelMode.OKCancel);
        // The action stays running while the window is open; only the two buttons end it.
        winOk.CBOkButtonClicked += OnOkBtnClicked;
        winOk.CBCancelButtonClicked += OnCancelBtnClicked;

    }

    void OnCancelBtnClicked(UIWinOKCancel obj)
    {
        StopAction();
    }

    void OnOkBtnClicked(UIWinOKCancel obj)
    {
        // Convert To Mining Facility
        var vehicle = _parent as ESurfaceVehicle;

        ESurfaceOutpost outpost = GM.PlanetMap.SpawnOutpost(vehicle.ActiveTile, "remote_mining_facility") as ESurfaceOutpost;
        // AutoComplete(true) finishes the outpost's construction at once, before the vehicle is
        // removed from the map and destroyed.
        outpost.BuildInfo.AutoComplete(true);

        GM.PlanetMap.RemoveVehicle(vehicle.VehicleData, true);
        vehicle.Destroy();
    }
}
