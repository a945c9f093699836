/// <summary>
/// Describes an object attached to an entity's attach point (CPrefabAttachment keeps one; no member of it is read).
/// </summary>
public class EntityAttachment
{
}
