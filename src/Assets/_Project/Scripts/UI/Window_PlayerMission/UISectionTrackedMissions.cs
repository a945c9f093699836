/*
 * Lists the tracked missions in a headerless section: each mission gets a bold title line, then
 * one bullet line per objective with its completed and needed counts. Build subscribes to the
 * mission manager's tracked-added and tracked-removed events and to each tracked mission's
 * progress event, and each of those handlers calls Refresh. Refresh detaches those handlers before
 * calling base.Refresh, and Destroy detaches them in the same way.
 */
using UnityEngine;
using TMPro;


    [UIWinPanelID("uihud_trackedmissions"), UISectionPrefab("UI/UISection_Clear")]
    public class UISectionTrackedMissions : UISectionContainer
    {
        public override void Build()
        {
            base.Build();
            HideHeader();
            UISectionItemText itemText = null;
            foreach (GDMission mission in MF.Core.GM.MissionMgr.TrackedMissions)
            {
                // Null entries in the tracked list are skipped here, in Refresh and in Destroy
                // alike.
                if (mission == null)
                    continue;

                itemText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
                // Only the mission title line gets the 18-point bold style; objective lines keep
                // the item's default style.
                itemText.Text.fontSize = 18f;
                itemText.Text.fontStyle = FontStyles.Bold;
                itemText.SetDescriptor(mission.DisplayName);
                foreach (CMissionObjectiveBase objective in mission.Objectives)
                {
                    // An objective with 2 of 5 done renders as the bullet sprite followed by
                    // "<name> 2/5"; the sprite tag is TextMeshPro rich text.
                    _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(string.Format("<sprite name=\"bullet\"> {0} {1}/{2}", objective.DisplayName(mission), objective.NumCompleted, objective.NumToComplete)); 
                }
                mission.CBMissionObjectiveProgressChanged += OnMissionObjectiveProgressChanged;
            }
            MF.Core.GM.MissionMgr.CBTrackedMissionAdded += OnTrackedMissionsChanged;
            MF.Core.GM.MissionMgr.CBTrackedMissionRemoved += OnTrackedMissionsChanged;
        }

        public override void Refresh()
        {
            // The handlers are removed before base.Refresh, so they stay attached only through the
            // subscriptions that Build makes.
            MF.Core.GM.MissionMgr.CBTrackedMissionAdded -= OnTrackedMissionsChanged;
            MF.Core.GM.MissionMgr.CBTrackedMissionRemoved -= OnTrackedMissionsChanged;

            foreach (GDMission mission in MF.Core.GM.MissionMgr.TrackedMissions)
            {
                if (mission == null)
                    continue;

                mission.CBMissionObjectiveProgressChanged -= OnMissionObjectiveProgressChanged;
            }

            base.Refresh();
        }

        public override void Destroy()
        {
            base.Destroy();
            MF.Core.GM.MissionMgr.CBTrackedMissionAdded -= OnTrackedMissionsChanged;
            MF.Core.GM.MissionMgr.CBTrackedMissionRemoved -= OnTrackedMissionsChanged;

            foreach (GDMission mission in MF.Core.GM.MissionMgr.TrackedMissions)
            {
                if (mission == null)
                    continue;

                mission.CBMissionObjectiveProgressChanged -= OnMissionObjectiveProgressChanged;
            }
        }

        private void OnTrackedMissionsChanged(GDMission obj)
        {
            Refresh();
        }

        /// <summary>
        /// Neither argument is used; any objective change rebuilds the whole list.
        /// </summary>
        private void OnMissionObjectiveProgressChanged(GDMission arg1, CMissionObjectiveBase arg2)
        {
            Debug.Log(this + " :: Mission Objective Changed");
            Refresh();
        }
    }
