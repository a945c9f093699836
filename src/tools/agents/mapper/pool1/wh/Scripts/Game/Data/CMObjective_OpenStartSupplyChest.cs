using B83.CodeText;

public class CMObjective_OpenStartSupplyChest : CMissionObjectiveBase
{
    protected override void OnMissionStart()
    {
        base.OnMissionStart();
    }
}
