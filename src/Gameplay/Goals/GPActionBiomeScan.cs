/*
 * Scans the biome of the tile a surface vehicle is standing on. The action is offered only when
 * that tile has a biome available to scan. The coroutine places a scan effect on the tile and
 * loops scan audio. It waits out the vehicle's ScanTime in one-second steps, then rolls the
 * biome's loot table into the vehicle's inventory. A notification is pushed whose button opens a
 * window listing the results. The audio component and the effect are removed before the action
 * completes.
 */
using System.Collections;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class GPActionBiomeScan : GDGOAPAction
{
    public GPActionBiomeScan() : base()
    { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        ESurfaceVehicle ve = Agent.Parent as ESurfaceVehicle;
        if (ve == null)
        {
            return false;
        }

        // Both a biome and its own scan availability are required, the same biome that
        // HandleScanResult later reads the loot table from.
        if (ve.ActiveTile.Biome == null || !ve.ActiveTile.Biome.AvailableToScan())
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        ESurfaceVehicle vehicle = Agent.Parent as ESurfaceVehicle;
        if (vehicle == null)
        {
            AbortAction();
            yield break;
        }

        GameEntity _scanEffect = GM.DB.GetInstanceOf("pfx_surfacescan") as GameEntity;
        _scanEffect.UpdateVisuals();
        Vector3 pos = vehicle.ActiveTile.WorldCoords3;
        // The effect is placed at the tile's position but at a fixed height of 0.06.
        pos.y = 0.06f;
        _scanEffect.SetPosition(pos);
        _scanEffect.GameObjectComp.SetTransform(_scanEffect.Transform);

        CAudioOneShot _actionAudio = vehicle.AddComponent(new CAudioOneShot("Audio/FX/sfx_scanloop"), true) as CAudioOneShot;
        _actionAudio.SetProperties(1f, true, false);

        float scannedAmount = 0f;
        // The wait is counted in whole seconds, so a fractional ScanTime rounds up. For example,
        // ScanTime 2.5 passes at 0, 1 and 2, so the wait is 3 seconds.
        while (scannedAmount < vehicle.VehicleData.ScanTime)
        {
            yield return new YTWaitForSeconds(1f);
            scannedAmount += 1f;
        }

        HandleScanResult(vehicle);

        if (_actionAudio != null)
        {
            vehicle.RemoveComponent(_actionAudio);
            _actionAudio = null;
        }

        _scanEffect.Destroy();
        _scanEffect = null;

        ActionComplete();
    }

    private void HandleScanResult(ESurfaceVehicle vehicle)
    {
        if (vehicle == null || vehicle.ActiveTile.Biome == null)
        {
            return;
        }

        // The loot table is looked up by the id the biome names. If no table or no biome exists,
        // there is no loot and no notification.
        GDLootTable scanLootTable = GM.DB.FindDataByType<GDLootTable>(vehicle.ActiveTile.Biome.ScanLootTable);
        if (scanLootTable == null)
        {
            return;
        }

        Dictionary<GameData, int> result = scanLootTable.Result();
        // The rolled result is applied to the vehicle's item inventory, or to null when the
        // vehicle has none. The same dictionary is kept for the results window.
        scanLootTable.ApplyResult(result, vehicle.Inventory == null ? null : vehicle.Inventory.ItemInventory);
        GM.PlanetMap.Renderer.UpdateForMapMode();

        string headerStr = "uiwin.biomescanresults.header".Translate(vehicle.ActiveTile.Biome.DisplayName);
        // The callback runs later, when the notice button is used. It captures the header text and
        // the rolled result so the window shows this scan's loot.
        GM.UIMgr.PushNotification("notice_world_biomescan", (GDNotifyEvent data, UIHUDNoticeButton button) => {
            GameObject window = GameManager.Instance.UIMgr.SpawnWindow("ui_wincanistercontents");
            UIWinCanisterContents uiWindow = window.GetComponent<UIWinCanisterContents>();
            uiWindow.Show();
            uiWindow.SetContents(headerStr, result);
        });
    }
}
