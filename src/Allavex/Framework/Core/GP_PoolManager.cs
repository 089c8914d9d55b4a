/*
 * Keeps one UnityEngine.Pool ObjectPool per prefab, keyed by the prefab GameObject's instance ID.
 * Func_Get creates the pool on the first request for a prefab. Every instance it creates is named
 * with that key, so Func_Release can find the pool again by parsing the name. Pooled objects are
 * reactivated on get, deactivated on release, and receive GP_IPoolable spawn and despawn
 * callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace Allavex.Framework.Core
{
    // 프리팹별 오브젝트 풀을 관리하는 매니저
    public class GP_PoolManager : GP_MonoSingleton<GP_PoolManager>
    {
        private Dictionary<int, IObjectPool<Component>> _pools = new Dictionary<int, IObjectPool<Component>>();
        protected override void Func_Init()
        {
        }

        public T Func_Get<T>(T prefab, Transform parent = null) where T : Component
        {
            var key = prefab.gameObject.GetInstanceID();
            if (!_pools.ContainsKey(key))
            {
                // The parent passed on the first request is captured by the pool's create
                // function; later requests with another parent still instantiate under the first
                // one and are then reparented below.
                _pools[key] = Func_CreatePool(prefab, parent);
            }

            var obj = (T)_pools[key].Get();
            // 풀에서 다시 꺼낸 오브젝트도 요청한 부모 아래에 둠
            if (parent != null)
            {
                obj.transform.SetParent(parent, false);
            }

            return obj;
        }

        private IObjectPool<Component> Func_CreatePool<T>(T prefab, Transform parent) where T : Component
        {
            var key = prefab.gameObject.GetInstanceID();
            // With collectionCheck on, releasing an object already in the pool throws; once 100
            // inactive objects are held, further released ones are destroyed through
            // actionOnDestroy.
            return new ObjectPool<Component>(
                createFunc: () =>
                {
                    var instance = Instantiate(prefab, parent);
                    // The name is the only link back to the pool; a renamed pooled object is
                    // destroyed by Func_Release instead of being returned.
                    instance.gameObject.name = key.ToString();
                    return instance;
                },
                actionOnGet: (obj) =>
                {
                    if (!obj.gameObject.activeSelf)
                    {
                        obj.gameObject.SetActive(true);
                    }

                    if (obj is GP_IPoolable poolable)
                    {
                        poolable.Func_OnSpawn();
                    }
                },
                actionOnRelease: (obj) =>
                {
                    if (obj is GP_IPoolable poolable)
                    {
                        poolable.Func_OnDespawn();
                    }

                    if (obj.gameObject.activeSelf)
                    {
                        obj.gameObject.SetActive(false);
                    }
                },
                actionOnDestroy: (obj) => { Destroy(obj.gameObject); },
                collectionCheck: true,
                defaultCapacity: 10,
                maxSize: 100
            );
        }

        public void Func_Release<T>(T obj) where T : Component
        {
            if (int.TryParse(obj.gameObject.name, out var key) && _pools.ContainsKey(key))
            {
                _pools[key].Release(obj);
            }
            else
            {
                Destroy(obj.gameObject);
            }
        }

        public void Func_ClearPools()
        {
            foreach (var pool in _pools.Values)
            {
                pool.Clear();
            }

            _pools.Clear();
        }
    }
}
