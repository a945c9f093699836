/*
 * Animates a fertilizer station around its craft interact spot. Occupying the spot starts an
 * in-loop-out sequence of the start, active and end clips and swaps the mesh_fertilizerstation
 * part to the on material. Vacating the spot stops the sequence and restores the off material, and
 * once the sequence completes the idle clip plays. Placement always applies the off material, and
 * Destroy removes the spot and sequence callbacks.
 */
using UnityEngine;

public class EFertilizerStation : EStructure {
    private AnimSequenceInLoopOut _animSequence;
    private CAnimation _animation;
    private CInteractSpot _craftSpot;
    private Material _offMaterial;
    private Material _onMaterial;

    /// <summary>
    /// Clip names that are passed to CAnimation and looked up by name on the model.
    /// </summary>
    private const string ANIM_IDLE_ID = "anm_fertilizerstation_idle";
    private const string ANIM_START_ID = "anm_fertilizerstation_start";
    private const string ANIM_LOOP_ID = "anm_fertilizerstation_active";
    private const string ANIM_END_ID = "anm_fertilizerstation_end";

    public EFertilizerStation() : base() { }

    public override void OnLoaded() {
        base.OnLoaded();
        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/FertilizerStation/mat_fertilizerstation_off");
        _onMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/FertilizerStation/mat_fertilizerstation_on");
    }

    public override void OnCreated() {
        base.OnCreated();

        _animation = FindComponent<CAnimation>();

        if(_animation == null) {
            // Adds an animation component when the model has none, so the sequence always has one
            // to drive.
            _animation = AddComponent(new CAnimation()) as CAnimation;
        }

        // The sequence and the completion handler both drive this same _animation component.
        _animSequence = new AnimSequenceInLoopOut(_animation);
        _animSequence.CBSequenceComplete += OnAnimSequeunceComplete;

        _craftSpot = GetInteractSpot("craft");
        _craftSpot.CBOccupied += OnCraftSpotOccupied;
        _craftSpot.CBUnccupied += OnCraftSpotUnoccupied;
    }

    public override void PlaceEntity(Cell c, bool updateVisuals) {
        base.PlaceEntity(c, updateVisuals);
        // A freshly placed station starts with the off material, whatever the state of its spot.
        _gameObject.SetMaterial(_offMaterial, "mesh_fertilizerstation");
    }

    public override void Destroy() {
        base.Destroy();

        if (_craftSpot != null) {
            _craftSpot.CBOccupied -= OnCraftSpotOccupied;
            _craftSpot.CBUnccupied -= OnCraftSpotUnoccupied;
        }

        _animSequence.CBSequenceComplete -= OnAnimSequeunceComplete;
    }

    private void OnCraftSpotOccupied(CInteractSpot spot, GameEntity entity) {
        // The material switches to on at the same moment the start clip begins.
        _animSequence.Play(ANIM_START_ID, ANIM_LOOP_ID, ANIM_END_ID);
        _gameObject.SetMaterial(_onMaterial, "mesh_fertilizerstation");
    }

    private void OnCraftSpotUnoccupied(CInteractSpot spot, GameEntity entity) {
        _animSequence.Stop();
        // The off material is applied at once, without waiting for the end clip.
        _gameObject.SetMaterial(_offMaterial, "mesh_fertilizerstation");
    }

    private void OnAnimSequeunceComplete(AnimSequenceInLoopOut animSequence) {
        // Returns the model to the idle clip once the in-loop-out sequence reports completion.
        _animation.Play(ANIM_IDLE_ID, 0.2f, 1f);
    }
}
