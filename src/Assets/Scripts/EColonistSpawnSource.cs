/// <summary>
/// Where a colonist came from when ColonistManager spawned it.
/// </summary>
public enum EColonistSpawnSource
{
    WorldGen,
    StasisCapsule,
    InactiveRobot,
    RobotAssembler,
    CloneChamber
}
