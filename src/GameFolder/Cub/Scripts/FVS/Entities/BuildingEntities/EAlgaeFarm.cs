/*
 * Drives the look of an algae farm structure. Once it is built, it switches between an on and an
 * off material, and turns a manually controlled light on or off, based on build state, needed
 * resources and Enabled. It also tints a fluid mesh toward the colour of the crop being grown.
 * OnLoaded fetches both materials, OnCreated finds the grower and the light, and UpdateVisuals
 * finds the fluid mesh. Until that lookup has happened, the tint calls from Update, deselect and
 * mouse-exit do nothing.
 */
using UnityEngine;

public class EAlgaeFarm : EStructure
{

    private GameObject _algaeFluidGO;
    private CCropGrower _grower;
    private CLightSource _lightSrc;
    private Material _onMaterial;
    private Material _offMaterial;
    /// <summary>
    /// Tint shown at zero growth progress; the fluid colour is blended from this toward the crop's
    /// AlgaeColor.
    /// </summary>
    private Color _startColor = GenUtil.HexStrToColor("#5A7B8E");

    public EAlgaeFarm() : base() {
        // Requests the Low update tier for this entity; the growth tint is refreshed from Update,
        // so it follows growth at that rate.
        _updateFrequency = Enums.CUpdateFrequency.Low;
    }

    public override void OnLoaded() {
        base.OnLoaded();
        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/AlgaeFarm/mat_algaefarm_off");
        _onMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/AlgaeFarm/mat_algaefarm_on");
    }

    public override void OnCreated() {
        base.OnCreated();
        _grower = FindComponent<CCropGrower>();
        _lightSrc = FindComponent<CLightSource>();
        // Manual control gives the light to SetActiveVisuals, which turns it on and off together
        // with the farm's material.
        _lightSrc.ManualControl = true;
    }

    public override bool UpdateVisuals() {
        if (!base.UpdateVisuals()) {
            return false;
        }
        // Wait until we're built before allowing any visual updates
        if (!GenUtil.IsEntityBuilt(this)) {
            return true;
        }

        // The fluid child is only looked up once the farm is built; until then _algaeFluidGO stays
        // null and UpdateAlgaeColor returns early.
        _algaeFluidGO = _gameObject.transform.Find("mesh_pipefluid").gameObject;
        SetActiveVisuals();

        return true;
    }

    /// <summary>
    /// Should be called anytime the farm's "On/Off" state could change.
    /// </summary>
    public void SetActiveVisuals() {
        // All three conditions must hold for the on state: built, needed resources present, and
        // Enabled. If any one fails, the farm gets the off material and the light is turned off.
        if (GenUtil.IsEntityBuilt(this) && HasNeededResources() && Enabled) {
            _gameObject.SetMaterial(_onMaterial, "AlgaeFarm");
            if (_lightSrc != null) {
                _lightSrc.TurnOn();
            }
        } else {
            _gameObject.SetMaterial(_offMaterial, "AlgaeFarm");
            if (_lightSrc != null) {
                _lightSrc.TurnOff();
            }
        }
    }

    /// <summary>
    /// Every message type re-evaluates the on/off look, with no filtering by type.
    /// </summary>
    public override void ReceiveMessage(Enums.EMessageType type) {
        base.ReceiveMessage(type);
        SetActiveVisuals();
    }

    public override void OnDeselected() {
        base.OnDeselected();
        // Reapplies the growth tint after the base deselect handling.
        UpdateAlgaeColor();
    }

    public override void OnMouseExit() {
        base.OnMouseExit();
        UpdateAlgaeColor();
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
        UpdateAlgaeColor();
    }

    /// <summary>
    /// Update the color of the algae container fluid to match the color of the current algae (if one is being grown).
    /// </summary>
    private void UpdateAlgaeColor() {
        if (_algaeFluidGO == null) {
            return;
        }

        // With no crop being grown, the fluid is hidden entirely rather than shown in the start
        // colour.
        if (_grower.CurrentCrop == null) {
            _algaeFluidGO.SetActive(false);
            return;
        }
        GDCropAlgae algaeData = _grower.CurrentCrop as GDCropAlgae;
        _algaeFluidGO.SetActive(true);
        // Example: at GrowProgressPercent 0.5 the tint sits halfway between _startColor and
        // AlgaeColor; 0 gives the start colour and 1 the crop colour. Color.Lerp clamps the factor
        // to 0..1.
        _algaeFluidGO.GetComponent<Renderer>().material.SetColor("_ColorTint", UnityEngine.Color.Lerp(_startColor, algaeData.AlgaeColor, _grower.GrowProgressPercent));
    }
}
