/*
 * Presents a geothermal generator. When its resource generator reports current output above zero,
 * it plays the active clip and a looping ambient sound and applies the on material to mesh_frame.
 * Otherwise it plays the idle clip, removes the sound and applies the off material. The check runs
 * on creation, on each visual rebuild and on each output-level callback. Beyond the base checks,
 * placement requires the first entity on the ground layer at the position to be floor_thermalvent.
 */
using UnityEngine;

public class EGTGenerator : EStructure {

    private CAudioOneShot _audioController;
    private CResourceGen _regGen;
    private CAnimation _animation;
    private Material _offMaterial;
    private Material _onMaterial;  
    private string _audioPath = "Audio/FX/sfx_GeneratorAmbient";

    public EGTGenerator() : base() { }

    public override void OnLoaded() {
        base.OnLoaded();
        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/GeoThermalGen/mat_geothermalgen_powerflowidle");
        _onMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/BatteryCore/mat_BatteryCore_On");
    }

    public override void OnCreated() {
        base.OnCreated();
        _regGen = FindComponent<CResourceGen>();
        if (_regGen != null) {
            // The callback is subscribed only when the component exists; ResourceOutputCheck
            // treats a missing generator as off.
            _regGen.CBOutputLevelChanged += OnResourceOutputChanged;
        }
        _animation = FindComponent<CAnimation>();
        ResourceOutputCheck();
    }

    public override void Destroy() {
        if (_regGen != null) {
            _regGen.CBOutputLevelChanged -= OnResourceOutputChanged;
        }

        base.Destroy();
    }

    public override bool UpdateVisuals() {
        if (!base.UpdateVisuals()) {
            return false;
        }

        ResourceOutputCheck();
        return true;
    }

    private void OnResourceOutputChanged(CResourceGen resGen) {
        ResourceOutputCheck();
    }

    private void ResourceOutputCheck() {
        // Example: an output of 0, or any value that is not above zero, selects the off state.
        if (_regGen != null && _regGen.CurrentResourceOutput > 0) {
            HandleGeneratorOn();
        } else {
            HandleGeneratorOff();
        }
    }

    private void HandleGeneratorOn() {
        if (_audioController == null) {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(0.5f, true, false);
        }
        // The clip and material are reapplied on every check, even when the state has not changed.
        _animation.Play("anm_geothermalgen_active", 0.5f, 1f);
        GameObjectComp.SetMaterial(_onMaterial, "mesh_frame", 1);
    }

    private void HandleGeneratorOff() {
        if (_audioController != null) {
            // Removing and nulling the sound lets the next on state create it again.
            RemoveComponent(_audioController);
            _audioController = null;
        }
        _animation.Play("anm_geothermalgen_idle", 0.5f, 1f);
        GameObjectComp.SetMaterial(_offMaterial, "mesh_frame", 1);
    }

    public override bool IsValidPosition(Vector3 position) {
        // The cell is fetched before base validation but is only used after that validation
        // passes.
        FaciltyData facility = MF.Core.GM.WorldMgr.GetFacility();
        Cell cell = facility.CellAt(position);
        if (!base.IsValidPosition(position)) {
            return false;
        }

        CellLayer layer = cell.GetCellLayer(Enums.ECellLayer.Ground);
        // Only the first ground entity is checked; an empty ground layer, or any other name at
        // index 0, rejects the position.
        if(layer.Entities.Count == 0 || layer.Entities[0].Name != "floor_thermalvent") {
            return false;
        }

        return true;
    }
}
