/*
 * Sensor whose update only defers to the base sensor and adds no data of its own.
 */
using UnityEngine;

public class GPSensorAttributes : GDGOAPSensor
{
    public GPSensorAttributes() : base() { }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
    }
}
