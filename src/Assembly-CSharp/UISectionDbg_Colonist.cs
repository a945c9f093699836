/*
 * Debug panel for a selected colonist. It shows the colonist's name, action state and current GOAP
 * goal, and offers buttons to change attributes by 5, add an ailment and change job role levels.
 * Build removes the section unless the data object is an EColonist, then subscribes once to the
 * agent's goal and state callbacks; these refresh the labels through UpdateGoalInfo and
 * UpdateColonistState. The button handlers act on the stored colonist, and Destroy unsubscribes
 * and clears it.
 */
using System.Collections.Generic;

/// <summary>
/// ui section colonist, section added to entity inspector window when selecting a colonist
/// </summary>
[UIWinPanelID("entity_win")]
[UITabID("tab_debug")]
public class UISectionDbg_Colonist : UISectionContainer
{
    #region _Variables_

    // dropdowns
    private UISectionItemDropdown _ailmentDropdown;

    /// <summary>
    /// Each option stores an allowed job role's Name as its data. The - and + job buttons pass that
    /// Name to the job roles controller.
    /// </summary>
    private UISectionItemDropdown _jobDropDown;

    // buttons
    private UISectionItemButton _ailmentAddToSelectedBtn;
    private UISectionItemButton _incJobLevelBtn;
    private UISectionItemButton _decJobLevelBtn;

    /// <summary>
    /// These text items are created in Build and rewritten by the update methods, so they must
    /// exist before UpdateGoalInfo or UpdateColonistState runs.
    /// </summary>
    private UISectionItem _colonistNameLabel;
    private UISectionItem _colonistStateLabel;
    private UISectionItem _goalCostLabel;
    private UISectionItem _goalPathLabel;
    private UISectionItem _goalPlanStateLabel;
    private UISectionItem _goapGoalQueueLabel;

    // references
    private EColonist _colonist;

    #endregion _Variables_

    // -- Functions ---

    // constructor
    public UISectionDbg_Colonist() : base()
    {
    }

    public override void Build()
    {
        base.Build();
        // make sure we set the entity before building this section, else return
        if (!(_dataObject is EColonist))
        {
            // Any other data object removes this section from the window and stops before any item
            // is added.
            _parentWin.RemoveSection(this);
            return;
        }

        // The null check stops the callbacks being added a second time when Build runs again.
        // Destroy is where they are removed and the field is reset.
        if (_colonist == null)
        {
            // set our reference and listen for goal and action state chagned
            _colonist = _dataObject as EColonist;
            _colonist.GOAPAgent.CBGoalUpdated += OnGoalUpdated;
            _colonist.GOAPAgent.CBStateChanged += OnActionStateChanged;
        }

        SetHeader(ExtString.Translate("uisecheader.dbg_colonist"));

        _colonistNameLabel = _parentWin.AddItem(UISectionItemType.Text, this);
        // Shows the colonist's name followed by its instance id in parentheses.
        _colonistNameLabel.SetDescriptor($"{_colonist.ColonistData.ColonistName} -- ({_colonist.InstanceID})");

        _colonistStateLabel = _parentWin.AddItem(UISectionItemType.Text, this);
        _goalCostLabel = _parentWin.AddItem(UISectionItemType.Text, this);
        _goalPathLabel = _parentWin.AddItem(UISectionItemType.Text, this);
        _goalPlanStateLabel = _parentWin.AddItem(UISectionItemType.Text, this);
        _goapGoalQueueLabel = _parentWin.AddItem(UISectionItemType.Text, this);
        // The labels are created first and filled straight away, so they show values before any
        // callback fires.
        UpdateGoalInfo();
        UpdateColonistState();

        _parentWin.AddItem(UISectionItemType.Separator, this);

        // Each call adds one row of -5 and +5 buttons. The second argument is the id the click
        // handlers switch on.
        AddAttributePlusMinusRow("Health", "health");
        AddAttributePlusMinusRow("Stress", "stress");
        AddAttributePlusMinusRow("Hunger", "hunger");
        AddAttributePlusMinusRow("Fatigue", "fatigue");
        AddAttributePlusMinusRow("Power", "power");

        _parentWin.AddItem(UISectionItemType.Separator, this);

        _ailmentDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _ailmentDropdown.SetDescriptor("Ailment");

        // Every GDAilment in the game data database becomes an option whose data is the ailment's
        // Name. Null entries are skipped.
        List<GameData> ailmentsFound = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDAilment));
        foreach (GDAilment ailment in ailmentsFound)
        {
            if (ailment == null)
                continue;

            _ailmentDropdown.AddOption(ailment.DisplayName, null, ailment.Name);
        }
        _ailmentAddToSelectedBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _ailmentAddToSelectedBtn.SetDescriptor("Add Ailment To Selected");
        _ailmentAddToSelectedBtn.OnButtonClick += OnAddAilmentBtnClicked;

        _parentWin.AddItem(UISectionItemType.Separator, this);

        // jobs dropdown

        _jobDropDown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _jobDropDown.SetDescriptor("Job");
        foreach (var job in _colonist.ColonistData.JobRolesController.AllowedJobRoles)
            _jobDropDown.AddOption(job.DisplayName, null, job.Name);

        var jobBtnGroup = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
        // These buttons are created without a section and then placed in the horizontal group, so
        // they sit side by side below the job dropdown, minus first.
        _decJobLevelBtn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        _decJobLevelBtn.SetDescriptor("-");
        _decJobLevelBtn.OnButtonClick += OnDecJobRole;
        jobBtnGroup.AddItem(_decJobLevelBtn);

        _incJobLevelBtn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        _incJobLevelBtn.SetDescriptor("+");
        _incJobLevelBtn.OnButtonClick += OnIncJobRole;
        jobBtnGroup.AddItem(_incJobLevelBtn);
    }

    /// <summary>
    /// The UI section is being destroyed, so cleanup time
    /// </summary>
    public override void Destroy()
    {
        // Base cleanup runs first. Then the callbacks are removed and the colonist reference is
        // cleared, so the attribute handlers, which check for null, do nothing after this.
        base.Destroy();

        if (_colonist != null)
        {
            _colonist.GOAPAgent.CBGoalUpdated -= OnGoalUpdated;
            _colonist.GOAPAgent.CBStateChanged -= OnActionStateChanged;
            _colonist = null;
        }
    }

    /// <summary>
    /// The agent and state arguments are not used. Each callback refreshes only the labels it
    /// affects.
    /// </summary>
    private void OnActionStateChanged(CGOAPAgent agent, CGOAPAgent.EAgentState state)
    {
        UpdateColonistState();
    }

    private void OnGoalUpdated(CGOAPAgent agent, GDGOAPGoal goal)
    {
        UpdateGoalInfo();
    }

    private void OnIncJobRole(UISectionItemButton btn)
    {
        // Passes the selected option's data, the job role's Name, so that role's level is raised.
        _colonist.ColonistData.JobRolesController.AddJobRoleLevel(_jobDropDown.GetSelectedOption().data);
    }

    private void OnDecJobRole(UISectionItemButton obj)
    {
        _colonist.ColonistData.JobRolesController.DecreaseJobRoleLevel(_jobDropDown.GetSelectedOption().data);
    }

    private void UpdateGoalInfo()
    {
        // All three labels read the agent's CurrentGoal. For example, a goal that has a plan and
        // is not waiting shows "Goal State: Planned, Not Waiting For Plan".
        _goalCostLabel.SetDescriptor($"Goal Cost: {_colonist.GOAPAgent.CurrentGoal.PlanCost}");
        _goalPathLabel.SetDescriptor($"Goal Actions: {_colonist.GOAPAgent.CurrentGoal.ToString()}");
        _goalPlanStateLabel.SetDescriptor($"Goal State: {(_colonist.GOAPAgent.CurrentGoal.HasPlan() ? "Planned" : "No Plan")}, {(_colonist.GOAPAgent.CurrentGoal.WaitingForPlan ? "Waiting For Plan" : "Not Waiting For Plan")}");
    }

    // update all the things based on the event callback
    private void UpdateColonistState()
    {
        // this one only changes when we finish goals, as we can have many of this type.
        _goapGoalQueueLabel.SetDescriptor($"Goal Queue Count: {GameManager.Instance.GOAPMgr.GoalThreadQueueCount }");
        // The queue count above comes from the game-wide GOAP manager, while this label shows this
        // colonist's agent state as its ToString text.
        _colonistStateLabel.SetDescriptor($"Action State: {_colonist.GOAPAgent.GetState().ToString()}");
    }

    // utility function for creating rows with name and plus and minus buttons.
    private void AddAttributePlusMinusRow(string name, string id)
    {
        // The group is added to this section. Its two buttons are created without a section and
        // then placed in the group, minus first.
        UISectionItemHGroup group = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
        // add the minus attribute button
        UISectionItemButton btn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        btn.SetDescriptor("-5 " + name);
        // CustomData carries the id, so one shared handler per direction can serve every row.
        btn.CustomData = id;
        btn.OnButtonClick += OnMinusAttrBtnClicked;
        group.AddItem(btn);

        // add the plus attribute button
        UISectionItemButton plusAttrBtn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        plusAttrBtn.SetDescriptor("+5 " + name);
        plusAttrBtn.CustomData = id;
        plusAttrBtn.OnButtonClick += OnPlusAttrBtnClicked;
        group.AddItem(plusAttrBtn);
    }

    /// <summary>
    /// Matches the clicked button's id. Health goes through RepairDamage. Stress, hunger and
    /// fatigue are raised by 5 only when that stat exists. Power applies only when the colonist
    /// data is a GDColonistRobot with a Power stat. An unknown id matches no case and changes
    /// nothing, and a cleared colonist returns early.
    /// </summary>
    private void OnPlusAttrBtnClicked(UISectionItemButton btn)
    {
        var col = _colonist;
        if (col == null)
            return;

        switch (btn.CustomData)
        {
            case "health":
                col.ColonistData.RepairDamage(5.0f);
                break;

            case "stress":
                {
                    if (col.ColonistData.Stress != null)
                    {
                        col.ColonistData.Stress.IncrementValue(5.0f);
                    }
                }
                break;

            case "hunger":
                {
                    if (col.ColonistData.Hunger != null)
                    {
                        col.ColonistData.Hunger.IncrementValue(5.0f);
                    }
                }
                break;

            case "fatigue":
                {
                    if (col.ColonistData.Fatigue != null)
                    {
                        col.ColonistData.Fatigue.IncrementValue(5.0f);
                    }
                }
                break;

            case "power":
                {
                    // For a colonist that is not a robot this cast gives null, so the power row
                    // does nothing.
                    GDColonistRobot robot = col.ColonistData as GDColonistRobot;
                    if (robot != null && robot.Power != null)
                    {
                        robot.Power.IncrementValue(5.0f);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Same as the plus handler in reverse: health takes 5 damage through TakeDamage, and the stats
    /// are lowered by 5 under the same null and robot checks.
    /// </summary>
    private void OnMinusAttrBtnClicked(UISectionItemButton btn)
    {
        var col = _colonist;
        if (col == null)
            return;

        switch (btn.CustomData)
        {
            case "health":
                col.ColonistData.TakeDamage(5.0f);
                break;

            case "stress":
                {
                    if (col.ColonistData.Stress != null)
                    {
                        col.ColonistData.Stress.DecrementValue(5.0f);
                    }
                }
                break;

            case "hunger":
                {
                    if (col.ColonistData.Hunger != null)
                    {
                        col.ColonistData.Hunger.DecrementValue(5.0f);
                    }
                }
                break;

            case "fatigue":
                {
                    if (col.ColonistData.Fatigue != null)
                    {
                        col.ColonistData.Fatigue.DecrementValue(5.0f);
                    }
                }
                break;

            case "power":
                {
                    GDColonistRobot robot = col.ColonistData as GDColonistRobot;
                    if (robot != null && robot.Power != null)
                    {
                        robot.Power.DecrementValue(5.0f);
                    }
                }
                break;
        }
    }

    private void OnAddAilmentBtnClicked(UISectionItemButton btn)
    {
        var colonist = _colonist.ColonistData;
        if (colonist != null)
        {
            // The dropdown data is the ailment's Name. It is used to add the effect and, if adding
            // succeeds, to look up the GDAttributeEffect for its display name.
            bool added = colonist.AddAttributeEffect(_ailmentDropdown.GetSelectedOption().data);
            if (added)
            {
                var ailment = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(_ailmentDropdown.GetSelectedOption().data);
                // The notice is posted only when AddAttributeEffect reports success, with "GOD" as
                // the second argument.
                _colonist.PostAilmentNotice(ailment.DisplayName, "GOD");
            }
        }
    }
}
