/*
 * Builds a story editor window by adding mod, story and selected-node sections to a tabbed left
 * panel, with mod selection feeding the story list. Picking a story loads its root instance into a
 * StoryGraph. It then clears the graph container and recursively instantiates one node widget per
 * tree node, placed by depth and local offset. Parent-child links are gathered as point pairs and
 * given to the line renderer in one array. Clicking a widget shows its story node in the
 * selected-node section.
 */
using MF.Core;
using MF.Core.TreeGraph;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UIWinStoryEditor : UIWindowPanel
{

    public UISectionPanelTabbed LeftContentSection;

    public GameObject StoryNodeItemPrefab;

    public GameObject GraphContainer;

    public UILineRenderer LineRenderer;

    private UISectionSelectedStoryNode _selectedStorySection;

    private UIStoryNode _selectedStoryNode;

    [Header("Positioning")]
    public Vector2 NodeSpacing = Vector2.zero;

    public Vector2 GraphPaddingLeft = Vector2.zero;

    private void Start() {
        Show();
    }

    public override void Show() {
        base.Show();
        SetHeaderText("Story Editor");
        LeftContentSection.Init();
        var tabContent = LeftContentSection.GetOrAddTabGroup("tab_story_editor_main");
        var secModSelect = tabContent.TabContent.AddSection<UISectionModSelect>("Mod Select", string.Empty, null, "UI/UISectionV2");
        var secStorySelect = tabContent.TabContent.AddSection<UISectionStorySelect>("Stories", string.Empty, null, "UI/UISectionV2");
        secStorySelect.CBStorySelected += OnStorySelected;
        secModSelect.CBModSelectionChange += secStorySelect.ShowStoriesOf;
        _selectedStorySection = tabContent.TabContent.AddSection<UISectionSelectedStoryNode>("Selected Node", string.Empty, null, "UI/UISectionV2");
    }

    private void OnStorySelected(GDStory story) {
        // The story is looked up again by name through the database; a result that is not a
        // GDStory becomes null through the `as` cast.
        var rootStoryInstance = GM.DB.GetInstanceOf(story.Name, 0, false) as GDStory;
        this.LoadGraph(rootStoryInstance);
    }

    private void LoadGraph(GDStory story) {
        var graph = new StoryGraph(story);
        graph.Initialize();
        Debug.Log("Loaded Story Nodes: " + graph.Nodes.Count);
        // Instances copy this inactive state, so each widget stays hidden until its data is set in
        // DrawNode.
        StoryNodeItemPrefab.SetActive(false);
        // Detaching the line renderer keeps DestroyChildren from removing it; it is then
        // reparented at the origin so its points share the container's space.
        LineRenderer.transform.SetParent(null);
        GenUtil.DestroyChildren(GraphContainer.transform);
        LineRenderer.transform.SetParent(GraphContainer.transform);
        LineRenderer.transform.localPosition = Vector3.zero;

        this.DrawGraph(graph, 0, 0);
    }

    private void DrawGraph(TreeGraph graph, float startY, float startX) {
        List<Vector2> LinePoints = new List<Vector2>();
        // Nodes[0] is treated as the root, and an empty node list throws here.
        this.DrawNode(graph.Nodes[0], null, ref LinePoints);
        LineRenderer.Points = LinePoints.ToArray();
    }
    private void DrawNode(TreeNode node, UIStoryNode nodeElementParent, ref List<Vector2> LinePoints) {
        var nodeInstanceObj = GameObject.Instantiate(StoryNodeItemPrefab, GraphContainer.transform);
        var nodeInstanceRectTransform = nodeInstanceObj.GetComponent<RectTransform>();
        var nodeInstancePosition = this.CalculateNodePosition(node, nodeInstanceRectTransform.sizeDelta);
        nodeInstanceRectTransform.anchoredPosition = new Vector3(nodeInstancePosition.x, nodeInstancePosition.y, 0);
        var nodeElement = nodeInstanceObj.GetComponent<UIStoryNode>();
        nodeElement.SetNodeData(node as StoryTreeNode);
        nodeElement.CBClicked += OnNodeClicked;
        nodeInstanceObj.SetActive(true);
        if (nodeElementParent != null) {
            RectTransform parentRectTransform = nodeElementParent.GetComponent<RectTransform>();

            // Both ends are offset by half the child's size to reach a centre. For example, with
            // size 100x50 and the parent at (20,-10), the start is (70,-35).
            var startPoint = new Vector2(parentRectTransform.anchoredPosition.x + (nodeInstanceRectTransform.sizeDelta.x / 2), parentRectTransform.anchoredPosition.y - (nodeInstanceRectTransform.sizeDelta.y / 2));
            var endPoint = new Vector2(nodeInstancePosition.x + (nodeInstanceRectTransform.sizeDelta.x / 2), nodeInstancePosition.y - (nodeInstanceRectTransform.sizeDelta.y / 2));

            // Points are stored as consecutive start/end pairs, one pair per parent-child edge.
            LinePoints.Add(startPoint);
            LinePoints.Add(endPoint);
        }


        foreach(TreeNode childNode in node.ChildNodes) {
            this.DrawNode(childNode, nodeElement, ref LinePoints);
        }
    }

    private Vector2 CalculateNodePosition(TreeNode node, Vector2 nodeSize) {
        Vector2 p = Vector2.zero;
        // For example, with padding x 10, offset 2, width 100 and spacing x 20, x is 10 + 2*120 =
        // 250.
        p.x = this.GraphPaddingLeft.x + (node.LocalPositionOffset * (nodeSize.x + this.NodeSpacing.x) );

        // Rows go downward by depth, and only non-root nodes add vertical spacing per level. For
        // example, with padding y 5, height 50, spacing y 10 and depth 2, y is -5 - 100 - 20 =
        // -125.
        if (node.Parent == null) {
            p.y = -this.GraphPaddingLeft.y + (-nodeSize.y * node.Depth);
        } else {
            p.y = -this.GraphPaddingLeft.y + (-nodeSize.y * node.Depth) + (node.Depth*-this.NodeSpacing.y);
        }

        return p;
    }

    private void OnNodeClicked(UIStoryNode node) {
        // Only the previous widget is deselected here before the new one replaces it.
        if (this._selectedStoryNode != null) {
            _selectedStoryNode.SetSelected(false);
        }
        this._selectedStoryNode = node;
        this._selectedStorySection.SetData(node.StoryNode);
    }
}
