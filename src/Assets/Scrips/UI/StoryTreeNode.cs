/// <summary>
/// A story node in a StoryGraph.
/// </summary>
public class StoryTreeNode : MF.Core.TreeGraph.TreeNode
{
    public StoryTreeNode(CStoryNode storyNode)
    {
        StoryNode = storyNode;
    }

    public CStoryNode StoryNode { get; private set; }
}
