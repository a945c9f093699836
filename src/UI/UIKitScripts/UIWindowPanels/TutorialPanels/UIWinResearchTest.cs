/*
 * Test panel that draws the full research tree once the game manager has initialised. It takes the
 * first research item with no parent id as the root, builds child lists by matching parent ids,
 * lets TreeHelpers assign grid positions, and then creates one label object per node and one line
 * per parent-child link. The "rsch_rootdummy" item is kept in the model but gets no object and no
 * lines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MF.Core;

public class UIWinResearchTest : UIWindowPanel, IGameInitNotifier
{
	public GameObject ResearchItemTemplate;

	public GameObject ContentArea;

	public global::UnityEngine.UI.Extensions.UILineRenderer LineRenderer;

	private TreeNodeModel _treeModelRoot;

	public void OnGameManagerInit(GameManager gm)
	{
		ResearchItemTemplate.SetActive(false);
		List<ITreeNodeItem> source = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDResearch)).Cast<ITreeNodeItem>().ToList();
		// First throws when no item has an empty parent id; items outside the root's subtree are
		// left out.
		ITreeNodeItem model = source.First((ITreeNodeItem p) => string.IsNullOrEmpty(p.ParentId()));
		_treeModelRoot = new TreeNodeModel(model, null);
		BuildNodeTree(source);
		TreeHelpers.CalculateNodePositions(_treeModelRoot);
		BuildTreeNodeVisual(_treeModelRoot, null);
	}

	private void BuildNodeTree(List<ITreeNodeItem> nodeItems)
	{
		_treeModelRoot.Children = GetChildren(nodeItems, _treeModelRoot);
	}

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

	private void BuildTreeNodeVisual(TreeNodeModel node, GameObject parentGO)
	{
		GameObject gameObject = null;
		if (node.Item.Id() != "rsch_rootdummy")
		{
			gameObject = Object.Instantiate(ResearchItemTemplate, ContentArea.transform, false);
			gameObject.transform.GetChild(0).GetComponent<Text>().text = (node.Item as GDResearch).DisplayName;
			// Depth (Y) picks a 250-wide column shifted one left so the dummy root's level is not
			// drawn; the row (X) steps down by 60. Y 3, X 2 is placed at (500, -120).
			gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2((node.Y - 1) * 250, (float)(-node.X) * 60f);
			gameObject.SetActive(true);
		}
		// Children of the dummy root get no line, and parentGO is null for them anyway because the
		// dummy has no object; each other link runs from the child's left-middle to the parent's
		// right-middle.
		if (parentGO != null && node.Parent != null && node.Parent.Item.Id() != "rsch_rootdummy")
		{
			List<Vector2> list = new List<Vector2>(LineRenderer.Points);
			RectTransform component = gameObject.GetComponent<RectTransform>();
			RectTransform component2 = parentGO.GetComponent<RectTransform>();
			list.Add(new Vector2(component.anchoredPosition.x, component.anchoredPosition.y - component.sizeDelta.y / 2f));
			list.Add(new Vector2(component2.anchoredPosition.x + component2.sizeDelta.x, component2.anchoredPosition.y - component2.sizeDelta.y / 2f));
			LineRenderer.Points = list.ToArray();
		}
		foreach (TreeNodeModel child in node.Children)
		{
			BuildTreeNodeVisual(child, gameObject);
		}
	}
}
