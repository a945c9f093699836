/*
 * Builds a research tree graph and draws it into a UI container once the game manager is ready.
 * LoadGraph initializes a ResearchTreeGraph, clears old node objects and hands the graph to
 * DrawGraph. DrawNode walks the tree depth-first from the first node and places one activated copy
 * of NodePrefab per node. DrawEdges then adds two points per edge to the line renderer. Both use
 * CalculateNodePosition with a unit node size, so line ends land on the node positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;
using MF.Core.TreeGraph;
using System.Linq;

public class UIWinResearchGraphTest : UIWindowPanel
{
    public GameObject NodeContainer;
    public GameObject NodePrefab;

    public UILineRenderer LineRenderer;

    [Header("Positioning")]
    public Vector2 NodeSpacing = Vector2.zero;
    public Vector2 GraphPaddingLeft = Vector2.zero;


    private void Start()
    {
        // If the game manager is already initialized the graph loads at once; otherwise loading
        // waits for the CBInitialized callback.
        if (!MF.Core.GM.GameMgr.Initialized)
        {
            MF.Core.GM.GameMgr.CBInitialized += OnGameInitialized;
        }
        else
        {
            LoadGraph();
        }
    }

    void OnGameInitialized(GameManager obj)
    {
        LoadGraph();
    }

    void LoadGraph()
    {
        TreeGraph graph = new ResearchTreeGraph();
        graph.Initialize();

        Debug.Log("Loaded Story Nodes: "+ graph.Nodes.Count);
        Debug.Log("Edges Built: " + graph.Edges.Count);
        // The template is kept inactive; DrawNode activates each copy it makes.
        NodePrefab.SetActive(false);
        

        // The line renderer is detached before DestroyChildren so it is not destroyed with the old
        // nodes, then reattached at the container origin.
        LineRenderer.transform.SetParent(null);
        GenUtil.DestroyChildren(NodeContainer.transform);
        LineRenderer.transform.SetParent(NodeContainer.transform);
        LineRenderer.transform.localPosition = Vector3.zero;

        DrawGraph(graph, 0, 0);
    }


    void DrawGraph(TreeGraph graph, float startY, float startX)
    {
        List<Vector2> linePoints = new List<Vector2>();

        // The first entry of graph.Nodes is drawn as the root, so the graph needs at least one
        // node.
        DrawNode(graph.Nodes[0], null, ref linePoints);

        DrawEdges(graph, ref linePoints);

        LineRenderer.Points = linePoints.ToArray();
    }

    void DrawEdges(TreeGraph graph, ref List<Vector2> LinePoints)
    {
        foreach (var edge in graph.Edges)
        {
            // Each edge adds two consecutive points, its in-node position and then its out-node
            // position.
            Vector2 pos = CalculateNodePosition(edge.InNode, Vector2.one);
            Vector2 pos2 = CalculateNodePosition(edge.OutNode, Vector2.one);

            LinePoints.Add(pos);
            LinePoints.Add(pos2);
        }
    }

    void DrawNode(TreeNode node, GameObject nodeElementParent, ref List<Vector2> LinePoints)
    {
        ResearchTreeNode gdNode = node as ResearchTreeNode;

        // Every node is parented to NodeContainer; nodeElementParent is passed down the recursion
        // but not used for parenting.
        GameObject nodeObj = Instantiate(NodePrefab, NodeContainer.transform);
        nodeObj.SetActive(true);

        UISectionItemButton btn = nodeObj.GetComponent<UISectionItemButton>();
        btn.Init();

        if (gdNode.ResearchData != null)
        {
            btn.SetIcon(gdNode.ResearchData.SpriteIcon);
        }

        RectTransform rect = nodeObj.GetComponent<RectTransform>();
        Vector2 pos = CalculateNodePosition(node, Vector3.one);
        rect.anchoredPosition = new Vector3(pos.x, pos.y, 0);


        foreach (var n in node.ChildNodes)
        {
            DrawNode(n, nodeObj, ref LinePoints);
        }
    }

    /// <summary>
    /// Worked example: NodeSpacing (100,50), GraphPaddingLeft (20,10), size (1,1), depth 2, offset
    /// 3 gives y = 10 + 3*51 = 163 and x = -20 + 2 + 200 = 182. A node with no parent gets no
    /// spacing term.
    /// </summary>
    Vector2 CalculateNodePosition(TreeNode node, Vector2 nodeSize)
    {
        Vector2 pos = Vector2.zero;

        pos.y = GraphPaddingLeft.y + node.LocalPositionOffset * (nodeSize.y + NodeSpacing.y);

        if (node.Parent == null)
        {
            pos.x = -GraphPaddingLeft.x + nodeSize.x * node.Depth;
        }
        else
        {
            pos.x = -GraphPaddingLeft.x + nodeSize.x * node.Depth + node.Depth * NodeSpacing.x;
        }

        return pos;
    }
}
