using UnityEngine;
using CALRIRO;

class GDTutTask_AssignJobRole : GDTutorialTask
{
    public GDTutTask_AssignJobRole()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        Core.GM.ColonistMgr.CBColonistAssignedJobRole += OnJobRoleAssigned;
    }

    private void OnJobRoleAssigned(GDColonist colonist, GDJobRole jobRole)
    {
        if (Core.GM.GameMgr.Mode == GameMode.GameWorld)
        {
            CompleteTask();
        }
    }

    public override void Destroy()
    {
        if (GameManager.Instance.ColonistMgr != null)
        {
            Core.GM.ColonistMgr.CBColonistAssignedJobRole -= OnJobRoleAssigned;
        }

        base.Destroy();
    }
}
