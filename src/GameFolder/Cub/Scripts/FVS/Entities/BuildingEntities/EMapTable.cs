/*
 * Shows a map table as powered or idle. When the table is built, has its needed resources and is
 * Enabled, the table mesh takes the active material and the screen's emission shows the planet map
 * texture in white. Otherwise the table takes the idle material and the screen's emission map is
 * cleared and its colour set to black. The material is reapplied on visual rebuilds and on
 * power-gained or power-lost messages, and an unbuilt table is left untouched. UpdateScreen
 * repeats only the screen half of this choice and checks resources alone.
 */
using System;
using UnityEngine;

public class EMapTable : EStructure {

    private Material _idleMaterial;
    private Material _activeMaterial;

    public EMapTable() : base() { }

    public override void OnLoaded() {
        base.OnLoaded();
        _idleMaterial = MF.Core.GM.DB.GetResource<Material>("Materials/Objects/MapTable/mat_maptable_off");
        _activeMaterial = MF.Core.GM.DB.GetResource<Material>("Materials/Objects/MapTable/mat_maptable_active");
    }

    public override bool UpdateVisuals() {
        if (!base.UpdateVisuals()) {
            return false;
        }

        UpdateMaterial();
        return true;
    }

    private void UpdateMaterial() {
        // An unbuilt table keeps its current look rather than being forced to the idle look.
        if (!GenUtil.IsEntityBuilt(this)) {
            return;
        }

        if(HasNeededResources() && Enabled) {
            // Table
            _gameObject.SetMaterial(_activeMaterial, "mesh_maptable");
            // Set Powered Screen
            Transform monitorScreenMesh = this._gameObject.transform.Find("mesh_maptablescreen");
            var monitorScreenMR = monitorScreenMesh.GetComponent<MeshRenderer>();
            // This writes to sharedMaterial, so every renderer sharing the screen material shows
            // the same map and emission.
            monitorScreenMR.sharedMaterial.SetTexture("_EmissionMap", MF.Core.GM.PlanetMap.MapTexture);
            monitorScreenMR.sharedMaterial.SetColor("_EmissionColor", Color.white);


        } else {
            // Only the unpowered branch catches exceptions; a failure here is logged instead of
            // propagated.
            try {
                //TABLE
                _gameObject.SetMaterial(_idleMaterial, "mesh_maptable");
                //Set unpowered screen
                // Table - wil ALways be visible on a Map Table
                Transform monitorScreenMesh = this._gameObject.transform.Find("mesh_maptablescreen");
                var monitorScreenMR = monitorScreenMesh.GetComponent<MeshRenderer>();
                // A null emission map together with a black emission colour clears the screen's
                // emission.
                monitorScreenMR.sharedMaterial.SetTexture("_EmissionMap", null);
                monitorScreenMR.sharedMaterial.SetColor("_EmissionColor", Color.black);

            } catch (Exception ex) {
                Debug.LogError(this + " :: Error Setting Map Table Screen Texture. Details: " + ex.ToString());
            }
           
        }

    }

    private void UpdateScreen() {
        // Checks only resources, not Enabled or build state.
        if (HasNeededResources()) {
            // Set Powered Screen
            Transform monitorScreenMesh = this._gameObject.transform.Find("mesh_maptablescreen");
            var monitorScreenMR = monitorScreenMesh.GetComponent<MeshRenderer>();
            monitorScreenMR.sharedMaterial.SetTexture("_EmissionMap", MF.Core.GM.PlanetMap.MapTexture);
            monitorScreenMR.sharedMaterial.SetColor("_EmissionColor", Color.white);


        } else {
            //Set unpowered screen
            // Table - wil ALways be visible on a Map Table
            Transform monitorScreenMesh = this._gameObject.transform.Find("mesh_maptablescreen");
            var monitorScreenMR = monitorScreenMesh.GetComponent<MeshRenderer>();
            monitorScreenMR.sharedMaterial.SetTexture("_EmissionMap", null);
            monitorScreenMR.sharedMaterial.SetColor("_EmissionColor", Color.black);

        }
    }
    public override void ReceiveMessage(Enums.EMessageType type) {
        // Only GotPower and LostPower refresh the material; all other message types leave it as
        // is.
        if(type == Enums.EMessageType.GotPower || type == Enums.EMessageType.LostPower) {
            UpdateMaterial();
        }
    }
}
