/*
 * Lists the active missions as icon buttons and keeps the list in step with the mission manager. A
 * new mission adds a button, and tracking changes refresh the section; the event subscriptions
 * made in Build are removed in Destroy. Each button stores the mission Name in CustomData, which
 * both click handlers use to find the active mission again. Left click opens the mission in the
 * mission log panel when it exists and raises CBMissionClicked; right click toggles tracking.
 */
using System;
using MF.Core;
using UnityEngine;

[UITabID("tab_missions_active")]
public class UISectionMissionList : UISectionContainer
{
    public Action<GDMission> CBMissionClicked;

    public override void Build()
    {
        base.Build();

        SetHeader("Missions");
        GM.MissionMgr.CBMissionAdded += OnMissionAdded;
        GM.MissionMgr.CBTrackedMissionAdded += OnTrackedMissionsChanged;
        GM.MissionMgr.CBTrackedMissionRemoved += OnTrackedMissionsChanged;

        foreach (GDMission m in GM.MissionMgr.ActiveMissions)
        {
            AddMissionListItem(m);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        GM.MissionMgr.CBMissionAdded -= OnMissionAdded;
        GM.MissionMgr.CBTrackedMissionAdded -= OnTrackedMissionsChanged;
        GM.MissionMgr.CBTrackedMissionRemoved -= OnTrackedMissionsChanged;
    }

    private void OnTrackedMissionsChanged(GDMission mission)
    {
        Refresh();
    }

    private void OnMissionAdded(GDMission mission)
    {
        AddMissionListItem(mission);
    }

    private void AddMissionListItem(GDMission mission)
    {
        UISectionItemListIconButton newBtn = _parentWin.AddItem(UISectionItemType.ListIconButton, this) as UISectionItemListIconButton;
        newBtn.SetDescriptor(mission.DisplayName);
        newBtn.SetIcon(mission.SpriteIcon);
        newBtn.CustomData = mission.Name;

        // The button's new marker is used to flag tracked missions.
        if (GM.MissionMgr.IsMissionTracked(mission))
        {
            newBtn.SetNew(true);
        }
        else
        {
            newBtn.SetNew(false);
        }
        newBtn.CBClicked += OnListItemClicked;
        newBtn.CBRightClicked += OnListItemRightClicked;
    }

    private void OnListItemClicked(UISectionItemListIconButton btn)
    {
        GDMission mission = GM.MissionMgr.GetActiveMission(btn.CustomData);
        if (mission == null)
        {
            Debug.LogError(this + " :: OnListItemClicked Error. Action Mission Not Found!");
            return;
        }

        // Looks up the log panel by the ID mission_log; when it is not found, only
        // CBMissionClicked is raised.
        UIFacManagerSectionMissionLog logPanel = GM.UIMgr.GameHUD.UIFacilityManagement.GetSectionWindowPanel("mission_log") as UIFacManagerSectionMissionLog;
        if (logPanel != null)
        {
            logPanel.OnMissionClicked(mission);
        }

        if (CBMissionClicked != null) CBMissionClicked(mission);
    }


    private void OnListItemRightClicked(UISectionItemListIconButton btn)
    {
        GDMission mission = GM.MissionMgr.GetActiveMission(btn.CustomData);
        if (mission == null)
        {
            Debug.LogError(this + " :: OnListItemRightClicked Error. Action Mission Not Found!");
            return;
        }
        // Only toggles tracking; the list is redrawn by the tracked-mission callbacks subscribed
        // in Build.
        GM.MissionMgr.ToggleMissionTracked(mission);
    }
}
