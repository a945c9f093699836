/// <summary>
/// A component on an entity's GameObject told when SelectionManager selects that entity.
/// </summary>
public interface IOnSelected
{
    void OnSelected(GameEntity entity);
}

/// <summary>
/// A component on an entity's GameObject told when SelectionManager deselects that entity.
/// </summary>
public interface IOnDeSelected
{
    void OnDeSelected();
}
