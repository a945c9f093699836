/*
 * Completes a tutorial task when construction finishes an entity named research_bench; buildables
 * without a parent entity are ignored, and the construction callback is held from creation until
 * Destroy.
 */
using UnityEngine;

public class GDTutTask_BuildComputer : GDTutorialTask
{
    public GDTutTask_BuildComputer()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        GameManager.Instance.ConstructionMgr.CBEntityBuilt += OnEntityBuilt;
    }

    private void OnEntityBuilt(CBuildable buildable)
    {
        if (buildable.ParentAsEntity != null && buildable.ParentAsEntity.Name == "research_bench")
        {
            CompleteTask();
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        GameManager.Instance.ConstructionMgr.CBEntityBuilt -= OnEntityBuilt;
    }
}
