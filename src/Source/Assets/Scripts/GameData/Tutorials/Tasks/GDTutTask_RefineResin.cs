/*
 * Completes a tutorial task when any colonist finishes an action named action_CraftEngineer, as
 * reported by the colonist manager's action-complete callback held from creation until Destroy.
 */
using UnityEngine;
using System;

public class GDTutTask_RefineResin : GDTutorialTask
{
    public GDTutTask_RefineResin()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        GameManager.Instance.ColonistMgr.CBColonistActionComplete += OnColonistActionComplete;
    }

    private void OnColonistActionComplete(ColonistManager ColonistMgr, GDColonist Colonist, GDGOAPAction Action)
    {
        if (Action.Name == "action_CraftEngineer")
        {
            CompleteTask();
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        GameManager.Instance.ColonistMgr.CBColonistActionComplete -= OnColonistActionComplete;
    }
}
