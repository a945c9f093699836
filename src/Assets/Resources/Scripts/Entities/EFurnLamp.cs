/*
 * Lamp structure whose light sources and emissive material follow its build state, enabled state
 * and needed resources. UpdateLights reruns on visual refresh, power gain or loss, enabling,
 * disabling and any source colour change.
 */
using TMPro;
using UnityEngine;

public class EFurnLamp : EStructure
{
    private Color _sourceColor;
    private System.Collections.Generic.List<CLightSource> _lightSources;

    public EFurnLamp() :
        base()
    {
        _sourceColor = Color.white;
    }

    public override void OnCreated()
    {
        base.OnCreated();

        _lightSources = FindComponents<CLightSource>();

        foreach(CLightSource lightSrc in _lightSources)
        {
            lightSrc.CBColorChanged += OnLightSourceColorChanged;
            // With several sources, the colour kept is that of the last one in the list.
            _sourceColor = lightSrc.LightColor;
        }
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        UpdateLights();

        return true;
    }

    private void OnLightSourceColorChanged(CLightSource lightSrc, Color color)
    {
        _sourceColor = color;
        UpdateLights();
    }

    private void UpdateLights()
    {
        // Lights are on only when the lamp is built, enabled and has the resources it needs.
        bool lightsOn = GenUtil.IsEntityBuilt(this) && Enabled && HasNeededResources();

        foreach (CLightSource src in _lightSources)
        {
            if (lightsOn)
                src.TurnOn();
            else
                src.TurnOff();

            _sourceColor = src.LightColor;
        }

        // When off, the emission is set to black rather than the source colour, so the material
        // stops glowing.
        if (lightsOn)
            GameObjectComp.SetMaterialColor("_EmissionColor", _sourceColor, true);
        else
            GameObjectComp.SetMaterialColor("_EmissionColor", Color.black, true);
    }

    public override void ReceiveMessage(Enums.EMessageType type)
    {
        base.ReceiveMessage(type);

        if(type == Enums.EMessageType.GotPower 
            || type == Enums.EMessageType.LostPower)
        {
            UpdateLights();
        }
    }

    public override void OnEnabled()
    {
        base.OnEnabled();

        UpdateLights();
    }

    public override void OnDisabled()
    {
        base.OnDisabled();

        UpdateLights();
    }
}
