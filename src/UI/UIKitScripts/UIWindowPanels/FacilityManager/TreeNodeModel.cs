using System.Collections.Generic;

/// <summary>
/// A node of a tree of ITreeNodeItems, positioned by TreeHelpers.CalculateNodePositions:
/// Y is the node's depth (0 for the root) and X its place across the tree (siblings one unit apart at least,
/// parents centered over their children).
/// </summary>
public class TreeNodeModel
{
    public TreeNodeModel(ITreeNodeItem item, TreeNodeModel parent)
    {
        Item = item;
        Parent = parent;
        Children = new List<TreeNodeModel>();
    }

    public ITreeNodeItem Item { get; private set; }

    public TreeNodeModel Parent { get; private set; }

    public List<TreeNodeModel> Children { get; set; }

    public float X { get; set; }

    public int Y { get; set; }

    public TreeNodeModel GetLeftMostChild()
    {
        if (Children == null || Children.Count == 0)
        {
            return null;
        }
        return Children[0];
    }

    public TreeNodeModel GetRightMostChild()
    {
        if (Children == null || Children.Count == 0)
        {
            return null;
        }
        return Children[Children.Count - 1];
    }
}
