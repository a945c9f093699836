
/// <summary>
/// Sensor whose initialization only runs the base behavior and stores nothing.
/// </summary>
public class GPSensorProfession : GDGOAPSensor
{
    public override void InitSensor()
    {
        base.InitSensor();
    }
}
