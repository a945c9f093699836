/*
 * Shows a colonist group's icon and headcount, optionally prefixed by the group's display name,
 * and compares the count with the group's cap when one exists. SetColonistGroup binds the group
 * and subscribes to the colonist manager's cap and count events, each of which redraws the label
 * and tooltip. OnDestroy unsubscribes while the manager still exists.
 */
using System;
using MF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemColonistGroup : UISectionItem
{
    public Image Icon;
    public TextMeshProUGUI Label;

    private GDColonistGroup _colonistGroup;
    private bool _includeGroupName;

    public void SetColonistGroup(GDColonistGroup group, bool includeGroupName = false)
    {
        _colonistGroup = group;
        _includeGroupName = includeGroupName;

        MF.Core.GM.ColonistMgr.CBColonistCapChanged += OnColonistCapChanged;
        MF.Core.GM.ColonistMgr.CBColonistCountChanged += OnColonistCountChanged;

        UpdateUIEelements();
    }

    public override void OnDestroy()
    {
        // The manager may already be gone when this item is destroyed, in which case unsubscribing
        // is skipped.
        if (MF.Core.GM.ColonistMgr != null)
        {
            MF.Core.GM.ColonistMgr.CBColonistCapChanged -= OnColonistCapChanged;
            MF.Core.GM.ColonistMgr.CBColonistCountChanged -= OnColonistCountChanged;
        }

        base.OnDestroy();
    }

    private void OnColonistCountChanged(ColonistManager ColonistMgr)
    {
        UpdateUIEelements();
    }

    private void OnColonistCapChanged(int cap)
    {
        UpdateUIEelements();
    }

    private void UpdateUIEelements()
    {
        Icon.sprite = _colonistGroup.SpriteIcon;

        var cap = MF.Core.GM.ColonistMgr.ColonistCap(_colonistGroup);
        var count = MF.Core.GM.ColonistMgr.NumColonistsOfGroup(_colonistGroup.Name);
        // The colour is reset on each redraw, so a warning from an earlier count clears once the
        // count drops below the cap.
        Label.color = GColors.TextColorDefault;
        // TextMeshPro sprite tag that draws the sprite named warn inline after the numbers.
        var warnString = " <sprite name=\"warn\">";
        // With a cap of 4, 5 colonists give "5/4" in the error colour and 4 give "4/4" in the
        // warning colour, both with the warn icon, while 3 give a plain "3/4". A cap of 0 or less
        // shows the count alone.
        if (cap > 0)
        {
            if (_includeGroupName)
            {
                Label.text = string.Format("{0}: {1}/{2}", _colonistGroup.DisplayName, count, cap);
            }
            else
            {
                Label.text = string.Format("{0}/{1}", count, cap);
            }


            if (count > cap)
            {
                Label.text += warnString;
                Label.color = GColors.TextColorError;
            }
            else if (count == cap)
            {
                Label.text += warnString;
                Label.color = GColors.TextColorWarn;
            }
        }
        else
        {
            if (_includeGroupName)
            {
                Label.text = string.Format("{0}: {1}", _colonistGroup.DisplayName, count);
            }
            else
            {
                Label.text = count.ToString();
            }
        }


        TooltipData.Type = ToolTipType.WordWrap;
        TooltipData.Text = _colonistGroup.TooltipText;
    }
}
