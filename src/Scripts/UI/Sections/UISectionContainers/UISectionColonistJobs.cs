/*
 * Shows one button per job slot of a job-roles controller, followed by a level-progress meter for
 * each distinct assigned role. Build subscribes once to role changes, level-ups and experience
 * changes. The first two trigger a Refresh, while experience changes update only the matching
 * meter through _levelMeters. A slot button opens a single job role chooser window for its slot
 * index; the section holds that window in _chooseWin and destroys it before opening another and on
 * Destroy.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The job roles assigned to a colonist, one button per job slot (primary, secondary, tertiary) with the
/// colonist's level and level progress in that job. A slot button opens the job role chooser for that slot.
/// </summary>
public class UISectionColonistJobs : UISectionContainer
{
    CJobRolesController _jobRoles;
    /// <summary>
    /// Maps a role name to its level meter, so an experience event can update one meter without a
    /// rebuild.
    /// </summary>
    Dictionary<string, UISectionItemProgress> _levelMeters;
    UIWinJobRoleChooseV2 _chooseWin;

    public UISectionColonistJobs() { }

    public override void Build()
    {
        base.Build();

        if (_jobRoles == null)
        {
            // The data object must be the job-roles controller itself; anything else leaves the
            // section empty.
            _jobRoles = _dataObject as CJobRolesController;
            if (_jobRoles == null)
            {
                return;
            }

            _levelMeters = new Dictionary<string, UISectionItemProgress>();
            _jobRoles.CBJobRolesChanged += OnJobRolesChanged;
            _jobRoles.CBJobRoleLevelUp += OnJobRoleLevelUp;
            _jobRoles.CBJobRoleExperienceChange += OnJobRoleExperienceChange;
        }

        // The meters from the previous build are forgotten here because the items are recreated
        // below.
        _levelMeters.Clear();

        GDJobRole[] assigned = _jobRoles.AssignedJobRoles;
        for (int i = 0; i < assigned.Length; i++)
        {
            GDJobRole jobRole = assigned[i];

            UISectionItemButton slotBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            // The slot index is stored as text and parsed back in OnJobSlotClicked.
            slotBtn.CustomData = i.ToString();
            slotBtn.TooltipData.Type = ToolTipType.WordWrap;

            // Each slot index has its own tooltip key, such as "cmanwin.job_slot_1.tt" for index
            // 1; an assigned role appends its tooltip below it.
            string tooltip = ExtString.Translate(string.Format("cmanwin.job_slot_{0}.tt", i));
            if (jobRole == null)
            {
                slotBtn.SetDescriptor(ExtString.Translate("uigen.none"));
                slotBtn.SetIcon(null);
            }
            else
            {
                slotBtn.SetDescriptor(string.Format("{0} ({1})", jobRole.DisplayName, Mathf.FloorToInt(_jobRoles.JobRoleLevel(jobRole.Name))));
                slotBtn.SetIcon(jobRole.SpriteIcon);
                tooltip = tooltip + "\n" + jobRole.TooltipText;
            }
            slotBtn.TooltipData.Text = tooltip;
            slotBtn.OnButtonClick += OnJobSlotClicked;

            // A role that appears in two slots gets only one meter, placed under its first slot.
            if (jobRole != null && !_levelMeters.ContainsKey(jobRole.Name))
            {
                UISectionItemProgress levelMeter = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
                levelMeter.HideTitle();
                UpdateLevelMeter(levelMeter, jobRole.Name);
                _levelMeters.Add(jobRole.Name, levelMeter);
            }
        }
    }

    void UpdateLevelMeter(UISectionItemProgress levelMeter, string jobRoleId)
    {
        // The inner text is the percentage rounded to a whole number, so 0.374 shows as "37%".
        float progress = _jobRoles.JobRoleLevelProgressPercent(jobRoleId);
        levelMeter.SetProgress(progress);
        levelMeter.SetInnerText(string.Format("{0:0}%", progress * 100f));
    }

    void OnJobSlotClicked(UISectionItemButton btn)
    {
        int index;
        if (!int.TryParse(btn.CustomData, out index))
        {
            return;
        }

        // Any chooser already open is destroyed first, so only one exists at a time.
        CloseChooseWindow();

        GameObject winGO = MF.Core.GM.UIMgr.SpawnWindow("ui_winjobroleselectV2");
        if (winGO == null)
        {
            return;
        }

        _chooseWin = winGO.GetComponent<UIWinJobRoleChooseV2>();
        _chooseWin.SetData(_jobRoles, index);
        _chooseWin.CBJobRoleChosen += OnJobRoleChosen;
    }

    /// <summary>
    /// Drops the reference so CloseChooseWindow will not destroy a window that has already
    /// finished.
    /// </summary>
    void OnJobRoleChosen(GDJobRole jobRole, int index)
    {
        _chooseWin = null;
    }

    void OnJobRolesChanged(CJobRolesController jobRoles)
    {
        Refresh();
    }

    void OnJobRoleLevelUp(CJobRolesController jobRoles, string jobRoleId, int level)
    {
        Refresh();
    }

    void OnJobRoleExperienceChange(CJobRolesController jobRoles, GDJobRole jobRole, float experience)
    {
        UISectionItemProgress levelMeter;
        // Events for roles without a meter, or with a null role, are ignored.
        if (jobRole != null && _levelMeters.TryGetValue(jobRole.Name, out levelMeter) && levelMeter != null)
        {
            UpdateLevelMeter(levelMeter, jobRole.Name);
        }
    }

    void CloseChooseWindow()
    {
        if (_chooseWin != null)
        {
            _chooseWin.Destroy();
            _chooseWin = null;
        }
    }

    public override void Destroy()
    {
        if (_jobRoles != null)
        {
            _jobRoles.CBJobRolesChanged -= OnJobRolesChanged;
            _jobRoles.CBJobRoleLevelUp -= OnJobRoleLevelUp;
            _jobRoles.CBJobRoleExperienceChange -= OnJobRoleExperienceChange;
        }
        // A chooser that is still open is closed together with the section.
        CloseChooseWindow();
        base.Destroy();
    }
}
