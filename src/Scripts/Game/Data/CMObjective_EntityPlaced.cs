/*
 * Counts placements of structures whose Name matches "entity_id". At start it checks the facility
 * entities already in the world, and if there are enough it completes at once without subscribing.
 */
using System.Xml;

internal class CMObjective_EntityPlaced : CMissionObjectiveBase
{
    private string _entityToPlaceId;

    protected override void OnMissionStart()
    {
        base.OnMissionStart();

        // immediately complete this objective if we have the count already
        if (MF.Core.GM.WorldMgr.FindFacilityEntities<GameEntity>(_entityToPlaceId).Count >= NumToComplete)
        {
            CompleteObjective();
            return;
        }

        // Only reached when the objective is not already satisfied, so there is never a
        // subscription to remove after an early completion.
        MF.Core.GM.ConstructionMgr.CBStructurePlaced += OnStructurePlaced;
    }

    protected override void OnMissionComplete()
    {
        base.OnMissionComplete();
        MF.Core.GM.ConstructionMgr.CBStructurePlaced -= OnStructurePlaced;
    }

    private void OnStructurePlaced(GameEntity entity)
    {
        if (entity.Name == _entityToPlaceId)
        {
            NumCompleted++;
        }
    }

    #region XML

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        if (!XmlUtil.XmlNodeStringValue(element, "entity_id", out _entityToPlaceId))
        {
            return false;
        }

        return true;
    }

    #endregion
}
