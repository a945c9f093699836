/*
 * Shows a state's icon and a word-wrapped tooltip with its display name above its description;
 * SetStateInfo stores the state, then refreshes both.
 */
using UnityEngine.UI;
using System;
using UnityEngine;

public class UISectionItemStateInfo : UISectionItem
{
    public Image StateIcon;

    private GDStateInfo _stateInfo;

    public void SetStateInfo(GDStateInfo stateInfo) 
    {
        _stateInfo = stateInfo;
        UpdateElements();
    }

    private void UpdateElements() 
    {
        if (StateIcon != null)
        {
            StateIcon.sprite = _stateInfo.SpriteIcon;
        }

        TooltipData.Type = ToolTipType.WordWrap;
        TooltipData.Text = String.Format("{0}\n{1}", _stateInfo.DisplayName, _stateInfo.Description);
    }

}
