/*
 * Once a second, refreshes the agent memory entry "DeconstructTargets" with the selected entities
 * that are marked for deconstruction and can be reached.
 */
using System;
using System.Collections.Generic;

public class GPSensorDeconstructTargets : GDGOAPSensor
{
    public override void InitSensor()
    {
        base.InitSensor();
        _useUpdateTimer = true;
        _updateInterval = 1f;
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        // Reuses the list already in memory, clearing and refilling it in place; a new list is
        // created only when the entry is missing or of another type.
        List<GameEntity> list = Agent.Memory.State.Get("DeconstructTargets") as List<GameEntity> ?? new List<GameEntity>();
        list.Clear();
        List<GameEntity> selectedEntities = Singleton<GameManager>.Instance.SelectionMgr.GetSelectedEntities(SelectionManager.EMultiSelectType.Deconstruction);
        if (selectedEntities == null || selectedEntities.Count == 0)
        {
            // An empty list is still stored, so a previous set of targets does not remain.
            Agent.Memory.State.Set("DeconstructTargets", list);
            return;
        }

        foreach (GameEntity t in selectedEntities)
        {
            // Kept only if deconstructable, not destroyed, not a build blueprint and having a
            // walkable border cell near the agent's position.
            if (t.Deconstructable && !t.Destroyed && t.ClosestWalkableBorderCell(Agent.WorldPosition) != null && !t.IsBuildBlueprint)
            {
                list.Add(t);
            }
        }

        Agent.Memory.State.Set("DeconstructTargets", list);
    }
}
