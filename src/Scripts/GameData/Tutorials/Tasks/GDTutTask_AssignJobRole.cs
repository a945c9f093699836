/*
 * Completes a tutorial task the first time any colonist is given a job role while the game is in
 * world mode; it listens to the colonist manager from creation until Destroy unsubscribes.
 */
using UnityEngine;

class GDTutTask_AssignJobRole : GDTutorialTask
{
    public GDTutTask_AssignJobRole()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        MF.Core.GM.ColonistMgr.CBColonistAssignedJobRole += OnJobRoleAssigned;
    }

    private void OnJobRoleAssigned(GDColonist colonist, GDJobRole jobRole)
    {
        if (MF.Core.GM.GameMgr.Mode == GameMode.GameWorld)
        {
            CompleteTask();
        }
    }

    public override void Destroy()
    {
        if (GameManager.Instance.ColonistMgr != null)
        {
            MF.Core.GM.ColonistMgr.CBColonistAssignedJobRole -= OnJobRoleAssigned;
        }

        base.Destroy();
    }
}
