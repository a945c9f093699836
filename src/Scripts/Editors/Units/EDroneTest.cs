/*
 * A surface unit that adds nothing; creation only runs the base class's handler.
 */
using UnityEngine;

[AddComponentMenu("RALDELIO/Entities/EditEntity/DroneTest")]
public class EDroneTest : ESurfaceUnit
{
    //Constructor
    public EDroneTest() { }

    //OnCreated
    public override void OnCreated()
    {
        base.OnCreated();
    }

}
