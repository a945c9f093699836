/*
 * Builds a story's graph. PopulateNodes wraps each story node in a StoryTreeNode and puts the node
 * with id "root" first. BuildEdges then links each node to the nodes its choices, redirects and
 * action results name, resolving those ids against _nodes, so the nodes must already be filled. An
 * id that names no node, or names the end marker, gives no edge, and a target named twice by one
 * node gives one edge.
 */
using System.Collections.Generic;

/// <summary>
/// The graph of a story's nodes: an edge goes from a node to each node it can lead to (its choices,
/// its redirects and the results of its action choices). The story's start node is the first root.
/// </summary>
public class StoryGraph : MF.Core.TreeGraph.TreeGraph
{
    private const string StartNodeId = "root";
    private const string EndStoryNodeId = "--end";

    private GDStory _story;

    public StoryGraph(GDStory story)
    {
        _story = story;
    }

    protected override void PopulateNodes()
    {
        base.PopulateNodes();

        // With no story or no node list, the graph keeps only what the base class populated.
        if (_story == null || _story.Nodes == null)
        {
            return;
        }

        CStoryNode startNode = _story.FindNode(StartNodeId);
        if (startNode != null)
        {
            _nodes.Add(new StoryTreeNode(startNode));
        }

        // The start node is skipped by reference so it is not added twice. With no "root" node,
        // all nodes keep story order.
        foreach (CStoryNode node in _story.Nodes)
        {
            if (node != startNode)
            {
                _nodes.Add(new StoryTreeNode(node));
            }
        }
    }

    protected override void BuildEdges()
    {
        base.BuildEdges();

        foreach (MF.Core.TreeGraph.TreeNode treeNode in _nodes)
        {
            StoryTreeNode node = treeNode as StoryTreeNode;
            foreach (string targetId in TargetNodeIds(node.StoryNode))
            {
                // A target id that matches no node is dropped silently, so a misspelt id just
                // leaves the node without that edge.
                StoryTreeNode target = FindNode(targetId);
                if (target == null)
                {
                    continue;
                }

                // Each edge goes into three lists (the graph's _edges, the source's OutEdges and
                // the target's InEdges), and they must be kept in step.
                MF.Core.TreeGraph.TreeEdge edge = new MF.Core.TreeGraph.TreeEdge(node, target);
                _edges.Add(edge);
                node.OutEdges.Add(edge);
                target.InEdges.Add(edge);
            }
        }
    }

    /// <summary>
    /// This is a linear search that returns the first match, so if two story nodes share an id,
    /// every edge goes to the earlier one.
    /// </summary>
    private StoryTreeNode FindNode(string nodeId)
    {
        foreach (MF.Core.TreeGraph.TreeNode treeNode in _nodes)
        {
            StoryTreeNode node = treeNode as StoryTreeNode;
            if (node.StoryNode.NodeId == nodeId)
            {
                return node;
            }
        }
        return null;
    }

    /// <summary>
    /// Ids of the nodes a story node leads to, each once, in the order choices, redirects, action results.
    /// </summary>
    private List<string> TargetNodeIds(CStoryNode storyNode)
    {
        List<string> ids = new List<string>();

        if (storyNode.Choices != null)
        {
            foreach (StoryChoice choice in storyNode.Choices)
            {
                AddTargetId(ids, choice.ToNodeId);
            }
        }

        if (storyNode.Redirects != null)
        {
            foreach (StoryRedirect redirect in storyNode.Redirects)
            {
                AddTargetId(ids, redirect.ToNodeId);
            }
        }

        if (storyNode.ActionChoices != null)
        {
            foreach (StoryActionChoice actionChoice in storyNode.ActionChoices)
            {
                AddTargetId(ids, actionChoice.CriticalSuccessNodeId);
                AddTargetId(ids, actionChoice.SuccessNodeId);
                AddTargetId(ids, actionChoice.FailNodeId);
                AddTargetId(ids, actionChoice.CriticalFailNodeId);
            }
        }

        return ids;
    }

    private void AddTargetId(List<string> ids, string nodeId)
    {
        // The end check lowercases the id, so "--END" is skipped too, but the duplicate check
        // compares ids as written. For example, choices to "a" and "a" plus a redirect to "a" give
        // one id.
        if (string.IsNullOrEmpty(nodeId) || nodeId.ToLower() == EndStoryNodeId || ids.Contains(nodeId))
        {
            return;
        }
        ids.Add(nodeId);
    }
}
