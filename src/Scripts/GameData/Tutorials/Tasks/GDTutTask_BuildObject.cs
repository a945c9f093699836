/*
 * Completes a tutorial task when construction finishes an entity whose name equals the object_id
 * property, so one class serves any building goal set by data.
 */
using UnityEngine;

public class GDTutTask_BuildObject : GDTutorialTask
{
    private string _objectId;

    public GDTutTask_BuildObject()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        // Read once into a field at creation; the build handler compares every finished entity's
        // name against this copy.
        _objectId = GetPropertyValue<string>("object_id");

        GameManager.Instance.ConstructionMgr.CBEntityBuilt += OnEntityBuilt;
    }

    private void OnEntityBuilt(CBuildable buildable)
    {
        if (buildable.ParentAsEntity != null && buildable.ParentAsEntity.Name == _objectId)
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
