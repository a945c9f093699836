/*
 * Drives one job-role slot button on a colonist card. It shows the role's icon, level and progress
 * toward the next level, dimmed when the role can't be assigned to the colonist, and builds a
 * tooltip that breaks down the role's success chance. SetData binds the colonist and slot index
 * and subscribes to the colonist's experience and level-up events, which refresh the progress bar
 * and level text in place. Clicking opens a role chooser whose choice flows back through
 * OnJobRoleChosen into UpdateButtonState. OnDestroy unsubscribes and closes any chooser still
 * open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UICMCCardJobBtn : UIElementBase, IPointerClickHandler
{
    public Image ButtonImage;
    public Sprite NormalSprite;
    public Sprite HoverSprite;
    public Sprite PressedSprite;
    public Sprite EmptySprite;

    public Image LevelProgress;
    public Image JobIcon;
    public Text JobLevelText;

    private UIWinJobRoleChooseV2 _chooseWin;
    private GDColonist _colonist;
    private GDJobRole _jobRole;
    /// <summary>
    /// Slot position; it also selects the per-slot tooltip key, e.g. index 2 gives
    /// cmanwin.job_slot_2.tt.
    /// </summary>
    private int _index;

    /// <summary>
    /// jobRole may be null for an empty slot; the subscriptions made here are removed in OnDestroy
    /// only when _colonist is set.
    /// </summary>
    public void SetData(GDColonist c, GDJobRole jobRole, int index)
    {
        _colonist = c;
        _jobRole = jobRole;
        _index = index;
        _colonist.JobRolesController.CBJobRoleExperienceChange += OnJobRoleExperienceChanged;
        _colonist.JobRolesController.CBJobRoleLevelUp += OnJobRoleLevelUp;
        UpdateButtonState();
    }

    public void SetJobRole(GDJobRole jobRole)
    {
        _jobRole = jobRole;
        UpdateButtonState();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (_colonist != null)
        {
            _colonist.JobRolesController.CBJobRoleExperienceChange -= OnJobRoleExperienceChanged;
            _colonist.JobRolesController.CBJobRoleLevelUp -= OnJobRoleLevelUp;
        }
        if (_chooseWin != null)
        {
            _chooseWin.Destroy();
        }
    }

    /// <summary>
    /// Runs for any role's experience change but always recomputes progress for this button's own
    /// role, so changes to other roles just redraw the same value.
    /// </summary>
    private void OnJobRoleExperienceChanged(CJobRolesController jrc, GDJobRole jobRole, float value)
    {
        if (_jobRole == null)
        {
            return;
        }
        LevelProgress.fillAmount = _colonist.JobRolesController.JobRoleLevelProgressPercent(_jobRole.Name);
    }

    private void OnJobRoleLevelUp(CJobRolesController jobController, string jobId, int lvl)
    {
        // Level-ups of other roles are ignored by matching this role's name against jobId.
        if (_jobRole == null || _jobRole.Name != jobId)
        {
            return;
        }
        if (_colonist == null || _colonist.JobRolesController == null)
        {
            return;
        }
        // The level is a float truncated for display, e.g. 3.7 shows as 3.
        JobLevelText.text = ((int)_colonist.JobRolesController.JobRoleLevel(_jobRole.Name)).ToString();
    }

    /// <summary>
    /// Three looks. A null role shows an empty frame and only the slot tooltip. A role that can't
    /// be assigned shows its icon dimmed (0.9 grey, 0.7 alpha) over the empty frame. An assignable
    /// role shows the normal frame and a white icon. Both non-null branches fill in level, progress
    /// and the detailed tooltip.
    /// </summary>
    private void UpdateButtonState()
    {
        if (_jobRole == null)
        {
            ButtonImage.sprite = EmptySprite;
            JobIcon.gameObject.SetActive(false);
            JobLevelText.gameObject.SetActive(false);
            TooltipData.Type = ToolTipType.WordWrap;
            TooltipData.Text = ExtString.Translate(string.Format("cmanwin.job_slot_{0}.tt", _index));
            LevelProgress.gameObject.SetActive(false);
        }
        else if (!_jobRole.CanBeAssignedTo(_colonist))
        {
            ButtonImage.sprite = EmptySprite;
            JobIcon.sprite = _jobRole.SpriteIcon;
            JobIcon.color = new Color(0.9f, 0.9f, 0.9f, 0.7f);
            JobIcon.gameObject.SetActive(true);
            JobLevelText.gameObject.SetActive(true);
            LevelProgress.gameObject.SetActive(true);
            LevelProgress.fillAmount = _colonist.JobRolesController.JobRoleLevelProgressPercent(_jobRole.Name);
            JobLevelText.text = ((int)_colonist.JobRolesController.JobRoleLevel(_jobRole.Name)).ToString();
            TooltipData.Type = ToolTipType.WordWrap;
            UpdateTooltip();
        }
        else
        {
            ButtonImage.sprite = NormalSprite;
            JobIcon.sprite = _jobRole.SpriteIcon;
            JobIcon.color = Color.white;
            JobIcon.gameObject.SetActive(true);
            JobLevelText.gameObject.SetActive(true);
            LevelProgress.gameObject.SetActive(true);
            LevelProgress.fillAmount = _colonist.JobRolesController.JobRoleLevelProgressPercent(_jobRole.Name);
            JobLevelText.text = ((int)_colonist.JobRolesController.JobRoleLevel(_jobRole.Name)).ToString();
            TooltipData.Type = ToolTipType.WordWrap;
            UpdateTooltip();
        }
    }

    /// <summary>
    /// Builds the tooltip line by line: slot text, role description, then either an
    /// unable-to-perform note or the success breakdown. Each breakdown part is the overall chance
    /// times a weight. For example, a 0.8 chance with LevelSuccessWeight 0.5 lists 80% overall and
    /// 40% from level, and an attribute weight of 0.25 lists 20%.
    /// </summary>
    private void UpdateTooltip()
    {
        string tt = ExtString.Translate(string.Format("cmanwin.job_slot_{0}.tt", _index));
        // job description
        tt = tt + "\n" + _jobRole.TooltipText;
        // hindrance factors
        if (!_jobRole.CanBeAssignedTo(_colonist))
        {
            tt = tt + "\n" + ExtString.Translate("uisecjobrole.unabletoperform.tt");
        }
        else
        {
            float jobSuccessChance = _jobRole.SuccessChance(_colonist.JobRolesController);
            float jrSuccessFromLevel = jobSuccessChance * _jobRole.LevelSuccessWeight;
            tt = tt + "\n" + ExtString.Translate("uisecjobrole.successchance.tt", Mathf.RoundToInt(jobSuccessChance * 100));
            // breakdown of success chance
            tt = tt + "\n  " + ExtString.Translate("uisecjobrole.chancefromlevel.tt", Mathf.RoundToInt(jrSuccessFromLevel * 100));
            // attribute factors
            foreach (var kvp in _jobRole.AttributeSuccessWeights)
            {
                // Attributes not found on the controller's parent are skipped, so the breakdown
                // lists only those the colonist has.
                var attr = _colonist.JobRolesController.Parent.FindAttribute(kvp.Key);
                if (attr != null)
                {
                    float jrSuccessFromAtt = jobSuccessChance * kvp.Value;
                    tt = tt + "\n  " + ExtString.Translate("uisecjobrole.chancefromattr.tt", Mathf.RoundToInt(jrSuccessFromAtt * 100), attr.DisplayName);
                }
            }
            // bad factors
            float jobStressPercent = _jobRole.SuccessReductionFromStressPercent(_colonist);
            // The stress line appears only when stress actually reduces the chance.
            if (jobStressPercent > 0)
            {
                tt = tt + "\n  " + ExtString.Translate("uisecjobrole.stresspercent.tt", jobStressPercent * 100);
            }
            // bonus factors
            int level = Mathf.FloorToInt(_colonist.JobRolesController.JobRoleLevel(_jobRole.Name));
            // Stays 0 when the lookup has no entry for this level; a multiplier of 0.75 gives (1 -
            // 0.75) * 100 = 25 in the work-speed line.
            int jobCapperDelayMult = 0;
            if(GLookup.ActionLevelDelayMultiplier.ContainsKey(level))
            {
                jobCapperDelayMult = Mathf.FloorToInt((1 - GLookup.ActionLevelDelayMultiplier[level]) * 100);
            }

            // Level 1 or below gets no work-speed line.
            if (level > 1)
            {
                tt = tt + "\n" + ExtString.Translate("uisecjobrole.workspeed.tt", jobCapperDelayMult);
            }
        }
        TooltipData.Text = tt;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        ButtonImage.sprite = HoverSprite;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        // Mirrors UpdateButtonState's frame choice so leaving hover restores the same sprite.
        if (_jobRole == null || !_jobRole.CanBeAssignedTo(_colonist))
        {
            ButtonImage.sprite = EmptySprite;
        }
        else
        {
            ButtonImage.sprite = NormalSprite;
        }
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // A chooser already opened by this button is destroyed first, so each button has at most
        // one open.
        if (_chooseWin != null)
        {
            _chooseWin.Destroy();
            _chooseWin = null;
        }
        var winGO = MF.Core.GM.UIMgr.SpawnWindow("ui_winjobroleselectV2");
        _chooseWin = winGO.GetComponent<UIWinJobRoleChooseV2>();
        _chooseWin.SetData(_colonist.JobRolesController, _index);
        _chooseWin.CBJobRoleChosen += OnJobRoleChosen;
    }

    /// <summary>
    /// The chooser reports an index back and _index is replaced by it, which also changes the
    /// tooltip key used from then on.
    /// </summary>
    private void OnJobRoleChosen(GDJobRole jobRole, int index)
    {
        _jobRole = jobRole;
        _index = index;
        UpdateButtonState();
    }
}
