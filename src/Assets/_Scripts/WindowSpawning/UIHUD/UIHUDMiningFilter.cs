/*
 * Offers the mining, deep-mining and harvest choices while one of those multi-select modes is
 * active. The panel shows itself when the selection manager switches to any of the three types,
 * and hides on None or when multi-select stops. Each Show lines the panel up with the mine
 * button's x position and re-applies the last chosen id. Each id either starts a multi-select on a
 * cell layer or clears all selections of one type. ToggleNext cycles through the child toggles in
 * order, wrapping to the first.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Enums;

public class UIHUDMiningFilter : UIWindowPanel
{
    #region Unity/MonoBehavior Methods

    private void Start()
    {
        Hide();
        
        MF.Core.GM.SelectionMgr.CBStopMultiSelect += OnStopMultiSelect;
        MF.Core.GM.SelectionMgr.CBSelectionTypeChanged += OnSelectionTypeChanged;

        // Cached in hierarchy order, which is the order ToggleNext steps through.
        _toggles = GetComponentsInChildren<Toggle>();
    }

    public override void Destroy()
    {
        base.Destroy();
        
        MF.Core.GM.SelectionMgr.CBStopMultiSelect -= OnStopMultiSelect;
        MF.Core.GM.SelectionMgr.CBSelectionTypeChanged -= OnSelectionTypeChanged;
    }

    #endregion

    public ToggleGroup toggleGroup;
    public UIHUDButton MineBtn;
    
    private Toggle[] _toggles;
    /// <summary>
    /// Last applied id; it defaults to structure mining and persists between shows.
    /// </summary>
    private string mineTypeID = "structure";

    public override void Show()
    {
        base.Show();

        // Line my position up horizontally with the mine button
        var p = MineBtn.GetComponent<RectTransform>().position;
        var rect = transform.GetComponent<RectTransform>();
        // Only x comes from the button; y and z keep the panel's own position.
        var newPos = new Vector3(p.x, rect.position.y, rect.position.z);
        rect.position = newPos;
        
        SetMineTypeID(mineTypeID);
    }

    private void OnStopMultiSelect(SelectionManager.EMultiSelectType selectType, SelectionManager selectMgr)
    {
        Hide();
    }

    private void OnSelectionTypeChanged(SelectionManager.EMultiSelectType type)
    {
        // Any other selection type leaves visibility as it is.
        if (type == SelectionManager.EMultiSelectType.Mining ||
            type == SelectionManager.EMultiSelectType.DeepMining ||
            type == SelectionManager.EMultiSelectType.HarvestPlant)
        {
            Show();
        }
        else if(type == SelectionManager.EMultiSelectType.None)
        {
            Hide();         
        } 
    }

    public void OnToggleChanged(bool value)
    {
        // Requires an active toggle in the group, since First throws otherwise. The id is read
        // from the UIHUDButton on that toggle.
        var selectedToggle = toggleGroup.ActiveToggles().First();
        var customID = selectedToggle.GetComponent<UIHUDButton>();
        SetMineTypeID(customID.CustomData);
    }

    public void ToggleNext()
    {
        Toggle currentSelection = toggleGroup.ActiveToggles().First();
        Toggle nextToggle = null;
        for(int i = 0; i < _toggles.Length; ++i)
        {
            if (_toggles[i] == currentSelection)
            {
                // Wraps past the end. With four toggles and the fourth selected, index 4 equals
                // Length, so the first toggle is chosen.
                var nextIndex = i+1;
                if (nextIndex == _toggles.Length)
                {
                    nextToggle = _toggles[0];
                }
                else
                {
                    nextToggle = _toggles[nextIndex];
                }
                break;
            }
        }
        
        nextToggle.isOn = true;
    }

    public void OnDeselectBtnClicked(string id)
    {
        // Clears one type's selections without starting a new multi-select; an unknown id does
        // nothing.
        switch (id)
        {
            case "structure_none":
                Singleton<GameManager>.Instance.SelectionMgr.DeselectAll(SelectionManager.EMultiSelectType.Mining);
                break;
            case "floor_none":
                Singleton<GameManager>.Instance.SelectionMgr.DeselectAll(SelectionManager.EMultiSelectType.DeepMining);
                break;
            case "harvest_none":
                Singleton<GameManager>.Instance.SelectionMgr.DeselectAll(SelectionManager.EMultiSelectType.HarvestPlant);
                break;
        }
    }

    private void SetMineTypeID(string id)
    {
        mineTypeID = id;
        
        switch (mineTypeID)
        {
            // The _none ids clear that type's selections instead of starting a selection. Harvest
            // uses the Structure layer, and floor (deep mining) uses Ground.
            case "structure":
                Singleton<GameManager>.Instance.SelectionMgr.StartMultiSelect(ECellLayer.Structure, SelectionManager.EMultiSelectType.Mining);
                break;
            case "structure_none":
                Singleton<GameManager>.Instance.SelectionMgr.DeselectAll(SelectionManager.EMultiSelectType.Mining);
                break;
            case "harvest":
                Singleton<GameManager>.Instance.SelectionMgr.StartMultiSelect(ECellLayer.Structure, SelectionManager.EMultiSelectType.HarvestPlant);
                break;
            case "floor":  
                Singleton<GameManager>.Instance.SelectionMgr.StartMultiSelect(ECellLayer.Ground, SelectionManager.EMultiSelectType.DeepMining);
                break;
            case "floor_none":
                Singleton<GameManager>.Instance.SelectionMgr.DeselectAll(SelectionManager.EMultiSelectType.DeepMining);
                break;      
        }
    }
}
