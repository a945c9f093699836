using UnityEngine;

/// <summary>
/// Game Entity that represents a zone within a construction site. Highlights an area that can build structures.
/// </summary>
public class EZone : GameEntity
{
    /// <summary>
    /// No behaviour beyond GameEntity; the type itself marks the zone.
    /// </summary>
    public EZone() : base()
    {
    }
}
