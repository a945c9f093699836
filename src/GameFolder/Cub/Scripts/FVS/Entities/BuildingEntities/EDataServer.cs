/*
 * Switches a data server's model between an on and an off material; the on material requires the
 * structure to be both built and operational. The material is refreshed on visual rebuilds once
 * build work is done, and on power-gained, power-lost and constructed messages.
 */
using UnityEngine;

public class EDataServer : EStructure
{
    private Material _offMaterial;
    private Material _onMaterial;

    public EDataServer() : base() { }

    public override void OnLoaded() {
        base.OnLoaded();
        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/DataServer/mat_dataserver_off");
        _onMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/DataServer/mat_dataserver_on");
    }

    public override bool UpdateVisuals() {
        if (!base.UpdateVisuals()) {
            return false;
        }

        // While build work is unfinished, the model keeps whatever materials it already has.
        if (BuildInfo != null && !BuildInfo.IsDoneWork()) {
            return true;
        }

        UpdateOnOffState();
        return true;
    }

    public override void ReceiveMessage(Enums.EMessageType type)
    {
        base.ReceiveMessage(type);
        // After the base handler runs, all other message types leave the material unchanged.
        if(type == Enums.EMessageType.GotPower || type == Enums.EMessageType.LostPower || type == Enums.EMessageType.Constructed)
        {
            UpdateOnOffState();
        }
    }

    private void UpdateOnOffState() {
        if (GenUtil.IsEntityBuilt(this) && GenUtil.IsEntityOperational(this)) {
            _gameObject.SetMaterial(_onMaterial, true);
        } else {
            _gameObject.SetMaterial(_offMaterial, true);
        }
    }
}
