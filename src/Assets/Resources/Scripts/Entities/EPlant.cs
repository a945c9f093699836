/*
 * Plant entity with no behaviour beyond its base class.
 */
using UnityEngine;

public class EPlant : GameEntity
{
    public EPlant() : 
        base()
    {
    }

    public override void Destroy()
    {
        base.Destroy();
    }
}
