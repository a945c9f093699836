/*
 * Shows the construction build queue in a section panel, with a queue count label, one filter
 * toggle per structure category and a cancel-all button. Start builds the queue list before the
 * toggles, because toggle changes push the list of checked category names into that queue list.
 * When the construction manager reports a new queue count, the label and the cancel-all button are
 * updated. Cancel-all asks for confirmation, then deconstructs and destroys each unfinished entity
 * in the queue. The panel registers as an escape window while shown, and it hides whenever the
 * facility management window opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class UIWinConstructionQueue : MonoBehaviour
{
	[Header("Win Construction Queue")]
	public UISectionPanel SectionPanel;
	public TMPro.TextMeshProUGUI QueueCountLabel;
	public GameObject FilterTogglePrefab;
	public GameObject FilterToggleContainer;
	public UISectionItemButton CancelAllBtn;

	/// <summary>
	/// Created in BuildContent, so it is null until Start has run and any toggle handler that fires
	/// earlier would fail.
	/// </summary>
	private UISectionBuildQueue _buildQueueList;
	/// <summary>
	/// Holds one toggle per non-debug category, in database order; OnToggleValueChanged reads their
	/// current states from here.
	/// </summary>
	private List<UISectionItemToggle> _filterToggles;

	private void Start()
	{
		// The panel is initialised before the header is set and before sections are added to it.
		SectionPanel.Init();
		SectionPanel.SetHeaderText(ExtString.Translate("uihudbtn.buildqueue.name"));
		BuildContent();
		BuildFilterToggles();
		SectionPanel.CBWindowShow += OnPanelShow;
		SectionPanel.CBWindowHide += OnPanelHide;

		MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged += OnBuildQueueCountChanged;
		MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.CBWindowShow += OnFacilityManagementOpened;

		CancelAllBtn.Init();
		CancelAllBtn.OnButtonClick += OnCancelAllBtnClicked;
		CancelAllBtn.SetDescriptor(ExtString.Translate("uibuildqueue.cancelall.btn"));
		CancelAllBtn.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconDestroy"));
		// The button is enabled only while the queue has entries; OnBuildQueueCountChanged applies
		// the same rule later.
		if (MF.Core.GM.ConstructionMgr.EntitiesToBeBuild.Count == 0)
		{
			CancelAllBtn.SetEnabled(false);
			return;
		}
		CancelAllBtn.SetEnabled(true);
	}

	private void OnPanelShow(UIWindowPanel obj)
	{
		MF.Core.GM.UIMgr.RegisterEscapeWindow(SectionPanel);
	}

	private void OnPanelHide(UIWindowPanel obj)
	{
		MF.Core.GM.UIMgr.UnregisterEscapeWindow(SectionPanel);
	}

	private void OnDestroy()
	{
		MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged -= OnBuildQueueCountChanged;

		// Each link in the chain is tested, so the unsubscribe is skipped if any part of the HUD
		// is already gone.
		if (MF.Core.GM.UIMgr != null && MF.Core.GM.UIMgr.GameHUD != null && MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement != null)
		{
			MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.CBWindowShow -= OnFacilityManagementOpened;
		}

		if (SectionPanel != null)
		{
			// Unregisters here as well, so a panel destroyed while it is shown does not stay in
			// the escape window list.
			MF.Core.GM.UIMgr.UnregisterEscapeWindow(SectionPanel);
			SectionPanel.CBWindowShow -= OnPanelShow;
			SectionPanel.CBWindowHide -= OnPanelHide;
		}
	}

	private void BuildContent()
	{
		// The count is read once here; after that only OnBuildQueueCountChanged keeps the label
		// current.
		QueueCountLabel.text = ExtString.Translate("uibuildqueue.queuecount.label", MF.Core.GM.ConstructionMgr.EntitiesToBeBuild.Count);
		_buildQueueList = SectionPanel.AddSection<UISectionBuildQueue>(string.Empty, string.Empty);
	}

	private void BuildFilterToggles()
	{
		_filterToggles = new List<UISectionItemToggle>();
		// Clears the container first, so calling this again does not add duplicate toggles.
		GenUtil.DestroyChildren(FilterToggleContainer.transform);
		var catTypes = MF.Core.GM.DB.FindAllOfType<GDUIStructCat>();
		foreach (var catType in catTypes)
		{
			// Categories flagged debug_only get no toggle, so their structures can never be named
			// in the filter list.
			if (catType.GetPropertyValue<bool>("debug_only"))
			{
				continue;
			}
			var go = GameObject.Instantiate(FilterTogglePrefab, FilterToggleContainer.transform);
			var control = go.GetComponent<UISectionItemToggle>();
			// The category Name stored here is the value that goes into the filter list.
			control.CustomData = catType.Name;
			control.transform.Find("Icon").GetComponent<Image>().sprite = catType.SpriteIcon;
			// Every toggle starts checked, which means every category is shown at first; isOn is
			// set before the handler is attached.
			control.toggle.isOn = true;
			control.OnValueChanged += OnToggleValueChanged;
			control.TooltipData.Type = ToolTipType.WordWrap;
			control.TooltipData.Text = catType.DisplayName;
			control.Init();
			_filterToggles.Add(control);
		}
	}

	private void OnToggleValueChanged(UISectionItemToggle toggle)
	{
		// Collects the names of the checked toggles. For example, with categories A, B and C where
		// only B is unchecked, the list is [A, C]. If every toggle is off, the list is empty.
		var allowedCats = _filterToggles.Where((t) => { return t.toggle.isOn; }).Select((t) => { return t.CustomData; }).ToList();
		_buildQueueList.SetStructureCategoryFilters(allowedCats);
	}

	private void OnBuildQueueCountChanged(int count)
	{
		// Count changes are ignored outside GameWorld mode, so the label and button keep their
		// last values there.
		if (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
		{
			return;
		}
		// Reads the live queue size rather than the count argument.
		var buildCount = MF.Core.GM.ConstructionMgr.EntitiesToBeBuild.Count;
		QueueCountLabel.text = ExtString.Translate("uibuildqueue.queuecount.label", buildCount);
		if (buildCount == 0)
		{
			CancelAllBtn.SetEnabled(false);
			return;
		}
		CancelAllBtn.SetEnabled(true);
	}

    private void OnCancelAllBtnClicked(UISectionItemButton obj)
    {
        MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("uibuildqueue.cancelall.notice"), UIWinOKCancel.EWinOkCancelMode.OKCancel).CBOkButtonClicked = (UIWinOKCancel okBtn) =>
		{
			// Loops over a copy, because enumerating the live list would throw if Deconstruct or
			// Destroy changed the queue during the loop.
			var curList = new List<CBuildable>(MF.Core.GM.ConstructionMgr.EntitiesToBeBuild);
			foreach (var buildable in curList)
			{
				// Entries without a parent entity are skipped, since the parent is what gets
				// destroyed.
				if (buildable.ParentAsEntity == null)
				{
					continue;
				}
				// Entries that are already done are left standing.
				if (buildable.IsDoneWork())
				{
					continue;
				}
				buildable.Deconstruct();
				buildable.ParentAsEntity.Destroy();
			}
			// The panel hides only after OK; choosing Cancel in the dialog leaves it open.
			this.SectionPanel.Hide();
		};
    }

    void OnFacilityManagementOpened(UIWindowPanel obj)
	{
		SectionPanel.Hide();
	}
}
