using B83.CodeText;
using MF.Core.CodeScripts.Scripts.Framework;

public class GPSensorProfession : GDGOAPSensor
{
    public override void InitSensor()
    {
        base.InitSensor();
    }
}
