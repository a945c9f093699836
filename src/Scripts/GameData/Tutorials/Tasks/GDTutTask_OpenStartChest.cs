/*
 * Completes a tutorial task once the start supply cannister is gone from the world. Nothing is
 * checked until the game switches to world mode. Then a missing cannister completes the task at
 * once, while a present one arms a removal listener that completes the task and detaches itself
 * when that entity is removed.
 */
using UnityEngine;

public class GDTutTask_OpenStartChest : GDTutorialTask
{
    public GDTutTask_OpenStartChest()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

         GameManager.Instance.CBGameModeChanged += OnGameModeChanged;
    }

    private void OnGameModeChanged(GameMode mode)
    {
        if (mode == GameMode.GameWorld)
        {
            EStructure cannister = GameManager.Instance.WorldMgr.FindFacilityEntity<EStructure>("start_supply_cannister");
            if (cannister == null)
            {
                CompleteTask();
            }
            else
            {
                GameManager.Instance.WorldMgr.OnEntityRemovedCB += OnEntityRemoved;
            }
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        // Removing a handler that is not attached does nothing for C# delegates, so both are
        // detached whichever path ran.
        GameManager.Instance.WorldMgr.OnEntityRemovedCB -= OnEntityRemoved;
        GameManager.Instance.CBGameModeChanged -= OnGameModeChanged;
    }

    private void OnEntityRemoved(GameEntity entity)
    {
        if (entity.Name == "start_supply_cannister")
        {
            CompleteTask();
            GameManager.Instance.WorldMgr.OnEntityRemovedCB -= OnEntityRemoved;
        }
    }
}
