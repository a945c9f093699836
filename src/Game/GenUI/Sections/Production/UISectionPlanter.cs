/*
 * Lets the player choose what a planter grows. A label shows the current plant, and a dropdown
 * lists None plus every crop not flagged as needing research, with each change sent to the
 * planter's SetPlant. The planter comes from the section's data object on the first Build.
 */
using UnityEngine;
using System.Collections.Generic;
using MF.Core;

public class UISectionPlanter : UISectionContainer
{
    private CPlanter _planter;
    private UISectionItemDropdown _dropDown;

    public UISectionPlanter()
    {

    }

    public override void Build()
    {
        base.Build();

        // Keeps a planter that is already set and falls back on the data object only when none is.
        if (_planter == null)
        {
            _planter = _dataObject as CPlanter;
        }

        UISectionItemText plantedLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        if (_planter.CurrentPlant == null)
        {
            plantedLabel.SetDescriptor(ExtString.Translate("uigen.none"));
        }
        else
        {
            plantedLabel.SetDescriptor(ExtString.Translate("uisecplantpot.planted.label", _planter.CurrentPlant.DisplayName));
        }

        _dropDown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _dropDown.SetDescriptor(ExtString.Translate("uisecplantpot.plantdropdown.label"));
        _dropDown.ClearOptions();
        _dropDown.AddOption(ExtString.Translate("uigen.none"));

        List<GameData> allPlants = GM.GameDataDB.GetAllOfType(typeof(GDCropPlant));
        int selectedOptionIdx = 0;
        // Starts at 1 because option 0 is the None entry, so curIdx tracks each crop's index in
        // the dropdown.
        int curIdx = 1;

        foreach (GameData plantData in allPlants)
        {
            GDCropPlant cropPlant = plantData as GDCropPlant;
            if (cropPlant == null || cropPlant.NeedsResearchComplete)
                continue;            

            _dropDown.AddOption(cropPlant.DisplayName, cropPlant.SpriteIcon, cropPlant.Name);

            // Compares the current plant's Name with the crop's EntityID; with no match, the
            // selection stays at 0, None.
            if (_planter.CurrentPlant != null && _planter.CurrentPlant.Name == cropPlant.EntityID)
            {
                selectedOptionIdx = curIdx;
            }

            curIdx++;
        }

        _dropDown.SetSelectedOption(selectedOptionIdx, false);
        // The listener is attached after the initial selection is set, so building the list never
        // reaches SetPlant through this handler.
        _dropDown.DropDown.onValueChanged.AddListener(OnDropDownValueChanged);
    }

    void OnDropDownValueChanged(int index)
    {
        // Reads the dropdown's current value and passes that option's stored data, the crop Name,
        // to the planter.
        CustomDropDownOptionData data = _dropDown.DropDown.options[_dropDown.DropDown.value] as CustomDropDownOptionData;
        _planter.SetPlant(data.data);
    }

    public override void Destroy()
    {
        base.Destroy();
        // Removes every listener on the dropdown, not only the one Build added.
        _dropDown.DropDown.onValueChanged.RemoveAllListeners();
    }
}
