/*
 * Builds an editor for a CAssignable taken from the section's data object. It offers a dropdown of
 * the game data instances the assignable accepts, with an add button, followed by one row for each
 * current assignment with its own remove button. Options and remove buttons carry the instance ID
 * as a string, and the click handlers parse it back to look up or remove the entity. Both handlers
 * call Refresh afterwards, so the candidate list and the rows match the new assignment state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UISectionAssignable : UISectionContainer
{
    private CAssignable _assignable;

    private UISectionItemDropdown _chooserDropDown;
    private UISectionItemButton _addButton;

    public override void Build()
    {
        base.Build();

        // The assignable is resolved from _dataObject only on the first Build, so later rebuilds
        // reuse the same instance.
        if (_assignable == null)
        {
            _assignable = _dataObject as CAssignable;
        }

        // Build assignment chooser if needed
        List<GameData> potentials = MF.Core.GM.DB.GameDataInstances.Values.Where(gd => { return _assignable.AssignableBy(gd); }).ToList();
        if (potentials == null || potentials.Count == 0)
        {
            potentials = new List<GameData>();
        }

        // Colonists sort by ColonistName and everything else by DisplayName, so the dropdown order
        // matches the labels that are shown.
        potentials = potentials.OrderBy(e => e is GDColonist ? (e as GDColonist).ColonistName : e.DisplayName).ToList();

        // The chooser appears only when candidates exist and capacity remains. For example, with
        // NumAssigned 2 and MaxAssignable 2, neither the dropdown nor the add button is built.
        if (potentials.Count > 0 && _assignable.NumAssigned < _assignable.MaxAssignable)
        {
            _chooserDropDown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
            _chooserDropDown.SetDescriptor(ExtString.Translate("uisecassignable.add.label"));
            _chooserDropDown.DropDown.ClearOptions();

            foreach (GameData gd in potentials)
            {
                string newName = gd.DisplayName;

                if (gd is GDColonist)
                {
                    GDColonist col = gd as GDColonist;

                    // Colonists without a ColonistEntity are left out of the options, even though
                    // they passed the AssignableBy filter.
                    if (col.ColonistEntity == null)
                    {
                        continue;
                    }

                    newName = col.ColonistName;
                }

                // The option's data string is the InstanceID, which OnAddBtnClicked parses back
                // into the GameDataInstances key.
                _chooserDropDown.AddOption(newName, gd.SpriteIcon, gd.InstanceID.ToString());
            }

            _addButton = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            _addButton.SetDescriptor(ExtString.Translate("uisecassignable.addbtn.label"));
            _addButton.OnButtonClick += OnAddBtnClicked;
        }

        // Existing assignments
        List<GameData> assigned = _assignable.AssignedEntities;

        foreach (GameData gd in assigned)
        {
            UISectionItemHGroup hGroup = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

            UISectionItemIconText iconText = _parentWin.AddItem(UISectionItemType.IconText) as UISectionItemIconText;
            iconText.HideRightcon();
            iconText.SetLeftIcon(gd.SpriteIcon);

            string newName = gd.DisplayName;

            if (gd is GDColonist)
            {
                GDColonist col = gd as GDColonist;
                newName = col.ColonistName;
            }

            iconText.SetDescriptor(string.Format("{0}", newName));

            hGroup.AddItem(iconText);

            UISectionItemButton removeBtn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
            removeBtn.SetDescriptor("-");
            removeBtn.SetColor(Color.red);
            // Each remove button stores its entity's ID in CustomData, so one shared handler
            // serves every row.
            removeBtn.CustomData = gd.InstanceID.ToString();
            removeBtn.OnButtonClick += OnRemoveButtonClicked;

            hGroup.AddItem(removeBtn);
        }
    }

    // Events
    private void OnAddBtnClicked(UISectionItemButton btn)
    {
        string option = _chooserDropDown.GetSelectedOption().data;
        uint instanceID = uint.Parse(option);
        GameData gd = MF.Core.GM.DB.GameDataInstances[instanceID];
        _assignable.AssignEntity(gd);

        // so we can rebuild list for addable
        Refresh();
    }

    private void OnRemoveButtonClicked(UISectionItemButton btn)
    {
        int parsed = int.Parse(btn.CustomData);
        _assignable.RemoveEntity(parsed);

        // so we can rebuild list for addable
        Refresh();
    }
}
