/*
 * Runs the facility manager's colonist panel. On show it sets up the left overview section and the
 * editable facility name, then a routine spawns one card per colonist, sorted by gender and a few
 * frames apart, while counting how many colonists are in each group. Once every card is placed, a
 * second routine refreshes the overview every 1.5 seconds while the panel stays visible. Hide
 * detaches the name callback and destroys the cards, so the next Show loads everything again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MF.Core;

public class UIFacManagerSectionColonists : UIWindowPanel
{
	[Header("Colonist List Data")]
	public GameObject ColonistListContainer;

	public GameObject ColonistItemTemplate;

	public GameObject ActiveCardContainer;

	[Header("Facility Info")]
	public EditLabel FacilityName;

	public UISectionPanelGeneric LeftSection;

	private UISectionCCLeftOverview _leftOverview;

	[Header("Percent Info")]
	public Text HealthPercent;

	public Text HungerPercent;

	public Text FatiguePercent;

	public Text StressPercent;

	[Header("Group Info")]
	public GameObject GroupLabelContainer;

	public GameObject GroupLabelTemplate;

	private Dictionary<GDColonistGroup, int> _groupCounts;

	private bool _initialized;

	private YieldRoutine _infoUpdateRoutine;

	private YieldRoutine _loadColonistRoutine;

	public override void Show()
	{
		base.Show();
		if (_groupCounts == null)
		{
			_groupCounts = new Dictionary<GDColonistGroup, int>();
		}
		if (!_initialized)
		{
			LeftSection.Init();
			_initialized = true;
		}
		LeftSection.Refresh();
		// A new overview section is added on every Show, and UpdateFacilityInfo later reads it
		// through this field, so it must be set before the load routine finishes.
		_leftOverview = LeftSection.AddSection<UISectionCCLeftOverview>(string.Empty, string.Empty, null, "UI/UISectionV2");
		FacilityName.SetDescriptor(Singleton<GameManager>.Instance.GetFacilityData().FacilityName);
		FacilityName.inputField.characterLimit = 18;
		// Paired with the removal in Hide, so opening and closing the panel repeatedly does not
		// stack handlers.
		FacilityName.CBEditComplete += OnFacilityNameEdit;
		// Any load still running from an earlier Show is cancelled first, so two routines never
		// add cards to the same list.
		if (_loadColonistRoutine != null)
		{
			_loadColonistRoutine.Cancel();
			_loadColonistRoutine = null;
		}
		_loadColonistRoutine = new YieldRoutine(LoadColonistRoutine(), true);
        MF.Core.GM.UIMgr.SpawnTipPopup("poptip_colonistmgr");
    }

	public override void Hide()
	{
		base.Hide();
		FacilityName.CBEditComplete -= OnFacilityNameEdit;
		ClearList();
	}

	private IEnumerator LoadColonistRoutine()
	{
		ColonistItemTemplate.SetActive(false);
		ClearList();
		// Group tallies start from zero on each load because every colonist is counted again
		// below.
		_groupCounts.Clear();
		yield return new YTWaitForSeconds(0.3f, true);
		List<GDColonist> colonists = Singleton<GameManager>.Instance.ColonistMgr.Colonists.OrderBy((GDColonist c) => c.Gender).ToList();
		foreach (GDColonist c in colonists)
		{
			GameObject ItemGO = Object.Instantiate(ColonistItemTemplate, ColonistListContainer.transform);
			UICMColonistCard cCard = ItemGO.GetComponent<UICMColonistCard>();
			cCard.gameObject.SetActive(true);
			cCard.SetData(c, this);
			if (c.Group != null)
			{
				if (!_groupCounts.ContainsKey(c.Group))
				{
					_groupCounts.Add(c.Group, 0);
				}
				_groupCounts[c.Group]++;
			}
			// If the panel is hidden mid-load the routine stops, and the periodic info refresh is
			// not started for that load.
			if (!Visible)
			{
				yield break;
			}
			yield return new YTWaitForSeconds(0.05f, true);
		}
		LoadFacilityInfo();
	}

	private void LoadFacilityInfo()
	{
		if (_infoUpdateRoutine != null)
		{
			_infoUpdateRoutine.Cancel();
			_infoUpdateRoutine = null;
		}
		_infoUpdateRoutine = new YieldRoutine(UpdateInfoRoutine(), false);
	}

	private IEnumerator UpdateInfoRoutine()
	{
		// Ends once the panel is no longer Visible, so the overview is refreshed every 1.5 seconds
		// only while it can be seen.
		while (Visible)
		{
			UpdateFacilityInfo();
			yield return new YTWaitForSeconds(1.5f, true);
		}
	}

	private void UpdateFacilityInfo()
	{
		_leftOverview.UpdateFacilityInfo();
	}

	private void ClearList()
	{
		// The template is a child of the list container, so it is detached first to keep
		// DestroyChildren from destroying it, and then put back.
		ColonistItemTemplate.transform.SetParent(null);
		GenUtil.DestroyChildren(ColonistListContainer.transform);
		GenUtil.DestroyChildren(ActiveCardContainer.transform);
		ColonistItemTemplate.transform.SetParent(ColonistListContainer.transform);
	}

	private void OnFacilityNameEdit(EditLabel edit, string text)
	{
		Singleton<GameManager>.Instance.GetFacilityData().FacilityName = text;
	}
}
