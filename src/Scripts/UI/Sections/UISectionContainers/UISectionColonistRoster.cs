/*
 * Shows the colonists on a roster component, or "none", followed by a button that opens a colonist
 * selector. Build subscribes once to roster list changes, and each change triggers a Refresh. The
 * selector receives ColonistFilter, the current roster and a limit of MaxRosterSize. When it
 * completes, the chosen list is written back to the roster, which then raises the change event. At
 * most one selector is held at a time, and Destroy closes it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colonists on a building's roster, and a button that opens the colonist selector to change them
/// (living colonists holding one of the roster's allowed job roles, at most MaxRosterSize).
/// </summary>
public class UISectionColonistRoster : UISectionContainer
{
    /// <summary>
    /// The selection limit passed to the colonist selector.
    /// </summary>
    const int MaxRosterSize = 5;

    CColonistRoster _roster;
    UIWinColonistSelector _selectorWin;

    public UISectionColonistRoster() { }

    public override void Build()
    {
        base.Build();

        if (_roster == null)
        {
            // The data object must be the roster component itself.
            _roster = _dataObject as CColonistRoster;
            if (_roster == null)
            {
                return;
            }
            _roster.CBRosterListChanged += OnRosterListChanged;
        }

        if (_roster.RosterList.Count == 0)
        {
            _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(ExtString.Translate("uigen.none"));
        }
        else
        {
            foreach (GDColonist colonist in _roster.RosterList)
            {
                UISectionItemIconText colonistLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                colonistLabel.SetLeftIcon(colonist.PortraitSprite);
                colonistLabel.HideRightcon();
                colonistLabel.SetDescriptor(colonist.ColonistName);
                colonistLabel.TooltipData.Type = ToolTipType.WordWrap;
                colonistLabel.TooltipData.Text = colonist.TooltipText;
            }
        }

        UISectionItemButton manageBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        manageBtn.SetDescriptor(ExtString.Translate("uisecheader.selectcolonists"));
        manageBtn.OnButtonClick += OnManageRosterClicked;
    }

    void OnManageRosterClicked(UISectionItemButton btn)
    {
        // An open selector is destroyed before a new one is opened.
        if (_selectorWin != null)
        {
            _selectorWin.Destroy();
            _selectorWin = null;
        }

        GameObject winGO = MF.Core.GM.UIMgr.SpawnWindow("ui_wincolonistselector");
        if (winGO == null)
        {
            return;
        }

        _selectorWin = winGO.GetComponent<UIWinColonistSelector>();
        _selectorWin.Init(ColonistFilter, _roster.RosterList, MaxRosterSize, true);
        _selectorWin.CBSelectionComplete += OnSelectionComplete;
    }

    /// <summary>
    /// Excludes null and dead colonists. With no allowed job roles listed, any living colonist
    /// passes; otherwise the colonist needs a level entry for at least one allowed role.
    /// </summary>
    bool ColonistFilter(GDColonist colonist)
    {
        if (colonist == null || colonist.IsDead)
        {
            return false;
        }

        if (_roster.AllowedJobRoles == null || _roster.AllowedJobRoles.Count == 0)
        {
            return true;
        }

        foreach (string jobRoleId in _roster.AllowedJobRoles)
        {
            if (colonist.JobRolesController.JobRoleLevels.ContainsKey(jobRoleId))
            {
                return true;
            }
        }
        return false;
    }

    void OnSelectionComplete(List<GDColonist> colonists)
    {
        // The selector reference is cleared before the list is applied.
        _selectorWin = null;
        if (_roster != null)
        {
            _roster.SetSelectedColonists(colonists);
        }
    }

    void OnRosterListChanged(CColonistRoster roster, List<GDColonist> colonists)
    {
        Refresh();
    }

    public override void Destroy()
    {
        if (_roster != null)
        {
            _roster.CBRosterListChanged -= OnRosterListChanged;
        }

        // An open selector is closed with the section.
        if (_selectorWin != null)
        {
            _selectorWin.Destroy();
            _selectorWin = null;
        }
        base.Destroy();
    }
}
