using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Enums;

/// <summary>
/// Crafts a batch of one queued recipe at a craft station. The station, queue item and batch size
/// are chosen in GeneratePreconditions and kept on the blackboard until the action ends.
/// </summary>
public class GPActionCraftItem : GDGOAPAction
{
    private const string BB_CRAFTCOUNT_ID = "ACTCraftItem_CraftCount";
    private const string BB_CRAFTQUEUE_ID = "ACTCraftItem_CraftQueue";
    private const string BB_CRAFTQUEUEITEM_ID = "ACTCraftItem_CraftQueueItem";

    public readonly string _dataItemToCraftID = "ItemToCraft";

    private string _jobRole = string.Empty;

    public GPActionCraftItem() : base()
    {}
    
    public override void OnLoaded()
    {
        base.OnLoaded();

        if (HasPropertyValue("job_role"))
        {
            _jobRole = GetPropertyValue<string>("job_role");
        }
    }

    public override string ActionDescription()
    {
        if (_settings.TargetEntity == null)
        {
            return DisplayName;
        }

        var craftQueueItem = Agent.Blackboard.Get(BB_CRAFTQUEUEITEM_ID) as CraftQueueItem;
        int craftCount = (int)Agent.Blackboard.Get(BB_CRAFTCOUNT_ID);

        if (craftQueueItem == null)
        {
            return DisplayName;
        }

        var recipeItemData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(craftQueueItem.Recipe.OutputItemID);
        if (recipeItemData == null)
        {
            return DisplayName;
        }

        // Description is formatted with the batch size as {0} and the output item's display name
        // as {1}.
        return string.Format(Description, craftCount, recipeItemData.DisplayName);
    }

    /// <summary>
    /// Gets the settings used by the post perform method to perform this action.
    /// </summary>
    /// <param name="goalState"></param>
    /// <returns>The settings.</returns>
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CCraftQueue craftQueue = Agent.Blackboard.Get(BB_CRAFTQUEUE_ID) as CCraftQueue;
        if (craftQueue != null)
        {
            // Prepare settings for movement to the destination and the item
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = craftQueue.ParentAsEntity;
            _settings.ReservedEntity = craftQueue.ParentAsEntity;

            _settings.RequireInRange = true;
            _settings.TargetPosition = craftQueue.WorkPosition();
            _settings.InteractSpot = craftQueue.WorkInteractSpot();

            _settings.AnimationID = craftQueue.AnimClipName;
            _settings.AttachPointID = "utility";
            _settings.AttachObjectID = craftQueue.AttachmentID;

            if (!string.IsNullOrEmpty(craftQueue.AudioId))
            {
                _settings.AudioID = craftQueue.AudioId;
                _settings.AudioLoop = true;
                _settings.AudioVolume = 0.25f;
            }            
        }

        return base.GetSettings(goalState);
    }

    /// <summary>
    /// Reset the default effects for this action
    /// </summary>
    public override void SetDefaultEffects()
    {
        base.SetDefaultEffects();
        // Effects default to no work done. GetEffects sets DoWork to true when this action is
        // considered.
        _effects.Set("DoWork", false);
    }

    /// <summary>
    /// Overrideable method for applying effects to a provided GOAP state and to return the resulting effect state of this action
    /// </summary>
    /// <param name="goalState">Goal state we want to check if this action fulfills</param>
    /// <returns></returns>
    public override GOAPState GetEffects(GOAPState goalState)
    {
        // set next effect state to have valid inventory 
        this._effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    /// <summary>
    /// Generate the precondition state to fulfill this action based on a given goal state
    /// </summary>
    /// <param name="goalState">Goal State we want to generate preconditions for</param>
    /// <returns></returns>
    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        CCraftQueue cloneCraftQueue = Agent.Blackboard.Get(BB_CRAFTQUEUE_ID) as CCraftQueue;
        // A queue already on the blackboard means a batch is planned. That choice is kept instead
        // of picking a new station and batch size.
        if (cloneCraftQueue != null)
        {
            return base.GeneratePreconditions(goalState);
        }

        // Get Craft Queue
        CCraftQueue craftQueue = GetCraftQueue();
        if (craftQueue != null)
        {            
            // Get Next Thing that we want to craft
            CraftQueueItem craftItem = craftQueue.NextCraftableItem();
            
            // The most number of items that are craftable
            var colonistCraftSkill = (int)Agent.ParentColonist.ColonistData.JobRolesController.JobRoleLevel(_jobRole);

            // 1. Determine the number of crafts we can make based on our job skill level (value is between 0-5 or 0-10 after expert training)
            // 2. Using the number we determined from the previous step, determine the maximum craftable amount
            //      - We know we should not craft more than 'craftSkill' because anything more than that means we are taking more materials
            //          than actually needed.
            var craftCount = Mathf.Min(colonistCraftSkill, craftItem.NumToCraft());

            // Base Recipe Ingredient Inventory
            Inventory recipeIngredientInv = craftItem.IngredientsInventory;

            // All Ingredient Inventory to craft the amount
            Inventory allIngredientInv = recipeIngredientInv * craftCount;

            // Determines if we can pack items into the inventory of the pawn
            // Check against inventory space so it doesn't try to draw too much materials from inventory when the pawn
            // does not have enough space - causing an infinite loop issue of behaviors
            List<ItemMoveOrder> pickupOrders = null;
            // Example: skill 3 with 5 left to craft gives craftCount 3, and at 2 items per craft
            // the batch needs 6. With space for 4, one set is dropped, leaving 4 items and a count
            // of 2. If no pickup orders exist for that, another set is dropped. An empty batch
            // ends the loop.
            while (pickupOrders == null)
            {
                if (allIngredientInv.TotalNumItems > Agent.ParentColonist.ColonistData.Inventory.ItemSpaceRemaining())
                {
                    // One craft's worth of ingredients is removed at a time until the batch fits
                    // the colonist's free space.
                    allIngredientInv -= recipeIngredientInv;
                    craftCount -= 1;
                    if (allIngredientInv.Empty)
                    {
                        break;
                    }
                    continue;
                }

                pickupOrders = ItemMoveOrderUtility.PickupOrdersFor(Agent.ParentColonist.Transform.Position, allIngredientInv);
                if (pickupOrders == null)
                {
                    // No pickup orders exist for the whole batch, so it shrinks by one craft and
                    // the loop retries.
                    allIngredientInv -= recipeIngredientInv;
                    craftCount -= 1;
                    if (allIngredientInv.Empty)
                    {
                        break;
                    }
                }
            }

            // An empty batch writes nothing, and the earlier branch returned if a queue was
            // stored, so CheckProceduralPreconditions rejects the action.
            if (!allIngredientInv.Empty)
            {
                // set next precondition state to have valid inventory
                _preconditions.Set("HasItems", allIngredientInv);
                // set next precondition state to have access to craftQueue until action is complete
                Agent.Blackboard.Set(BB_CRAFTCOUNT_ID, craftCount);
                Agent.Blackboard.Set(BB_CRAFTQUEUE_ID, craftQueue);
                Agent.Blackboard.Set(BB_CRAFTQUEUEITEM_ID, craftItem);
            }
        }
        
        return base.GeneratePreconditions(goalState);
    }

    /// <summary>
    /// Check procedural preconditions prior to performing this action
    /// </summary>
    /// <param name="goalState">GOAP goal state</param>
    /// <returns></returns>
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(BB_CRAFTQUEUE_ID) == null)
        {
            // If zero, return false
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override void AbortAction()
    {
        var craftQueue = Agent.Blackboard.Get(BB_CRAFTQUEUE_ID) as CCraftQueue;
        if (craftQueue != null)
        {
            // Releases the station that YieldPerform marked with StartCrafting.
            craftQueue.EndCrafting();
        }

        base.AbortAction();
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        if (!GenUtil.IsEntityOperational(settings.TargetEntity))
        {
            AbortAction();
            yield break;
        }

        CCraftQueue cq = Agent.Blackboard.Get(BB_CRAFTQUEUE_ID) as CCraftQueue;
        CraftQueueItem craftItem = Agent.Blackboard.Get(BB_CRAFTQUEUEITEM_ID) as CraftQueueItem;
        // The batch size fixed at planning ends the loop once that many units have succeeded.
        int expectedCraftCount = (int)Agent.Blackboard.Get(BB_CRAFTCOUNT_ID);

        if (cq == null || craftItem == null || !craftItem.ReadyToCraft())
        {
            AbortAction();
            yield break;
        }

        // States we will be using multiple times
        GDRecipe craftItemRecipe = craftItem.Recipe;
        Inventory recipeIngredients = craftItem.IngredientsInventory;
        bool itemCrafting = true;
        int numCrafted = 0;

        cq.StartCrafting();
        yield return new YTWaitForSeconds(0.2f);

        while (itemCrafting) 
        {
            // Stop crafting if request no longer exists (due to not meet schedule time).
            if (cq.RecipeQueue.Count == 0 || !cq.HasCraftItem(craftItem) || !GenUtil.IsEntityOperational(cq.ParentAsEntity))
            {
                Debug.Log($"{this} :: Item Crafting No Longer Valid. Aborting...");
                AbortAction();
                yield break;
            }

            // Each unit needs a full ingredient set in hand. Running short aborts rather than
            // crafting with what is left.
            if (Agent.Inventory.ItemInventory < recipeIngredients)
            {
                AbortAction();
                yield break;
            }

            // Wait for action work delta
            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));

            // Determines if the colonist will work as they are supposed to or if an accident will be made
            Enums.EActionSuccessResult workResult = Agent.ActionSuccessResult(this);
            switch (workResult)
            {
                case EActionSuccessResult.Success:
                    {
                        // Each loop is a per unit crafted
                        if (cq.CraftItem(craftItem, 1))
                        {
                            // Remove ingredient items from inventory
                            Agent.Inventory.TakeItems(recipeIngredients);

                            // Calculate if craft item got the double up ability then increase the output count
                            bool doubleOutput = cq.GotDoubleOutputBonus();
                            int outputCount = craftItemRecipe.OutputItemCount;
                            if (doubleOutput)
                            {
                                // The bonus doubles the recipe output, so 3 per craft becomes 6,
                                // and shows a pop icon on the station.
                                outputCount = craftItemRecipe.OutputItemCount * 2;
                                MF.Core.GM.UIMgr.SpawnPopIcon(
                                    MF.Core.GM.UIMgr.GetSprite("GenUI", "IconX2"),
                                    cq.ParentAsEntity
                                    );
                            }

                            // Delegate the produced items to inventory - delivery hauler will pickup later or store directly into storage
                            if (craftItem.DeliverToStorage)
                            {
                                Agent.Inventory.AddItem(craftItemRecipe.OutputItemID, outputCount);
                            }
                            else
                            {
                                MF.Core.GM.InventoryMgr.DropOnFloor(
                                    Agent.ParentColonist.PrimaryCell,
                                    craftItemRecipe.OutputItemID,
                                    outputCount
                                );
                            }                            

                            // Increase craft count
                            numCrafted++;
                            if (numCrafted >= expectedCraftCount)
                            {
                                itemCrafting = false;
                            }
                        }
                            
                        // degradation over time
                        cq.ParentAsEntity.TakeDamage(0.01f);

                        // Increase experience if all went well
                        Agent.UpdateActionExperience(this, 1f);
                    }
                    break;

                case EActionSuccessResult.Fail:
                    {
                        // damage obj per fail
                        cq.ParentAsEntity.TakeDamage(0.05f);
                        // A failed roll consumes no ingredients and crafts nothing. It wears the
                        // station five times as much as a success.
                        Agent.UpdateActionExperience(this, 0.25f);
                    }
                    break;

                case EActionSuccessResult.CriticalFail:
                    {
                        // Remove lost ingredient items
                        foreach(var ingredient in recipeIngredients.Items)
                        {
                            // A critical fail loses one ingredient set, damages the station by 5
                            // and ends the batch. The action then completes rather than aborts,
                            // and units already made are kept.
                            Agent.Inventory.TakeItem(ingredient.Key, ingredient.Value);
                        }

                        // Notify player of accident
                        MF.Core.GM.UIMgr.PushNotification(
                            "notice_world_craftitemfail",
                            null,
                            new object[] { Agent.ParentColonist.ColonistData.ColonistName, craftItemRecipe.DisplayName }
                        );
                                                
                        // Destroy building and craftItem process
                        cq.ParentAsEntity.TakeDamage(5f);
                        itemCrafting = false;
                    }
                    break;
            }
        }

        // This runs after a finished batch or a critical fail. Abort paths release the queue
        // through AbortAction instead.
        cq.EndCrafting();

        ActionComplete();
    }

    /// <summary>
    /// Locate the closest walkable cell with a craft queue item
    /// </summary>
    /// <returns></returns>
    private CCraftQueue GetCraftQueue()
    {
        var craftQueueComps = MF.Core.GM.ComponentsMgr.FindComponents<CCraftQueue>() as HashSet<EntityComponent>;
        // Only built, operational stations are candidates. Shuffling spreads colonists over
        // stations instead of always taking the same first match.
        var craftQueues = craftQueueComps.Where(c => {
           return c.ParentAsEntity != null && GenUtil.IsEntityBuilt(c.ParentAsEntity) && GenUtil.IsEntityOperational(c.ParentAsEntity);
        }).ToList();
        craftQueues.ShuffleThreadSafe();

        foreach (var compq in craftQueues)
        {
            var q = compq as CCraftQueue;
            if (!CanReserve(q.ParentAsEntity))
            {
                continue;
            }

            // verify this craft queue comp follows the permission given by the work schedule
            if (!RosterCheck(q.ParentAsEntity))
            {
                continue;
            }

            if (q.WorkInteractSpot() == null)
            {
                continue;
            }

            // Stations whose work spot is marked occupied are skipped.
            if (q.WorkInteractSpot().Occupied)
            {
                continue;
            }

            // Find the next craftable item
            CraftQueueItem craftItem = q.HasCraftableQueueItem();
            // The queue item must belong to this action's job role and be ready to craft.
            if (craftItem == null || craftItem.Recipe.ProfessionID != _jobRole || !craftItem.ReadyToCraft())
            {
                continue;
            }

            // Check craft queue is contains a walkable cell and is navigable before returning
            if (!CNavAgent.IsPathPossible(Agent.WorldPosition, q.WorkPosition()))
            {
                continue;
            }

            return q;
        }

        return null;
    }
}
