/*
 * Shows a mission's full description, an Objectives heading, one bullet line per objective with
 * its progress, and a button to track or untrack the mission. Build creates the fixed text items
 * and re-applies a mission that was stored earlier. SetMissionData needs Build to have run first,
 * because it writes into those items and the label list. Each SetMissionData call removes the
 * previous objective labels and track button before adding new ones, so repeated calls do not pile
 * items up.
 */
using System.Collections.Generic;
using MF.Core;
using TMPro;
using UnityEngine;

public class UISectionMissionInfo : UISectionContainer
{
    private UISectionItemText _fullDescription;
    private UISectionItemText _objectivesHeader;
    private List<UISectionItemText> _objectiveLabels;
    private UISectionItemButton _trackMissionBtn;
    
    private GDMission _mission;

    public override void Build()
    {
        base.Build();

        HideHeader();

        _objectiveLabels = new List<UISectionItemText>();
        _fullDescription = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _fullDescription.Text.fontSize = 16;

        _objectivesHeader = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _objectivesHeader.SetDescriptor("Objectives");
        _objectivesHeader.Text.fontSize = 24;
        _objectivesHeader.Text.fontStyle = FontStyles.Bold;

        if (_mission != null)
        {
            SetMissionData(_mission);
        }

    }

    public void SetMissionData(GDMission mission)
    {
        _mission = mission;
        _fullDescription.SetDescriptor(mission.Description);

        // Clear objective texts
        foreach (var obj in _objectiveLabels)
        {
            RemoveItem(obj);
        }
        _objectiveLabels.Clear();

        // Add new objectives
        foreach (CMissionObjectiveBase objective in mission.Objectives)
        {
            var item = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            // A line reads as the bullet sprite, the objective name, then for example 2/5 when 2
            // of 5 are completed.
            item.SetDescriptor($"<sprite name=\"bullet\"> {objective.DisplayName(mission)} {objective.NumCompleted}/{objective.NumToComplete}");
            _objectiveLabels.Add(item);
        }

        // Add track btn
        if (_trackMissionBtn != null)
        {
            // The old button is removed and a new one added, so the button is added after the new
            // objective lines.
            RemoveItem(_trackMissionBtn);
        }
        _trackMissionBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _trackMissionBtn.OnButtonClick += OnTrackMissionClicked;

        if (GM.MissionMgr.IsMissionTracked(mission))
        {
            _trackMissionBtn.SetDescriptor("Untrack Mission");
        }
        else if (GM.MissionMgr.TrackedMissionsFull)
        {
            // An untracked mission gets no button when no tracking slot is free.
            _trackMissionBtn.Hide();
        }
        else
        {
            _trackMissionBtn.SetDescriptor("Track Mission");
        }
    }


    private void OnTrackMissionClicked(UISectionItemButton btn)
    {
        if (_mission == null) return;
        GM.MissionMgr.ToggleMissionTracked(_mission);
        Refresh();
    }
}
