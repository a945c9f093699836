/*
 * Completes a tutorial task when humans are out of stasis. On creation it completes at once if any
 * existing colonist belongs to cgrp_human, without subscribing; otherwise it waits for a colonist
 * spawned from a stasis capsule.
 */
using UnityEngine;

public class GDTutTask_OpenStasis : GDTutorialTask
{
    public GDTutTask_OpenStasis()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        // already spawned? Close safely
        foreach (GDColonist colonist in GameManager.Instance.ColonistMgr.Colonists)
        {
            if (colonist.Group.Name == "cgrp_human")
            {
                CompleteTask();
                return;
            }
        }

        GameManager.Instance.ColonistMgr.CBColonistSpawned += OnColonistSpawned;
    }

    private void OnColonistSpawned(ColonistManager ColonistMgr, GDColonist Colonist, EColonistSpawnSource SpawnSource)
    {
        // Spawns from other sources do not count, whatever the colonist's group.
        if (SpawnSource == EColonistSpawnSource.StasisCapsule)
        {
            CompleteTask();
        }
    }

    public override void Destroy()
    {
        if (GameManager.Instance.ColonistMgr != null)
        {
            GameManager.Instance.ColonistMgr.CBColonistSpawned -= OnColonistSpawned;
        }

        base.Destroy();
    }
}
