/*
 * Drives the deconstruct-layer chooser shown during multi-selection. The chosen toggle's string id
 * picks a cell layer and a camera mode, then starts the selection manager's multi-select in
 * Deconstruction mode on that layer. The panel starts hidden and hides itself whenever the
 * selection manager reports that multi-select has stopped. Each Show re-applies the last chosen
 * id.
 */
using System.Linq;
using static Enums;
using UnityEngine;
using UnityEngine.UI;

public class UIHUDDeconstructTypes : UIWindowPanel
{
    #region Unity/MonoBehavior Methods

    private void Start()
    {
        Hide();
        
        Singleton<GameManager>.Instance.SelectionMgr.CBStopMultiSelect += OnStopMultiSelect;
    }

    #endregion

    public ToggleGroup toggleGroup;
    /// <summary>
    /// Last chosen layer id, kept across Hide and Show so that reopening the panel resumes the same
    /// layer.
    /// </summary>
    private string deconstructID = "structure";

    public override void Show()
    {
        base.Show();
        
        SetDeconstructID(deconstructID);
    }
    
    private void OnStopMultiSelect(SelectionManager.EMultiSelectType selectType, SelectionManager selectMgr)
    {
        Hide();
    }

    public void OnToggleChanged(bool value)
    {
        // Assumes the group has an active toggle, since First throws when none is on.
        var selectedToggle = toggleGroup.ActiveToggles().First();
        var customID = selectedToggle.GetComponent<UISectionItemToggle>();
        SetDeconstructID(customID.CustomData);
    }
    
    private void SetDeconstructID(string id)
    {
        deconstructID = id;
        // An unrecognised id falls through the switch with this Structure default and no camera
        // change, but multi-select still starts.
        ECellLayer layer = ECellLayer.Structure;

        switch (deconstructID)
        {
            case "structure":
                layer = ECellLayer.Structure;
                Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
                break;
            case "floor":
                layer = ECellLayer.Floor;
                Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
                break;
            case "power":
                layer = ECellLayer.PowerConduit;
                Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Power);
                break;
            case "water":
                layer = ECellLayer.WaterConduit;
                Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Water);
                break;
        }

        Singleton<GameManager>.Instance.SelectionMgr.StartMultiSelect(layer, SelectionManager.EMultiSelectType.Deconstruction);
    }
}
