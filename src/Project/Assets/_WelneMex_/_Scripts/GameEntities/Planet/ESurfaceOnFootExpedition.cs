using UnityEngine;

/// <summary>
/// Expeditions that are walking.
/// </summary>
public class ESurfaceOnFootExpedition : ESurfaceVehicle
{
    public ESurfaceOnFootExpedition() : base()
    {
        // Compared with ESurfaceVehicle, the only change shown is that the hover icon does not
        // fade.
        _hoverIconFade = false;
    }
}
