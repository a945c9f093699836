/*
 * Follows the same confirm-then-convert flow as the mining conversion, but spawns a remote radar
 * platform. It needs only a non-water tile without an existing outpost.
 */
using MF.Core;

public class CVehicleActionConvToRadarPlatform : CVehicleAction
{
    public override bool CanStartAction()
    {
        if (!base.CanStartAction())
            return false;

        var vehicle = _parent as ESurfaceVehicle;

        if (vehicle.ActiveTile.IsWater  || GM.PlanetMap.SurfaceOutpostAtTile(vehicle.ActiveTile))
            return false;

        return true;
    }

    public override void OnActionStarted()
    {
        base.OnActionStarted();

        var vehicle = _parent as ESurfaceVehicle;

        // Ask if player wants to convert to outpost
        var winOk = GM.UIMgr.SpawnOKCancelWin("CVehicleActionConvToRadarPlatform.confirm".Translate(vehicle.DisplayName), UIWinOKCancel.EWinOkCancelMode.OKCancel);
        winOk.CBOkButtonClicked += OnOkBtnClicked;
        // While the window is open the action keeps running. Cancel ends it through StopAction,
        // and OK replaces the vehicle with the platform.
        winOk.CBCancelButtonClicked += OnCancelBtnClicked;

    }

    void OnCancelBtnClicked(UIWinOKCancel obj)
    {
        StopAction();
    }

    void OnOkBtnClicked(UIWinOKCancel obj)
    {
        // Convert To Radar Platform
        var vehicle = _parent as ESurfaceVehicle;

        ESurfaceOutpost outpost = GM.PlanetMap.SpawnOutpost(vehicle.ActiveTile, "remote_radar_platform") as ESurfaceOutpost;
        outpost.BuildInfo.AutoComplete(true);

        GM.PlanetMap.RemoveVehicle(vehicle.VehicleData, true);
        vehicle.Destroy();
    }
}
