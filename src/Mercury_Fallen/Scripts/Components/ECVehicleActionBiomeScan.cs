/*
 * Scans the biome under the vehicle. On start it spawns a sweep effect at the tile and a looping
 * scan sound, then counts one second at a time up to the vehicle's ScanTime while updating
 * Progress. When the count is reached it rolls the biome's scan loot table, drops the result into
 * the facility, refreshes the map and posts a notification that opens a contents window. Pausing
 * for recharge hides the effect and pauses the sound, and stopping cancels the routine and removes
 * both.
 */
using MF.Core;
using System.Collections;
using UnityEngine;

public class CVehicleActionBiomeScan : CVehicleAction
{
    YieldRoutine    _scanRoutine;
    GameEntity      _scanEffect;
    CAudioOneShot   _actionAudio;

    public override bool        CanStartAction()
    {
        if (!base.CanStartAction())
            return false;

        var vehicle = _parent as ESurfaceVehicle;

        if (vehicle == null)
            return false;

        // A tile with no biome passes this check; HandleScanResult then does nothing for it.
        if (vehicle.ActiveTile.Biome != null && !vehicle.ActiveTile.Biome.AvailableToScan())
            return false;

        return true;
    }

    public override void    OnActionStarted()
    {
        var vehicle = _parent as ESurfaceVehicle;

        if (vehicle == null)
            return;

        // Set power consumption
        ConsumePower = true;

        _scanRoutine = new YieldRoutine(ScanRoutine());

    }

    public override void    OnActionStopped()
    {
        base.OnActionStopped();

        if (_scanRoutine != null)
        {
            _scanRoutine.Cancel();
            _scanRoutine = null;
        }

        if (_scanEffect != null)
        {
            _scanEffect.Destroy();
            _scanEffect = null;
        }

        if (_actionAudio != null)
        {
            ParentAsEntity.RemoveComponent(_actionAudio);
            _actionAudio = null;
        }


    }

    public override void OnActionPaused()
    {
        base.OnActionPaused();

        if (_actionAudio != null)
            _actionAudio.Pause();

        if (_scanEffect != null)
            _scanEffect.Hide();
    }

    public override void OnActionResumed()
    {
        base.OnActionResumed();

        if (_actionAudio != null)
            _actionAudio.UnPause();

        if (_scanEffect != null)
            _scanEffect.Show();
    }

    IEnumerator         ScanRoutine()
    {
        ESurfaceVehicle vehicle = _parent as ESurfaceVehicle;
        // Start Sweep Effect
        _scanEffect = GM.DB.GetInstanceOf("pfx_surfacescan") as GameEntity;

        _scanEffect.UpdateVisuals();
        Vector3 pos = vehicle.ActiveTile.WorldCoords3;
        // The effect's height is forced to 0.06 regardless of the tile's own y.
        pos.y = 0.06f;
        _scanEffect.SetPosition(pos);

        _scanEffect.GameObjectComp.SetTransform(_scanEffect.Transform);

        // Guarded so a second start never adds a second sound component while one is present.
        if (_actionAudio == null)
        {
            _actionAudio = ParentAsEntity.AddComponent(new CAudioOneShot("Audio/FX/sfx_scanloop")) as CAudioOneShot;
            _actionAudio.SetProperties(1f, true, false);
        }

        float scannedAmount = 0;
        float scanSpeed = vehicle.VehicleData.ScanTime;

        // Example: ScanTime 5 gives Progress 0.2, 0.4 … 1.0 over five seconds. This loop does not
        // check PausedForRecharge.
        while (scannedAmount < vehicle.VehicleData.ScanTime)
        {
            yield return new YTWaitForSeconds(1f);
            scannedAmount += 1f;
            Progress = scannedAmount / vehicle.VehicleData.ScanTime;
        }

        HandleScanResult();

        if (_actionAudio != null)
        {
            ParentAsEntity.RemoveComponent(_actionAudio);
            _actionAudio = null;
        }

        // Running is cleared here before ActionComplete, which clears it again and cancels the
        // base loop.
        Running = false;

        _scanEffect.Destroy();
        _scanEffect = null;

        _scanRoutine = null;

        ActionComplete();
    }

    void HandleScanResult()
    {
        // Do biome scan
        ESurfaceVehicle vehicle = _parent as ESurfaceVehicle;

        if (vehicle == null || vehicle.ActiveTile.Biome == null)
            return;

        // Get scan results, and show to player.
        GDLootTable dt = GM.DB.FindDataByType<GDLootTable>(vehicle.ActiveTile.Biome.ScanLootTable);

        if (dt == null)
            return;
        
        var scanResult = dt.Result(1f);

        // Show to Player Biome Scanning Results
        dt.ApplyResultDropInFacility(scanResult);

        GM.PlanetMap.Renderer.UpdateForMapMode();

        string biomeName = vehicle.ActiveTile.Biome.DisplayName;

        // The callback captures scanResult and biomeName, so the window shows this scan's loot
        // whenever the player opens the notice.
        GM.UIMgr.PushNotification("notice_world_biomescan", (data, buttonHUD) => 
        {
            GameObject go = Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_wincanistercontents");
            UIWinCanisterContents ui = go.GetComponent<UIWinCanisterContents>();
            ui.Show();

            string topName = ExtString.Translate("uiwin.biomescanresults.header", biomeName);
            ui.SetContents(topName, scanResult);
        });
    }
}
