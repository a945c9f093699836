/*
 * Short-lived effect entity that destroys itself once the kill_time property elapses; with no such
 * property, or zero, it stays until destroyed elsewhere.
 */
using UnityEngine;

public class EEffect : GameEntity
{
    private float _killTimer;
    private float _killTimeMax;

    public EEffect() :
        base()
    {
        _updateFrequency = Enums.CUpdateFrequency.Medium;
        _killTimer = 0f;
        _cellLayer = Enums.ECellLayer.Structure;
        GenerateInstanceID = false;
        AddToFacilityInstances = false;
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        if (HasPropertyValue("kill_time"))
            _killTimeMax = GetPropertyValue<float>("kill_time");
        else
            _killTimeMax = 0;
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if(_killTimeMax > 0)
        {
            _killTimer += deltaTime;
            // Example: kill_time 2 with 0.5 second updates reaches 2 on the fourth update and is
            // destroyed.
            if(_killTimer >= _killTimeMax)
            {
                Destroy();
            }
        }
    }
}
