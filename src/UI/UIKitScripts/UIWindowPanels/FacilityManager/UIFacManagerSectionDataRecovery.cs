/*
 * Drives the research window. On show it subscribes to research and currency events, lays out
 * every research item without a group id as a left-to-right tree, preselects the active research
 * and opens the "res_tech" section. Clicking a node selects it and fills the side info, and the
 * set-active button buys it through the research manager. Each section toggle shows a badge with
 * the number of research items available in that section. Currency changes only raise a flag, and
 * a polling routine recounts every 1.1 seconds only when that flag is set. Hide removes the
 * handlers and stops the routine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MF.Core;
using UnityEngine.UI.Extensions;

public class UIFacManagerSectionDataRecovery : UIWindowPanel
{
	[Header("Section Data")]
	public ToggleGroup SectionTogglesGroup;

	public SectionToggleToContent[] SectionToggleContents;

	[Header("Technology Tree")]
	public GameObject ResearchItemTemplate;

	public GameObject ScrollRectContent;

	public GameObject TreeContentArea;

	public UILineRenderer LineRenderer;

	[Header("Tree Item Spacing")]
	public float PaddingLeft = 10f;

	public float PaddingTop = 10f;

	public float ItemSpacingHorizontal = 10f;
    
	public float ItemSpacingVertical = 10f;

    [Header("Technology Side Info")]
	public UISectionPanelGeneric SideInfoContainer;

	private TreeNodeModel _treeModelRoot;

	private List<TreeNodeModel> _rootTreeNodes;

	private List<UIResearchItemNode> _researchItems;

	private UIResearchItemNode _selectedResearch;

	private UISectionResearchItemInfo _sideInfoSection;

	private YieldRoutine _updateRoutine;

	private bool _currencyChangedFlag;

	public override void Show()
	{
		base.Show();
		_researchItems = new List<UIResearchItemNode>();
		// These three subscriptions are removed in Hide, which keeps handlers from piling up
		// across openings.
		MF.Core.GM.ResearchMgr.OnResearchPerformed += OnResearchPerformed;
		MF.Core.GM.ResearchMgr.OnResearchComplete += OnResearchCompleted;
		MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged += OnCurrencyAmountsChanged;
		// The tree is rebuilt from scratch on every Show, so the node list, node objects and line
		// points from the last opening are dropped first.
		Clear();
		if (_updateRoutine == null)
		{
			_updateRoutine = new YieldRoutine(UpdateRoutine(), false);
		}
		ResearchItemTemplate.SetActive(false);
		InitResearchItems();
		// Reselects the research that is already in progress, matching it by reference against the
		// freshly built nodes.
		if (Singleton<GameManager>.Instance.ResearchMgr.ActiveResearch != null)
		{
			foreach (UIResearchItemNode researchItem in _researchItems)
			{
				if (researchItem.ResearchItem == Singleton<GameManager>.Instance.ResearchMgr.ActiveResearch)
				{
					_selectedResearch = researchItem;
					_selectedResearch.SetSelected(true);
					break;
				}
			}
		}
		// The side info section is created only once and then reused by later openings.
		if (_sideInfoSection == null)
		{
			SideInfoContainer.Init();
			_sideInfoSection = SideInfoContainer.AddSection<UISectionResearchItemInfo>(string.Empty, string.Empty, null, "UI/UISectionV2");
		}
		UpdateAvailableResearchCounts();
		HideSections();
		ShowSection("res_tech");
        MF.Core.GM.UIMgr.SpawnTipPopup("poptip_researchwin");
    }

	private IEnumerator UpdateRoutine()
	{
		while (true)
		{
			yield return new YTWaitForSeconds(1.1f, false);
			// Currency events can fire many times in one interval; the flag collapses them into at
			// most one recount per 1.1-second tick.
			if (_currencyChangedFlag)
			{
				_currencyChangedFlag = false;
				UpdateAvailableResearchCounts();
			}
		}
	}

	private void HideSections()
	{
		SectionToggleToContent[] sectionToggleContents = SectionToggleContents;
		foreach (SectionToggleToContent sectionToggleToContent in sectionToggleContents)
		{
			sectionToggleToContent.WinPanel.Hide();
		}
	}

	private void ShowSection(string sectionID)
	{
		SectionToggleToContent[] sectionToggleContents = SectionToggleContents;
		foreach (SectionToggleToContent sectionToggleToContent in sectionToggleContents)
		{
			// Exactly the section whose Id matches is shown and its toggle is turned on; every
			// other section is hidden, and an unknown id hides them all.
			if (sectionToggleToContent.Id == sectionID)
			{
				sectionToggleToContent.WinPanel.Show();
				sectionToggleToContent.WinPanel.gameObject.SetActive(true);
				sectionToggleToContent.Toggle.isOn = true;
			}
			else
			{
				sectionToggleToContent.WinPanel.Hide();
			}
		}
	}

	public void OnSectionToggleChanged(bool value)
	{
		// Every toggle in the group calls this, including the one being switched off, so the
		// group's currently active toggle is read instead of the value argument; when none is on,
		// nothing changes.
		Toggle toggle = SectionTogglesGroup.ActiveToggles().FirstOrDefault();
		if (toggle == null)
		{
			return;
		}
		SectionToggleToContent[] sectionToggleContents = SectionToggleContents;
		foreach (SectionToggleToContent sectionToggleToContent in sectionToggleContents)
		{
			// Toggles are matched to sections by GameObject name, so two toggles with the same
			// name would show both sections.
			if (sectionToggleToContent.Toggle.gameObject.name == toggle.gameObject.name)
			{
				sectionToggleToContent.WinPanel.Show();
				sectionToggleToContent.WinPanel.gameObject.SetActive(true);
			}
			else
			{
				sectionToggleToContent.WinPanel.Hide();
			}
		}
	}

	public override void Hide()
	{
		base.Hide();
		Singleton<GameManager>.Instance.ResearchMgr.OnResearchPerformed -= OnResearchPerformed;
		Singleton<GameManager>.Instance.ResearchMgr.OnResearchComplete -= OnResearchCompleted;
		MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged -= OnCurrencyAmountsChanged;
		if (_updateRoutine != null)
		{
			_updateRoutine.Cancel();
			_updateRoutine = null;
		}
	}

	private void Clear()
	{
		_researchItems.Clear();
		GenUtil.DestroyChildren(TreeContentArea.transform);
		LineRenderer.Points = new Vector2[0];
	}

	public void OnResearchItemClicked(UIResearchItemNode resItem)
	{
		foreach (UIResearchItemNode researchItem in _researchItems)
		{
			if (researchItem == resItem)
			{
				researchItem.SetSelected(true);
			}
			else
			{
				researchItem.SetSelected(false);
			}
		}
		_selectedResearch = resItem;
		_sideInfoSection.SetResearchProject(_selectedResearch.ResearchItem);
	}

	public void OnSetActiveResearchClicked()
	{
		Singleton<GameManager>.Instance.ResearchMgr.PurchaseResearch(_selectedResearch.ResearchItem);
	}

	private void OnResearchPerformed(GDResearch research)
	{
		if (_selectedResearch != null && research == _selectedResearch.ResearchItem)
		{
			_sideInfoSection.UpdateResearchProgess();
		}
	}

	private void OnResearchCompleted(GDResearch research)
	{
		// A completed project clears the selection, so the set-active button has no selected item
		// until another node is clicked.
		if (_selectedResearch != null)
		{
			_selectedResearch = null;
		}
		_sideInfoSection.SetResearchComplete();
		UpdateAvailableResearchCounts();
	}

	private void OnCurrencyAmountsChanged(GDCurrency currency)
	{
		_currencyChangedFlag = true;
	}

	private void UpdateAvailableResearchCounts()
	{
		SectionToggleToContent[] sectionToggleContents = SectionToggleContents;
		foreach (SectionToggleToContent sectionToggleToContent in sectionToggleContents)
		{
			List<GDResearch> list = new List<GDResearch>();
			// Sections that hold research groups count only items from groups whose required
			// research is complete; any other section counts the ungrouped research shown in the
			// tree.
			if (sectionToggleToContent.WinPanel is UIWinPanelResearchSection)
			{
				UIWinPanelResearchSection uIWinPanelResearchSection = sectionToggleToContent.WinPanel as UIWinPanelResearchSection;
				if (uIWinPanelResearchSection != null && uIWinPanelResearchSection.ResearchGroups != null)
				{
					list.AddRange(uIWinPanelResearchSection.ResearchGroups.Where((GDUIResearchGroup rg) => rg.RequiredResearchComplete()).SelectMany((GDUIResearchGroup rg) => rg.ResearchItems));
				}
			}
			else
			{
				list.AddRange(MF.Core.GM.DB.FindAllOfType<GDResearch>().Where((GDResearch r) => string.IsNullOrEmpty(r.ResearchGroupId)));
			}
			int num = 0;
			foreach (GDResearch item in list)
			{
				// The badge counts only items flagged AvailableForResearch. For example, a section
				// with five unlocked items of which two are available shows 2.
				if (item.AvailableForResearch)
				{
					num++;
				}
			}
			UIHUDButton component = sectionToggleToContent.Toggle.gameObject.GetComponent<UIHUDButton>();
			component.SetCounterNum(num);
		}
	}

	private void InitResearchItems()
	{
		// Only research without a group id goes into the tree. Items whose parent id is empty
		// become separate roots, and each root gets its own layout pass.
		List<ITreeNodeItem> list = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDResearch)).Where((GameData r) => string.IsNullOrEmpty(((GDResearch)r).ResearchGroupId)).Cast<ITreeNodeItem>()
			.ToList();
		_rootTreeNodes = new List<TreeNodeModel>();
		List<ITreeNodeItem> list2 = list.Where((ITreeNodeItem p) => string.IsNullOrEmpty(p.ParentId())).ToList();
		foreach (ITreeNodeItem item in list2)
		{
			TreeNodeModel root = new TreeNodeModel(item, null);
			BuildNodeTree(root, list);
			TreeHelpers.CalculateNodePositions(root);
			_rootTreeNodes.Add(root);
		}
		Vector2 vector = BuildTreeVisuals();
		TreeContentArea.GetComponent<RectTransform>().sizeDelta = vector;
		ScrollRectContent.GetComponent<RectTransform>().sizeDelta = vector;
	}

	private void BuildNodeTree(TreeNodeModel root, List<ITreeNodeItem> nodeItems)
	{
		root.Children = GetChildren(nodeItems, root);
	}

	/// <summary>
	/// Builds the subtree recursively by matching each item's ParentId against the parent's Id. The
	/// whole list is scanned at every level, so an item whose parent id matches no item is left out
	/// of every tree.
	/// </summary>
	private List<TreeNodeModel> GetChildren(List<ITreeNodeItem> nodeItems, TreeNodeModel parent)
	{
		List<TreeNodeModel> list = new List<TreeNodeModel>();
		foreach (ITreeNodeItem item in nodeItems.Where((ITreeNodeItem p) => p.ParentId() == parent.Item.Id()))
		{
			TreeNodeModel treeNodeModel = new TreeNodeModel(item, parent);
			treeNodeModel.Children = GetChildren(nodeItems, treeNodeModel);
			list.Add(treeNodeModel);
		}
		return list;
	}

	private Vector2 BuildTreeVisuals()
	{
		// num tracks the widest extent, num2 the height used so far and num3 the vertical offset
		// at which the next root tree starts.
		float num = PaddingLeft;
		float num2 = 0f;
		float num3 = PaddingTop;
		float y = ResearchItemTemplate.GetComponent<RectTransform>().sizeDelta.y;
		for (int i = 0; i < _rootTreeNodes.Count; i++)
		{
			TreeNodeModel node = _rootTreeNodes[i];
			Vector2 vector = BuildTreeNodeVisual(node, null, num3);
			if (vector.x > num)
			{
				num = vector.x;
			}
			if (vector.y > num2)
			{
				num2 = vector.y;
			}
			// Item positions grow more negative going down, so this turns an item's depth into a
			// positive height and starts the next root one spacing lower. With PaddingTop 10, an
			// item at y -70, height 50 and spacing 10, num2 becomes 10+70+50+10 = 140 and num3
			// becomes 150.
			foreach (UIResearchItemNode researchItem in _researchItems)
			{
				if (researchItem.GetComponent<RectTransform>().anchoredPosition.y < num2)
				{
					num2 = PaddingTop + Mathf.Abs(researchItem.GetComponent<RectTransform>().anchoredPosition.y) + y + ItemSpacingVertical;
					num3 = num2 + ItemSpacingVertical;
				}
			}
		}
		return new Vector2(num, num2);
	}

	private Vector2 BuildTreeNodeVisual(TreeNodeModel node, GameObject parentGO, float YOffset)
	{
		GameObject gameObject = null;
		gameObject = Object.Instantiate(ResearchItemTemplate, TreeContentArea.transform, false);
		gameObject.name = "ResearchNode_" + (node.Item as GDResearch).DisplayName;
		UIResearchItemNode component = gameObject.GetComponent<UIResearchItemNode>();
		component.SetData(node.Item as GDResearch);
		RectTransform component2 = gameObject.GetComponent<RectTransform>();
		float x = component2.sizeDelta.x;
		float y = component2.sizeDelta.y;
		// Tree depth (node.Y) sets the column and the sibling row (node.X) sets the downward row.
		// With PaddingLeft 10, width 200 and spacing 10, a node at Y 2 sits at x 10+2*210 = 430;
		// with YOffset 10, height 50 and spacing 10, row 1 sits at y -(10+60) = -70.
		Vector2 vector = new Vector2(PaddingLeft + (float)node.Y * (x + ItemSpacingHorizontal), (0f - (YOffset + (float)node.X * (y + ItemSpacingVertical))));
		component2.anchoredPosition = vector;
		gameObject.SetActive(true);
		_researchItems.Add(component);
		List<Vector2> list = new List<Vector2>(LineRenderer.Points);
		// A parent gets a stub from the middle of its right edge out to half the horizontal gap.
		// With two or more children, a vertical run joins the rows of its first and last child at
		// that same x.
		if (node.Children.Count > 0)
		{
			list.Add(new Vector2(vector.x + x, vector.y - y / 2f));
			list.Add(new Vector2(vector.x + x + ItemSpacingHorizontal / 2f, vector.y - y / 2f));
			if (node.Children.Count > 1)
			{
				list.Add(new Vector2(vector.x + x + ItemSpacingHorizontal / 2f, -(YOffset + (float)node.GetLeftMostChild().X * (y + ItemSpacingVertical) + y / 2f)));
				list.Add(new Vector2(vector.x + x + ItemSpacingHorizontal / 2f, -(YOffset + (float)node.GetRightMostChild().X * (y + ItemSpacingVertical) + y / 2f)));
			}
		}
		// Every child gets a matching stub from its left edge back to half the gap, so it meets
		// its parent's vertical run. Points are always appended in pairs.
		if (node.Parent != null)
		{
			list.Add(new Vector2(vector.x, vector.y - y / 2f));
			list.Add(new Vector2(vector.x - ItemSpacingHorizontal / 2f, vector.y - y / 2f));
		}
		LineRenderer.Points = list.ToArray();
		Vector2 result = vector;
		// The returned x is the node's right edge plus spacing, widened to the furthest
		// descendant; y keeps the node's own negative position unless a child returns a larger
		// value.
		result.x += x + ItemSpacingHorizontal;
		foreach (TreeNodeModel child in node.Children)
		{
			Vector2 vector2 = BuildTreeNodeVisual(child, gameObject, YOffset);
			if (vector2.x > result.x)
			{
				result.x = vector2.x;
			}
			if (vector2.y > result.y)
			{
				result.y = vector2.y;
			}
		}
		return result;
	}
}
