using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of a prefab: Get takes a returned instance (or makes a new one), Return deactivates it
/// for later use, Destroy destroys it.
/// </summary>
public class PrefabObjectPool
{
    private GameObject _prefab;
    private Stack<GameObject> _pooled;

    public PrefabObjectPool(GameObject prefab)
    {
        _prefab = prefab;
        _pooled = new Stack<GameObject>();
    }

    public GameObject Get()
    {
        GameObject go = null;
        while (go == null && _pooled.Count > 0)
        {
            // pooled objects destroyed with their scene are skipped
            go = _pooled.Pop();
        }

        if (go == null)
        {
            go = Object.Instantiate(_prefab);
        }

        go.SetActive(true);
        foreach (IPoolObject po in go.GetComponentsInChildren<IPoolObject>())
        {
            po.OnBecomeActive();
        }
        return go;
    }

    public void Return(GameObject go)
    {
        if (go == null)
            return;

        foreach (IPoolObject po in go.GetComponentsInChildren<IPoolObject>())
        {
            po.OnReturnedToPool();
        }
        go.SetActive(false);
        _pooled.Push(go);
    }

    public void Destroy(GameObject go)
    {
        if (go == null)
            return;

        Object.Destroy(go);
    }
}
