/*
 * Completes a tutorial task when a wall_metal or wall_debris entity that is not a build blueprint
 * is removed from the world; the world manager's removal callback is held from creation until
 * Destroy.
 */
using UnityEngine;

public class GDTutTask_Mining : GDTutorialTask
{
    public GDTutTask_Mining()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        GameManager.Instance.WorldMgr.OnEntityRemovedCB += OnEntityRemoved;
    }

    private void OnEntityRemoved(GameEntity entity)
    {
        if (!entity.IsBuildBlueprint)
        {
            if (entity.Name == "wall_metal" || entity.Name == "wall_debris")
            {
                CompleteTask();
            }
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        GameManager.Instance.WorldMgr.OnEntityRemovedCB -= OnEntityRemoved;
    }
}
