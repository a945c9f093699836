/*
 * Unloads a vehicle's cargo into the facility. It can start only when the vehicle has no current
 * action, carries items and stands next to the facility tile. A routine then moves one unit of the
 * first listed item every 0.2 seconds until the inventory is empty, then calls ActionComplete.
 * Stopping or completing cancels that routine.
 */
using MF.Core;
using System.Collections;
using System.Linq;

public class CVehicleActionDropOffItems : CVehicleAction
{
    YieldRoutine _dropOffRoutine;

    public override bool        CanStartAction()
    {
        if (!base.CanStartAction())
            return false;

        var vehicle = _parent as ESurfaceVehicle;

        if (vehicle == null)
            return false;

        // Cant Do Anything Else
        if (vehicle.CurrentAction != null)
            return false;

        // No Items To Pickup
        if (vehicle.Inventory == null || vehicle.Inventory.ItemInventory.TotalNumItems == 0)
            return false;

        // Return true when adjacent to facility tile
        var neighbors = vehicle.ActiveTile.Neighbors;

        foreach (PlanetMapTile tile in neighbors)
        {
            if (tile == null)
                continue;

            // Only neighbours count; standing on the facility tile itself makes this return false.
            if (tile == Singleton<GameManager>.Instance.PlanetMapData.FacilityTile)
                return true;
        }

        return false;
    }

    public override void OnActionStarted()
    {
        base.OnActionStarted();

        _dropOffRoutine = new YieldRoutine(DropOffRoutine());
    }

    public override void OnActionStopped()
    {
        base.OnActionStopped();

        if (_dropOffRoutine != null)
        {
            _dropOffRoutine.Cancel();
            _dropOffRoutine = null;
        }
    }

    IEnumerator         DropOffRoutine()
    {
        ESurfaceVehicle v = _parent as ESurfaceVehicle;

        if (v == null)
        {
            ActionComplete();
            yield break;
        }

        Progress = 0f;
        // The starting count is taken once, as a float, to serve as the divisor for Progress.
        float totalItems = v.Inventory.ItemInventory.TotalNumItems;

        while (v.Inventory.ItemInventory.TotalNumItems > 0)
        {
            // Each pass waits before moving an item, so 10 items take about two seconds.
            yield return new YTWaitForSeconds(0.2f);

            // Grab first item that we can find
            var item = v.Inventory.ItemInventory.Items.First();
            // One unit goes into the facility, then one is taken from the vehicle, so the loop
            // ends once the vehicle holds nothing.
            GM.InventoryMgr.DepositItemIntoFacility(item.Key, 1);
            v.Inventory.TakeItem(item.Key, 1);

            // Progress is remaining over starting total. With 10 items it reads 0.9 after the
            // first transfer and 0 when empty, and ActionComplete then resets it to 0.
            Progress = (float)v.Inventory.ItemInventory.TotalNumItems / totalItems;
        }

        ActionComplete();
    }

    public override void OnActionRunning()
    {
        base.OnActionRunning();
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();

        // When reached from inside the routine, this cancels the routine that is running it; the
        // reference is cleared either way.
        if (_dropOffRoutine != null)
        {
            _dropOffRoutine.Cancel();
            _dropOffRoutine = null;
        }
    }
}
