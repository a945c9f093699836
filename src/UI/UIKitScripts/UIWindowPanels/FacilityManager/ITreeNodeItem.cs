/// <summary>
/// Data that forms a tree through parent ids (a node's parent is the item whose Id is its ParentId).
/// </summary>
public interface ITreeNodeItem
{
    /// <summary>
    /// The value other items give as their ParentId.
    /// </summary>
    string Id();

    string ParentId();
}
