/// <summary>
/// A component told when its GameObject is taken from or returned to a PrefabObjectPool.
/// </summary>
public interface IPoolObject
{
    void OnBecomeActive();
    void OnReturnedToPool();
}
