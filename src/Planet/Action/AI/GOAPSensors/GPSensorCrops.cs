/// <summary>
/// Sensor with no members or behavior beyond its base sensor.
/// </summary>
public class GPSensorCrops : GDGOAPSensor
{
    public GPSensorCrops() : base() { }
}
