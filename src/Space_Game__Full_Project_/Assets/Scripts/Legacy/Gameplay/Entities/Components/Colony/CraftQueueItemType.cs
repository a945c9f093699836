/// <summary>
/// How a craft queue item repeats: craft X items, keep crafting while the stock is below the target, or craft
/// X more whenever the stock is below the target.
/// </summary>
public enum CraftQueueItemType
{
    CraftX,
    CraftIfBelow,
    CraftIfBelowX
}
