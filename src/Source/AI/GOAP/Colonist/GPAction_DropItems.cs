using System.Collections;
using System.Collections.Generic;

public class GPActionDropItems : GDGOAPAction
{
    public GPActionDropItems() : base()
    { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        this._effects.Set("DropItems", true);
        return base.GetEffects(goalState);
    }

    /// <summary>
    /// Gets the settings used by the post perform method to perform this action.
    /// </summary>
    /// <param name="goalState"></param>
    /// <returns>The settings.</returns>
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // A short 0.2 s pause comes before the drop.
        yield return new YTWaitForSeconds(0.2f);

        // First things First, drop items in inventory
        if (!Agent.Inventory.ItemInventory.Empty)
        {
            // The whole inventory is dropped at the colonist's cell first. TakeAll then empties
            // the colonist's inventory so the items are not both held and on the floor.
            MF.Core.GM.InventoryMgr.DropOnFloor(Agent.ParentColonist.PrimaryCell, Agent.Inventory.ItemInventory);
            Agent.Inventory.TakeAll();
        }

        ActionComplete();
    }
}
