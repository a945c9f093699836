/*
 * Lists every job role in the database as a toggle row with the colonist's level and priority for
 * it. Build resolves the colonist and its job-roles controller once and subscribes to role and
 * level changes, and both of those trigger a Refresh. Roles the colonist has no level entry for
 * are shown switched off and disabled with no handlers. Other rows write toggle changes into the
 * controller's fixed job slots, and their priority buttons change the controller's priority and
 * redraw only that row's label. Each row carries its role name in CustomData, and every handler
 * uses it as the key.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every job role with the colonist's level and work priority in it. A job role the colonist can hold is
/// switched on or off with its toggle (taking or freeing a job slot), and its priority is raised or lowered.
/// </summary>
public class UISectionColonistJobRoles : UISectionContainer
{
    GDColonist _colonist;
    CJobRolesController _jobRoles;

    public UISectionColonistJobRoles() { }

    public override void Build()
    {
        base.Build();

        // _jobRoles is the first-build guard: the colonist and controller are resolved and
        // subscribed to only once.
        if (_jobRoles == null)
        {
            _colonist = FindColonist();
            if (_colonist == null)
            {
                return;
            }

            _jobRoles = _colonist.JobRolesController;
            _jobRoles.CBJobRolesChanged += OnJobRolesChanged;
            _jobRoles.CBJobRoleLevelUp += OnJobRoleLevelUp;
        }

        // Every GDJobRole in the database gets a row, whether or not the colonist can hold it;
        // entries that fail the cast are skipped.
        List<GameData> roles = MF.Core.GM.DB.GetAllOfType(typeof(GDJobRole));
        foreach (GameData data in roles)
        {
            GDJobRole role = data as GDJobRole;
            if (role == null)
            {
                continue;
            }

            UICMJobRoleToggle jobToggle = _parentWin.AddItem(UISectionItemType.JobRoleItem, this) as UICMJobRoleToggle;
            jobToggle.CustomData = role.Name;
            // The level is floored for display, so 3.7 shows as "3".
            jobToggle.SetDescriptor(Mathf.FloorToInt(_jobRoles.JobRoleLevel(role.Name)).ToString());
            jobToggle.TooltipData.Type = ToolTipType.WordWrap;
            jobToggle.TooltipData.Text = role.TooltipText;
            UpdatePriorityLabel(jobToggle);

            // A role with no entry in JobRoleLevels is shown off and locked, and gets no handlers.
            if (!_jobRoles.JobRoleLevels.ContainsKey(role.Name))
            {
                // the colonist can't hold this job role
                jobToggle.SetValue(false, true);
                jobToggle.SetEnabled(false);
                continue;
            }

            jobToggle.SetEnabled(true);
            // The state is set before OnValueChanged is hooked, so this initial value does not run
            // the assign logic.
            jobToggle.SetValue(_jobRoles.IsJobRoleActive(role.Name), true);
            jobToggle.OnValueChanged += OnJobToggleChanged;
            jobToggle.CBIncPriority += OnIncPriorityClicked;
            jobToggle.CBDecPriority += OnDecPriorityClicked;
        }
    }

    /// <summary>
    /// Checks an entity component's parent, a colonist entity, colonist data and then the window's
    /// entity, in that order. A component whose parent is not a colonist returns null.
    /// </summary>
    GDColonist FindColonist()
    {
        EntityComponent component = _dataObject as EntityComponent;
        if (component != null)
        {
            return component.Parent as GDColonist;
        }

        EColonist colonistEntity = _dataObject as EColonist;
        if (colonistEntity != null)
        {
            return colonistEntity.ColonistData;
        }

        if (_dataObject is GDColonist)
        {
            return _dataObject as GDColonist;
        }

        // no data given: the colonist of the window
        IGameDataInfoWindow infoWindow = _parentWin as IGameDataInfoWindow;
        if (infoWindow != null)
        {
            GameData entity = infoWindow.GetEntity();
            if (entity is EColonist)
            {
                return (entity as EColonist).ColonistData;
            }
            return entity as GDColonist;
        }

        return null;
    }

    void UpdatePriorityLabel(UICMJobRoleToggle jobToggle)
    {
        int priority = _jobRoles.GetJobRolePriority(jobToggle.CustomData);
        jobToggle.priorityLabel.text = priority.ToString();
        // The color changes only when the priority is a valid index into PriorityColors; otherwise
        // the label keeps its current color, for example priority 5 with five colors.
        if (priority >= 0 && priority < GColors.PriorityColors.Length)
        {
            jobToggle.priorityLabel.color = GColors.PriorityColors[priority];
        }
    }

    void OnJobToggleChanged(UICMJobRoleToggle jobToggle)
    {
        string jobRoleId = jobToggle.CustomData;

        // Turning a toggle on when the role already holds a slot changes nothing.
        if (jobToggle.toggle.isOn)
        {
            if (_jobRoles.IsJobRoleActive(jobRoleId))
            {
                return;
            }

            // take the first free job slot
            GDJobRole[] assigned = _jobRoles.AssignedJobRoles;
            // Slots are scanned in order, so with slots [Miner, null, null] the role goes into
            // index 1.
            for (int i = 0; i < assigned.Length; i++)
            {
                if (assigned[i] == null)
                {
                    _jobRoles.SetAssignedJobRole(jobRoleId, i);
                    return;
                }
            }

            // no free slot
            jobToggle.SetValue(false, true);
        }
        else
        {
            // A negative index means the role is not in any slot, so there is nothing to free.
            int index = _jobRoles.AssignedJobIndex(jobRoleId);
            if (index >= 0)
            {
                // The cast picks the GDJobRole overload of SetAssignedJobRole, since a bare null
                // would not tell it apart from the string one.
                _jobRoles.SetAssignedJobRole((GDJobRole)null, index);
            }
        }
    }

    void OnIncPriorityClicked(UICMJobRoleToggle jobToggle)
    {
        _jobRoles.IncreaseJobPriority(jobToggle.CustomData);
        // Only this row's label is redrawn, since priority changes are not tied to the subscribed
        // events.
        UpdatePriorityLabel(jobToggle);
    }

    void OnDecPriorityClicked(UICMJobRoleToggle jobToggle)
    {
        _jobRoles.DecreaseJobPriority(jobToggle.CustomData);
        UpdatePriorityLabel(jobToggle);
    }

    void OnJobRolesChanged(CJobRolesController jobRoles)
    {
        Refresh();
    }

    void OnJobRoleLevelUp(CJobRolesController jobRoles, string jobRoleId, int level)
    {
        Refresh();
    }

    /// <summary>
    /// Unsubscribes from the controller's events; the null check covers a build that never found a
    /// colonist.
    /// </summary>
    public override void Destroy()
    {
        if (_jobRoles != null)
        {
            _jobRoles.CBJobRolesChanged -= OnJobRolesChanged;
            _jobRoles.CBJobRoleLevelUp -= OnJobRoleLevelUp;
        }
        base.Destroy();
    }
}
