/*
 * Shows a colonist picker for a roster and reports the chosen colonists through callbacks.
 * SetRoster stores the roster, initialises the panel and builds a selection section. That section
 * allows at most five colonists, lists only living colonists whose job roles fit the roster, and
 * starts with the current roster members selected. Apply or Cancel invokes the matching callback,
 * if one is set, and then tears the window down, so callers must subscribe before the user can
 * click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWinRosterSelectV2 : MonoBehaviour
{



    public UISectionPanelGeneric SectionPanel;
    public UISectionItemButton ApplyButton;
    public UISectionItemButton CancelButton;

    private UISectionSelectColonists _selectList;
    private CColonistRoster _roster;

    public Action<UIWinRosterSelectV2, List<GDColonist>> CBApplyRosterClicked;
    public Action<UIWinRosterSelectV2> CBCancelRosterClicked;


    /// <summary>
    /// Entry point, and it must run before any button click, since the click handlers read the
    /// selection list built here.
    /// </summary>
    public void SetRoster(CColonistRoster roster)
    {
        _roster = roster;
        SectionPanel.Init();
        BuildContent();
    }

    private void BuildContent()
    {
        SectionPanel.SetHeaderText(ExtString.Translate("uisecheader.selectcolonists"));

        _selectList = SectionPanel.AddSection<UISectionSelectColonists>(string.Empty, string.Empty, _roster,
            "UI/UISectionV2");


        _selectList.MaxSelectionCount = 5;
        _selectList.FilterColonists(ColonistFilter);
        // Starts from the existing members, so the user edits the current roster rather than
        // building a new one.
        _selectList.SetSelectedColonists(_roster.RosterList);

        CancelButton.Init();
        CancelButton.SetDescriptor(ExtString.Translate("uigen.cancel"));
        CancelButton.OnButtonClick += OnCancelButtonClicked;

        ApplyButton.Init();
        ApplyButton.SetDescriptor(ExtString.Translate("uigen.apply"));
        ApplyButton.OnButtonClick += OnApplyButtonClicked;
    }

    public void Destroy()
    {
        // Dropping both callbacks releases the subscribers' references, so later button events
        // reach no caller.
        CBApplyRosterClicked = null;
        CBCancelRosterClicked = null;
        SectionPanel.Destroy();
    }


    private void OnApplyButtonClicked(UISectionItemButton obj)
    {
        if (CBApplyRosterClicked != null)
        {
            CBApplyRosterClicked.Invoke(this, _selectList.GetSelectedColonists());
        }

        Destroy();
    }

    private void OnCancelButtonClicked(UISectionItemButton obj)
    {
        if (CBCancelRosterClicked != null)
        {
            CBCancelRosterClicked.Invoke(this);
        }

        Destroy();
    }

    private bool ColonistFilter(GDColonist c)
    {
        if (c.IsDead || HasMatchingJobRole(c) == false)
        {
            return false;
        }

        return true;
    }


    private bool HasMatchingJobRole(GDColonist c)
    {
        // A null or empty allowed-role list lets any role qualify. Otherwise one role key in the
        // colonist's JobRoleLevels is enough: with allowed roles {a, b}, a colonist holding only b
        // passes.
        if (_roster.AllowedJobRoles == null || _roster.AllowedJobRoles.Count == 0)
        {
            return true;
        }

        var match = false;
        //Check if colonist has any of the allowed types
        foreach (string roleName in _roster.AllowedJobRoles)
        {
            if (c.JobRolesController.JobRoleLevels.ContainsKey(roleName))
            {
                match = true;
                break;
            }
        }


        return match;
    }
}
