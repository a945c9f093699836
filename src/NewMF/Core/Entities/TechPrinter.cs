/*
 * Switches a tech printer between on and off materials and a looping hum according to whether its
 * "craft" interaction spot is occupied. The audio component is added when the spot becomes
 * occupied and removed when it is vacated, so a null field means no hum is playing. OnCreated
 * hooks up the spot and applies the unoccupied state straight away.
 */
using UnityEngine;

public class ETechPrinter : EStructure
{
    CAudioOneShot _audioController = null;
    CInteractSpot _craftSpot = null;

    Material _offMaterial;
    Material _onMaterial;

    string _audioPath = "Audio/FX/sfx_machinehum_loop_01";

    public ETechPrinter()
    {
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/TechPrinter/mat_TechPrinter_Off");
        _onMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/TechPrinter/mat_TechPrinter_On");
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _craftSpot = GetInteractSpot("craft");
        _craftSpot.CBOccupied += OnCraftSpotOccupied;
        _craftSpot.CBUnccupied += OnCraftSpotUnoccupied;

        // The handler reads neither argument, so the nulls are harmless; the call applies the off
        // material at creation.
        OnCraftSpotUnoccupied(null, null);
    }

    public override void Destroy()
    {
        if (_craftSpot != null)
        {
            _craftSpot.CBOccupied -= OnCraftSpotOccupied;
            _craftSpot.CBUnccupied -= OnCraftSpotUnoccupied;
            _craftSpot = null;
        }

        _audioController = null;
        base.Destroy();
    }

    void OnCraftSpotOccupied(CInteractSpot spot, GameEntity entity)
    {
        _gameObject.SetMaterial(_onMaterial);

        // Guards against adding a second audio component if occupied is raised twice with no
        // unoccupied in between.
        if (_audioController == null)
        {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(0.5f, true, false);
        }
    }

    void OnCraftSpotUnoccupied(CInteractSpot spot, GameEntity entity)
    {
        if (_audioController != null)
        {
            RemoveComponent(_audioController);
            _audioController = null;
        }
        _gameObject.SetMaterial(_offMaterial);
    }
}
