/*
 * UI scale setting with three levels, "0" to "2", each mapped to a reference resolution on the
 * main canvas's CanvasScaler. When the scaler scales with screen size, a larger reference
 * resolution makes UI elements smaller on the same screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MF.Core;


public class GDGS_UIScale : GDGameSetting
{

    private UISectionItemDropdown _dropdown;

    public GDGS_UIScale()
    {

    }


    public override void ApplySetting()
    {
        base.ApplySetting();
        Canvas c = GameManager.Instance.UIMgr.MainCanvas;
        CanvasScaler cs = c.GetComponent<CanvasScaler>();
        // Level 0 uses 1800x1013, level 1 uses 1600x900 and level 2 uses 1420x799, each close to
        // 16:9; any other value changes nothing.
        switch (this.CurrentValue)
        {
            case "0":

                cs.referenceResolution = new Vector2(1800, 1013);
                break;
            case "1":

                cs.referenceResolution = new Vector2(1600, 900);
                break;
            case "2":

                cs.referenceResolution = new Vector2(1420, 799);
                break;

        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        if (_dropdown != null)
        {
            this.CurrentValue = _dropdown.GetSelectedOption().data;
        }
    }

    /// <summary>
    /// Create Handler UI Controls
    /// </summary>

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);
        _dropdown = sectionGroup.ParentWin.AddItem(UISectionItemType.Dropdown, sectionGroup) as UISectionItemDropdown;
        _dropdown.SetDescriptor(this.DisplayName);

        int l;
        // A missing or non-numeric value preselects level 2 in the dropdown, even though
        // ApplySetting would ignore that value.
        if (!Int32.TryParse(this.CurrentValue, out l))
        {
            l = 2;
        }

        for (int i = 0; i < 3; i++) {

            // Labels come from translation keys ending in the level index, such as
            // GDGS_UIScale.optionlabel.1.
            string lbl = string.Format("GDGS_UIScale.optionlabel.{0}", i);
            _dropdown.AddOption(ExtString.Translate(lbl), null, i.ToString());

            if (i == l)
            {
                _dropdown.SetSelectedOption(i, false);
            }
        }
    }
}
