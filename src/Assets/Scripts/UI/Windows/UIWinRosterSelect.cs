/*
 * Lets the player pick up to five colonists from a roster and reports the result through two
 * callbacks. SetRoster must be called first, since Init builds the select section from the stored
 * roster. Apply hands the selected colonists' entities to its callback, while cancel passes only
 * the window; either path then destroys the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class UIWinRosterSelect : UISectionPanel {
	private UISectionSelectColonists _selectList;
	private CColonistRoster _roster;

	public Action<UIWinRosterSelect, List<EColonist>> CBApplyRosterClicked;
	public Action<UIWinRosterSelect> CBCancelRosterClicked;

	public UIWinRosterSelect() {
	}

	public void SetRoster(CColonistRoster roster) {
		_roster = roster;
		Init();
		Refresh();
	}

    protected override void BuildSections() {
        base.BuildSections();
		
		_selectList = AddSection<UISectionSelectColonists>("uisecheader.selectcolonists", string.Empty, _roster, "UI/UISectionV2");
		_selectList.MaxSelectionCount = 5;
    }

	private bool ColonistFilter(EColonist c) {
		return true;
	}

	private bool HasMatchingJobRole(EColonist c) {
		if(_roster.AllowedJobRoles == null || _roster.AllowedJobRoles.Count == 0) {
			return true;
		}

		bool matches = false;

		return matches;
	}

	//--------------------------------------------------------------------
	//	BUTTON CALLBACKS
	//--------------------------------------------------------------------
	public void OnApplyBtnClicked() {
		if(CBApplyRosterClicked != null) {
			// Converts each selected entry to its ColonistEntity, so listeners receive a new list
			// of entities.
			CBApplyRosterClicked(this, _selectList.GetSelectedColonists().Select(c => c.ColonistEntity).ToList());
		}

		Destroy();
	}

	public void OnCancelBtnClicked() {
		if(CBCancelRosterClicked != null) {
			CBCancelRosterClicked(this);
		}

		Destroy();
	}

	public override void Destroy() {
		base.Destroy();
		// Dropping both callbacks releases the listeners that this window held.
		CBApplyRosterClicked = null;
		CBCancelRosterClicked = null;
	}
}
