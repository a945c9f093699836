/*
 * Runs an oxygen generator's fan. While the generator is built and operational, it plays the
 * anm_fanspin clip with a looping sound; otherwise it stops the animation and removes the sound.
 * The check runs on creation, on visual rebuilds and on every received message.
 */
using UnityEngine;

public class EOxygenGenerator : EStructure {

    private CAnimation _animation;
    private CAudioOneShot _audioController;
    private string _audioPath = "Audio/FX/sfx_fanloop";

    public EOxygenGenerator() : base() { }

    public override void OnCreated() {
        base.OnCreated();
        // The animation component is bound to the mesh_O2Generator node.
        _animation = AddComponent(new CAnimation("mesh_O2Generator")) as CAnimation;
        UpdateState();
    }

    public override bool UpdateVisuals() {
        if(!base.UpdateVisuals()) {
            return false;
        }

        UpdateState();
        return true;
    }

    public override void ReceiveMessage(Enums.EMessageType type) {
        base.ReceiveMessage(type);
        UpdateState();
    }

    private void UpdateState() {
        if(GenUtil.IsEntityBuilt(this) && GenUtil.IsEntityOperational(this)) {
            _animation.Play("anm_fanspin", 0.1f, 1);
            // The guard keeps a single sound component while the generator runs.
            if (_audioController == null) {
                _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
                _audioController.SetProperties(0.4f, true, false);
            }
        } else {
            _animation.Stop();
            // Removing and nulling the sound lets the next running state create it again.
            if (_audioController != null) {
                RemoveComponent(_audioController);
                _audioController = null;
            }
        }
    }
}
