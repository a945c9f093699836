
/// <summary>
/// Objective subclass that adds nothing to the base start behaviour.
/// </summary>
public class CMObjective_OpenStartSupplyChest : CMissionObjectiveBase
{
    protected override void OnMissionStart()
    {
        base.OnMissionStart();
    }
}
