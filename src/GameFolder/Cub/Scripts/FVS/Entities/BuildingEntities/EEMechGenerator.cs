/*
 * Chooses a mechanical generator's animation and sound from the state of its generator component.
 * With zero output, or when it is not operational or not built, it idles silently. With output
 * while recharging, it plays the recharge loop silently. Otherwise it plays the run loop with a
 * looping sound. UpdateState runs on visual rebuilds, on enable and disable, and on the
 * generator's output and recharge-mode callbacks; build blueprints skip it.
 */
using UnityEngine;

public class EEMechGenerator : EStructure
{

    private static readonly string ANIM_IDLE_ID = "Idle";
    private static readonly string ANIM_RUNLOOP_ID = "RunLoop";
    private static readonly string ANIM_RECHARGELOOP_ID = "RechargeLoop";
    private CAnimation _animation;
    private CElectricCreatorMechanical _generator;
    private CAudioOneShot _audioController;
    private string _audioPath = "Audio/FX/sfx_GeneratorLoop_01";

    public EEMechGenerator() : base() { }

    public override void OnCreated() {
        base.OnCreated();

        _animation = FindComponent<CAnimation>();
        // Falls back to a new CAnimation when the model has none, so the Play calls in UpdateState
        // have a target.
        if(_animation == null) {
            _animation = AddComponent(new CAnimation()) as CAnimation;
        }

        _generator = FindComponent<CElectricCreatorMechanical>();
        if(_generator == null) {
            Debug.Log(this + " :: Error OnCreated. Missing CElectricCreatorMechanical Component");
        }

        // Both callbacks go to UpdateState, so the look follows output and recharge changes
        // without waiting for a visual rebuild.
        _generator.CBOutputAmountChanged += OnGeneratorOutputChanged;
        _generator.CBRechargeModeChanged += OnGeneratorRechargeModeChanged;
    }

    public override bool UpdateVisuals() {
        if(!base.UpdateVisuals()) {
            return false;
        }

        UpdateState();

        return true;
    }

    public override void OnEnabled() {
        base.OnEnabled();
        UpdateState();
    }

    public override void OnDisabled() {
        base.OnDisabled();
        UpdateState();
    }

    private void OnGeneratorOutputChanged(CElectricCreator generator, int output) {
        UpdateState();
    }

    private void OnGeneratorRechargeModeChanged(CElectricCreatorMechanical generator, bool recharging) {
        UpdateState();
    }

    private void UpdateState() {
        // Blueprint instances never animate or play sound.
        if(_isBuildBlueprint) {
            return; 
        }

        // Any one of these conditions selects idle; for example, an output of 5 on an unbuilt
        // generator still idles.
        if(_generator.OutputAmount() == 0 || !GenUtil.IsEntityOperational(this) || !GenUtil.IsEntityBuilt(this)) {
            _animation.Play(ANIM_IDLE_ID, 0.1f, 1);
            if (_audioController != null) {
                RemoveComponent(_audioController);
                _audioController = null;
            }
        } else /* generator has output and is operational */{
            // Recharging is only considered when output is nonzero, and it removes the sound even
            // though the generator has output.
            if(_generator.Recharging) {
                _animation.Play(ANIM_RECHARGELOOP_ID, 0.1f, 1);
                if (_audioController != null) {
                    RemoveComponent(_audioController);
                    _audioController = null;
                }
            } else {
                _animation.Play(ANIM_RUNLOOP_ID, 0.1f, 1);
                // Only the run loop owns the sound; the guard prevents duplicate components across
                // repeated calls.
                if (_audioController == null) {
                    _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
                    _audioController.SetProperties(0.1f, true, false);
                }
            }
        }
    }
}
