/*
 * Counts the removals of world entities whose Name equals the configured "entity_id". It listens
 * to the world manager's removal callback from mission start until completion or until it is
 * removed from its entity.
 */
using System.Xml;

public class CMObjective_EntityDestroyed : CMissionObjectiveBase
{
    private string _entityToDestroyId;

    protected override void OnMissionStart()
    {
        base.OnMissionStart();
        MF.Core.GM.WorldMgr.OnEntityRemovedCB += OnEntityRemoved;
    }

    protected override void OnMissionComplete()
    {
        base.OnMissionComplete();
        MF.Core.GM.WorldMgr.OnEntityRemovedCB -= OnEntityRemoved;
    }

    /// <summary>
    /// One matching removal adds one to NumCompleted, and the base setter handles completion.
    /// </summary>
    private void OnEntityRemoved(GameEntity entity)
    {
        if (entity.Name == _entityToDestroyId)
        {
            NumCompleted++;
        }
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        // Unsubscribes here as well as on completion, so a detached objective stops counting.
        MF.Core.GM.WorldMgr.OnEntityRemovedCB -= OnEntityRemoved;
    }

    #region XML

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        // "entity_id" is required; without it the load fails.
        if (!XmlUtil.XmlNodeStringValue(element, "entity_id", out _entityToDestroyId))
        {
            return false;
        }

        return true;
    }

    #endregion
}
