/*
 * Tracks CCraftQueue components and, on each sensor update, writes to agent memory as
 * ActiveCraftQueues the queues this agent can work on now. InitSensor seeds the tracked list from
 * facility entities that carry a queue, then uses the component add and remove callbacks to keep
 * it current. Update filters the tracked list after shuffling it, so equal candidates do not keep
 * the same order from one update to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPSensorCraftQueues : GDGOAPSensor
{
    /// <summary>
    /// Tracked queues, shuffled in place on each Update.
    /// </summary>
    private List<CCraftQueue> _craftQueues;

    public GPSensorCraftQueues() : base() { }

    public override void InitSensor()
    {
        base.InitSensor();
        _craftQueues = new List<CCraftQueue>();

        var queueEntities = new List<GameEntity>(Singleton<GameManager>.Instance.WorldMgr.GetFacilityEntitiesWithComponent<GameEntity, CCraftQueue>());
        foreach (var e in queueEntities)
        {
            var cqueue = e.FindComponent<CCraftQueue>();
            if(cqueue != null)
            {
                _craftQueues.Add(cqueue);
            }
        }

        Singleton<GameManager>.Instance.CompMgr.CBComponentAdded += OnComponentAdded;
        Singleton<GameManager>.Instance.CompMgr.CBComponentRemoved += OnComponentRemoved;
    }

    void OnComponentAdded(EntityComponent component)
    {
        // Only craft queue components change the tracked list; other components are ignored.
        if(!(component is CCraftQueue))
        {
            return;
        }

        _craftQueues.Add(component as CCraftQueue);
    }

    void OnComponentRemoved(EntityComponent component)
    {
        if(!(component is CCraftQueue))
        {
            return;
        }

        _craftQueues.Remove(component as CCraftQueue);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // Get Variables
        List<CCraftQueue> ActiveCraftQueues = Agent.Memory.State.Get("ActiveCraftQueues") as List<CCraftQueue>;

        // Cache Lists for efficiency reasons
        if (ActiveCraftQueues == null)
        {
            ActiveCraftQueues = new List<CCraftQueue>();
        }

        // The list from memory is cleared and refilled, so its reference stays the same between
        // updates.
        ActiveCraftQueues.Clear();

        // 2. Must be operational
        // 3. Must have a craft item in it's queue
        // 4. Colonist must have the required Profession / Skill
        ExtList.ShuffleThreadSafe(_craftQueues);
        foreach (var q in _craftQueues)
        {
            // A queue qualifies only when its entity is operational and built, it has a craftable
            // queued item, and the colonist's job role for that recipe's profession is active.
            if(!GenUtil.IsEntityOperational(q.ParentAsEntity))
            {
                continue;
            }

            if (!GenUtil.IsEntityBuilt(q.ParentAsEntity))
            {
                continue;
            }

            var queuedRecipe = q.HasCraftableQueueItem();
            if (queuedRecipe == null)
            {
                continue;
            }

            var jobController = Agent.ParentColonist.ColonistData.JobRolesController;
            if(!jobController.IsJobRoleActive(queuedRecipe.Recipe.ProfessionID))
            {
                continue;
            }

            ActiveCraftQueues.Add(q);
        }

        Agent.Memory.State.Set("ActiveCraftQueues", ActiveCraftQueues);
    }
}
