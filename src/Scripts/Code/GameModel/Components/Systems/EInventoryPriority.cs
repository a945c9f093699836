/// <summary>
/// How eagerly haulers fill a storage inventory (NONE: never a drop-off target, e.g. items lying on the floor).
/// </summary>
public enum EInventoryPriority
{
    NONE,
    LOW,
    NORMAL,
    HIGH
}
