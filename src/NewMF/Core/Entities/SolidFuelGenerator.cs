/*
 * Reflects a solid fuel generator's state in its materials and sound. Events from
 * CElectricCreatorSolidFuel, and from material property changes on the game object, feed two
 * routines. UpdateFuelMeter writes the fuel percentage into progress meter materials.
 * ResourceOutputCheck turns the emission and the looping audio on while output is above zero and
 * off otherwise. Both write through MaterialPropertyBlocks on each renderer, which leaves the
 * shared materials unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class ESolidFuelGenerator : EStructure
{
    CAudioOneShot _audioController = null;
    CElectricCreatorSolidFuel _electricCreator;

    /// <summary>
    /// Materials are matched by these exact shader names; a material using any other shader gets
    /// neither a fuel meter nor an emission change.
    /// </summary>
    const string ProgressMeterShaderName = "Mercury Fallen/ProgressMeter";
    const string MainShaderName = "Mercury Fallen/MF_Standard";
    const string PowerCoreShaderName = "Mercury Fallen/PowerCorePulse";

    Material _offMaterial;
    Material _onMaterial;

    string _audioPath = "Audio/FX/sfx_GeneratorAmbient";

    /// <summary>
    /// One block is reused for every renderer. Each write reads that renderer's current block
    /// first, so values set earlier, such as _Progress, are kept when _EmissionPower is added.
    /// </summary>
    private MaterialPropertyBlock progressMatBlock = new MaterialPropertyBlock();

    public ESolidFuelGenerator()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();
        _electricCreator = FindComponent<CElectricCreatorSolidFuel>();
        _electricCreator.CBOutputAmountChanged += OnResourceOutputChanged; ;
        _electricCreator.CBFuelAmountChanged += OnFuelAmountChanged;

        GameObjectComp.CBMaterialPropertiesChanged += OnMaterialPropertiesChanged;

        // Sets the initial on or off state from the current output without waiting for an event.
        ResourceOutputCheck();
    }

    public override void Destroy()
    {
        if (_electricCreator != null)
        {
            _electricCreator.CBOutputAmountChanged -= OnResourceOutputChanged;
            _electricCreator.CBFuelAmountChanged -= OnFuelAmountChanged;
        }
        base.Destroy();
    }

    public override bool UpdateVisuals()
    {
        if (base.UpdateVisuals() == false)
        {
            return false;
        }

        UpdateFuelMeter();
        ResourceOutputCheck();

        return true;
    }

    void OnMaterialPropertiesChanged(Renderer renderer, MaterialPropertyBlock materialBlock)
    {
        // When the game object reports a material property change, the fuel and emission values
        // are written again so they stay applied.
        UpdateFuelMeter();
        ResourceOutputCheck();
    }

    void OnResourceOutputChanged(CElectricCreator creator, int amount)
    {
        ResourceOutputCheck();
    }

    void OnFuelAmountChanged(CElectricCreatorSolidFuel creator, int amount)
    {
        UpdateFuelMeter();
    }

    void ResourceOutputCheck()
    {
        // An output of 0, or no creator component, counts as off.
        if(_electricCreator != null && _electricCreator.OutputAmount() > 0)
        {
            HandleGeneratorOn();
        }
        else
        {
            HandleGeneratorOff();
        }
    }

    void UpdateFuelMeter()
    {
        foreach (KeyValuePair<Renderer, Material[]> kvp in GameObjectComp.Materials)
        {
            foreach (Material m in kvp.Value)
            {
                // The property block applies to the whole renderer, so a renderer with any
                // progress meter material gets the fuel percentage.
                if (m.shader.name == ProgressMeterShaderName)
                {
                    kvp.Key.GetPropertyBlock(progressMatBlock);
                    progressMatBlock.SetFloat("_Progress", _electricCreator.FuelPercent);
                    kvp.Key.SetPropertyBlock(progressMatBlock);
                }
            }
        }
    }

    void HandleGeneratorOn()
    {
        // Add audio
        if(_audioController == null)
        {
            // The null check keeps a single looping audio component in place across repeated on
            // checks.
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(1f, true, false);
        }

        // Set emission power
        SetEmissionPower(1.2f);
    }

    void HandleGeneratorOff()
    {
        // Remove Audio
        if (_audioController != null)
        {
            RemoveComponent(_audioController);
            _audioController = null;
        }

        // Set emission power
        SetEmissionPower(0f);
    }
    
    void SetEmissionPower(float power)
    {
        foreach (KeyValuePair<Renderer, Material[]> kvp in GameObjectComp.Materials)
        {
            foreach (Material m in kvp.Value)
            {
                // Only materials using the main or power core shader get emission: 1.2 when the
                // generator is on and 0 when it is off.
                if (m.shader.name == MainShaderName || m.shader.name == PowerCoreShaderName)
                {
                    kvp.Key.GetPropertyBlock(progressMatBlock);
                    progressMatBlock.SetFloat("_EmissionPower", power);
                    kvp.Key.SetPropertyBlock(progressMatBlock);
                }
            }
        }
    }
}
