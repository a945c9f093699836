/*
 * When built, adds a mod dropdown to its parent window. It lists each user mod by display name,
 * with the mod's ID as option data, plus a "core" entry that appears only in the editor. Selecting
 * an option passes that option's data string to CBModSelectionChange, which Destroy clears.
 */
using System;
using MF.Core;
using UnityEngine;
using UnityEngine.UI;

public class UISectionModSelect : UISectionContainer
{

    private UISectionItemDropdown _modDropdown;

    public UISectionModSelect() { 

    }

    public Action<string> CBModSelectionChange;

    public override void Build() {
        base.Build();

        _modDropdown = (this._parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown);
        _modDropdown.SetDescriptor("Mod");
        if (Application.isEditor) {
            _modDropdown.AddOption("Core", null, "core");
        }
        foreach (GameMod mod in GM.ModMgr.UserMods) {
            _modDropdown.AddOption(mod.DisplayName, null, mod.ID);
        }
        _modDropdown.DropDown.onValueChanged.AddListener(OnModDropdownChanged);
    }

    public override void Destroy() {
        base.Destroy();
        this.CBModSelectionChange = null;
    }

    private void OnModDropdownChanged(int index) {
        // Relies on the selected option carrying its ID in data, which is set by the AddOption
        // calls in Build.
        var modId = _modDropdown.GetSelectedOption().data;
        if (CBModSelectionChange != null) {
            this.CBModSelectionChange(modId);
        }
    }
}
