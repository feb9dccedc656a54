/*
 * Keeps a fixed-size ring of copies of one prefab. The first poolSize requests instantiate new
 * copies. Later requests hand back existing ones in round-robin order, recreating any that Unity
 * has destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolManager<T> where T : Object
{
    private List<T> _objectPool;
    private T _poolPrefab;
    private int _maxPoolSize;
    private int _currentPoolSize;
    private int _currentPoolIndex;

    public PoolManager(int poolSize, T baseObject, bool fillPoolOnCreate = true)
    {
        _objectPool = new List<T>();
        _poolPrefab = baseObject;
        // poolSize must be positive, because RequestObject takes the index modulo this value.
        _maxPoolSize = poolSize;
    }

    public void DisableAll()
    {
    }

    ~PoolManager()
    {
        _objectPool.Clear();
        _objectPool = null;
        _poolPrefab = null;
    }

    public T RequestObject()
    {
        T obj;
        if (_currentPoolSize < _maxPoolSize)
        {
            obj = (T)Object.Instantiate(_poolPrefab);
            _objectPool.Add(obj);
            _currentPoolSize++;
        }
        else
        {
            // Example with poolSize 3: requests one to three create the copies at indices 0, 1 and
            // 2, and the fourth returns index 0 again.
            obj = _objectPool[_currentPoolIndex];
            // Unity's overloaded equality makes a destroyed object compare equal to null, so it is
            // replaced in the same slot.
            if (obj == null)
            {
                _objectPool[_currentPoolIndex] = (T)Object.Instantiate(_poolPrefab);
                obj = _objectPool[_currentPoolIndex];
            }
        }
        _currentPoolIndex++;
        _currentPoolIndex %= _maxPoolSize;
        return obj;
    }
}
