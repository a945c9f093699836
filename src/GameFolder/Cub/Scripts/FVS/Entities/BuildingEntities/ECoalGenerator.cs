/*
 * Shows whether a generator structure is producing power. When its electric creator reports output
 * above zero, it plays a looping ambient sound and applies the on material to the Battery mesh.
 * Otherwise it removes the sound and applies the off material. The state is rechecked on creation,
 * on every visual rebuild and whenever the creator raises its output-changed callback; that
 * callback is unsubscribed in Destroy before the base teardown.
 */
using UnityEngine;

public class ECoalGenerator : EStructure
{
    private CAudioOneShot _audioController;
    private CElectricCreator _electricCreator;
    private Material _offMaterial;
    private Material _onMaterial;
    private string _audioPath = "Audio/FX/sfx_GeneratorAmbient";

    public ECoalGenerator() : base() { }

    public override void OnLoaded() {
        base.OnLoaded();
        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/BatteryCore/mat_BatteryCore_Off");
        _onMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/BatteryCore/mat_BatteryCore_On");
    }

    public override void OnCreated() {
        base.OnCreated();

        _electricCreator = FindComponent<CElectricCreator>();
        // Subscribing here keeps the look in step with output changes that happen between visual
        // rebuilds.
        _electricCreator.CBOutputAmountChanged += OnResourceOutputChanged;
        ResourceOutputCheck();
    }

    public override void Destroy() {
        // The null check covers a Destroy that happens before OnCreated has assigned the creator.
        if (_electricCreator != null) {
            _electricCreator.CBOutputAmountChanged -= OnResourceOutputChanged;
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

    private void OnResourceOutputChanged(CElectricCreator creator, int amount) {
        ResourceOutputCheck();
    }

    private void ResourceOutputCheck() {
        // A missing creator and an output of zero both count as off.
        if (_electricCreator != null && _electricCreator.OutputAmount() > 0) {
            HandleGeneratorOn();
        } else {
            HandleGeneratorOff();
        }
    }

    private void HandleGeneratorOn() {
        // The guard keeps exactly one sound component while the generator is on.
        if (_audioController == null) {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(1f, true, false);
        }

        GameObjectComp.SetMaterial(_onMaterial, "Battery", 1);
    }

    private void HandleGeneratorOff() {
        // Removing and nulling the sound lets the next on state create it again.
        if (_audioController != null) {
            RemoveComponent(_audioController);
            _audioController = null;
        }

        GameObjectComp.SetMaterial(_offMaterial, "Battery", 1);
    }
}
