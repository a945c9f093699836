/*
 * Keeps the agent memory entry ClosestBuildTargets as a list of buildables whose work is not
 * finished. InitSensor seeds the list from existing buildables and subscribes to structure
 * placement. Each placed structure with an unfinished buildable is appended, and a buildable's
 * work-done callback removes it from the list and unsubscribes. Destroy detaches the placement
 * handler.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using UnityEngine;

public class GPSensorClosestBuildTargets : GDGOAPSensor
{
    public GPSensorClosestBuildTargets() : base() { }

    public override void InitSensor()
    {
        base.InitSensor();
        Singleton<GameManager>.Instance.ConstructionMgr.CBStructurePlaced += OnBuildStructurePlaced;
        
        var buildables = Singleton<GameManager>.Instance.CompMgr.FindComponents<CBuildable>().Cast<CBuildable>().ToList();
        if(buildables == null)
        {
            buildables = new List<CBuildable>();
            return;
        }

        // Only unfinished buildables are kept, and each gets a work-done subscription that
        // OnBuildWorkDone later removes.
        buildables = buildables.Where(b => !b.IsDoneWork()).ToList();
        foreach (var b in buildables)
            b.CBWorkDone += OnBuildWorkDone;
        Agent.Memory.State.Set("ClosestBuildTargets", buildables);
    }

    public override void Destroy()
    {
        Singleton<GameManager>.Instance.ConstructionMgr.CBStructurePlaced -= OnBuildStructurePlaced;
        base.Destroy();
    }

    void OnBuildStructurePlaced(GameEntity e)
    {
        if (Agent == null)
        {
            Debug.Log(this + " :: Agent Null");
        }

        if(Agent.Memory == null)
        {
            Debug.Log(this + " :: Agent Memory Null");
        }

        if(Agent.Memory.State == null)
        {
            Debug.Log(this + " :: Agent Memory State Null");
        }

        var closestBuildTargets = Agent.Memory.State.Get("ClosestBuildTargets") as List<CBuildable>;
        if (closestBuildTargets == null)
            closestBuildTargets = new List<CBuildable>();

        // A destroyed entity adds nothing and also skips the pruning and write-back below.
        if (e.Destroyed)
        {
            return;
        }

        var buildable = e.FindComponent<CBuildable>();
        if(buildable != null && !buildable.IsDoneWork())
        {
            buildable.CBWorkDone += OnBuildWorkDone;
            closestBuildTargets.Add(buildable);
        }

        // Remove Bad Targets
        closestBuildTargets = closestBuildTargets.Where(bt => bt.ParentAsEntity != null).ToList();

        // Entries whose buildable has no parent entity were dropped just above, before the list is
        // written back.
        Agent.Memory.State.Set("ClosestBuildTargets", closestBuildTargets);
    }

    void OnBuildWorkDone(CBuildable b)
    {
        // Unsubscribes before the agent check, so the handler detaches even when no agent remains.
        b.CBWorkDone -= OnBuildWorkDone;
        if (Agent == null)
            return;

        var closestBuildTargets = Agent.Memory.State.Get("ClosestBuildTargets") as List<CBuildable>;
        closestBuildTargets.Remove(b);

        Agent.Memory.State.Set("ClosestBuildTargets", closestBuildTargets);
    }
}
