/*
 * Switches an ore smelter between on and off looks according to whether its "craft" interaction
 * spot is occupied. Occupied applies the on material and plays a looping hum; unoccupied pauses
 * the hum and applies the off material. Materials are loaded in OnLoaded, the spot is hooked up in
 * OnCreated, and the audio component is found or added when the entity is placed.
 */
using UnityEngine;

public class ESmelter : EStructure
{
    CAudioOneShot _audioController = null;
    CInteractSpot _craftSpot = null;

    Material _offMaterial;
    Material _onMaterial;

    string _audioPath = "Audio/FX/sfx_machinehum_loop_01";

    public ESmelter()
    {
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/OreSmelter/mat_smelterV2_off");
        _onMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/OreSmelter/mat_smelterV2_on");
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _craftSpot = GetInteractSpot("craft");
        _craftSpot.CBOccupied += OnCraftSpotOccupied;
        _craftSpot.CBUnccupied += OnCraftSpotUnoccupied;

        // Called directly with nulls so the smelter starts in the off state; the handler reads
        // neither argument, and the audio null check covers creation before placement.
        OnCraftSpotUnoccupied(null, null);
    }

    public override void PlaceEntity(Cell c, bool updateVisuals)
    {
        base.PlaceEntity(c, updateVisuals);

        // An existing audio component is reused, so placing the entity again does not add a second
        // one.
        _audioController = FindComponent<CAudioOneShot>();
        if(_audioController == null)
        {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(0.5f, true, false);
        }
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

        if(_audioController != null)
            _audioController.Play(false);
    }

    void OnCraftSpotUnoccupied(CInteractSpot spot, GameEntity entity)
    {
        if (_audioController != null)
            _audioController.Pause();
        _gameObject.SetMaterial(_offMaterial);
    }
}
