/*
 * Completes a tutorial task when construction finishes an entity named bio_refiner; buildables
 * without a parent entity are ignored, and the construction manager callback is held from creation
 * until Destroy.
 */
using UnityEngine;

public class GDTutTask_BuildBiorefiner : GDTutorialTask
{
    public GDTutTask_BuildBiorefiner()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        GameManager.Instance.ConstructionMgr.CBEntityBuilt += OnEntityBuilt;
    }

    private void OnEntityBuilt(CBuildable buildable)
    {
        if (buildable.ParentAsEntity != null && buildable.ParentAsEntity.Name == "bio_refiner")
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
