/// <summary>
/// Something that can be rolled from a loot list, weighted by its probability.
/// </summary>
public interface ILootable
{
    float Probability();
}
