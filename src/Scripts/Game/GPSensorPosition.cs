/*
 * Writes the agent entity's position and primary cell into memory under "IsAt" and "IsInCell" on
 * each update.
 */
using System;

public class GPSensorPosition : GDGOAPSensor
{
    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        Agent.Memory.State.Set("IsAt", Agent.ParentAsEntity.Transform.Position);
        Agent.Memory.State.Set("IsInCell", Agent.ParentAsEntity.PrimaryCell);
    }
}
