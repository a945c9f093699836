/*
 * Medical bed with a patient spot and a doctor spot; only the doctor spot drives its behaviour.
 * When a doctor occupies that spot, the bed switches to its active material and activates its
 * power consumption request. When the spot is vacated, the bed returns to the idle material and
 * deactivates the request. The power amount comes from the power_needed property read at load.
 */
using MF;
using UnityEngine;

public class EMedBed : EStructure
{
    private CInteractSpot           _patientSpot;
    private CInteractSpot           _doctorSpot;
    private Material                _idleMaterial;
    private Material                _activeMaterial;
    private ParticleSystem          _particles;
    private PowerConsumptionRequest _powerRequest;
    private int                     _powerNeeded;

    public EMedBed() :
        base()
    {
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        // Load global materials
        _idleMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/MediBed/mat_medicalbed_off");
        _activeMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/MediBed/mat_medicalbed_active");

        // Power needed
        _powerNeeded = GetPropertyValue<int>("power_needed");
        // A request is created here and again in OnCreated; the one made in OnCreated replaces
        // this reference.
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
    }

    public override void OnCreated()
    {
        base.OnCreated();

        // Both interact spots must exist, because the doctor spot is subscribed to without a null
        // check.
        _patientSpot = GetInteractSpot("patient");
        _doctorSpot = GetInteractSpot("doctor");

        _doctorSpot.CBOccupied += OnDoctorSpotOccuped;
        _doctorSpot.CBUnccupied += OnDoctorSpotUnOccuped;

        // Create this power consumption request here so when we place a new one is is already loaded with state
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        // An unbuilt bed keeps whatever material the base visuals set.
        if (!GenUtil.IsEntityBuilt(this))
            return true;

        // Set Idle Material
        _gameObject.SetMaterial(_idleMaterial, true);

        return true;
    }

    public override void Destroy()
    {
        // Remove callback so healing doesn't continue
        if (_doctorSpot != null)
        {
            // Unsubscribing before the base Destroy stops the doctor spot from toggling material
            // or power on a destroyed bed.
            _doctorSpot.CBOccupied -= OnDoctorSpotOccuped;
            _doctorSpot.CBUnccupied -= OnDoctorSpotUnOccuped;

            _doctorSpot = null;
            _patientSpot = null;
        }

        base.Destroy();
    }

    private void OnDoctorSpotOccuped(CInteractSpot spot, GameEntity entity)
    {
        _gameObject.SetMaterial(_activeMaterial, true);
        // Power is drawn only while a doctor occupies the spot.
        _powerRequest.Active = true;
    }

    private void OnDoctorSpotUnOccuped(CInteractSpot spot, GameEntity entity)
    {
        _gameObject.SetMaterial(_idleMaterial, true);
        _powerRequest.Active = false;
    }
    #region Properties
    public CInteractSpot PatientSpot
    {
        get
        {
            return _patientSpot;
        }
    }

    public CInteractSpot DoctorSpot
    {
        get
        {
            return _doctorSpot;
        }
    }
    #endregion Properties
}
