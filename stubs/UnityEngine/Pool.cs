// Stand-in for UnityEngine.Pool (Unity core): IObjectPool<T> and ObjectPool<T> with Unity's create/get/release/
// destroy callbacks, the collection check and the size limit.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>
    /// Unity's IObjectPool&lt;T&gt; also has CountInactive and a Get(out PooledObject&lt;T&gt;)
    /// overload, which this interface lacks.
    /// </summary>
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        readonly Stack<T> _stack;
        readonly Func<T> _create;
        readonly Action<T> _onGet, _onRelease, _onDestroy;
        readonly bool _collectionCheck;
        readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
                          bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            _stack = new Stack<T>(defaultCapacity);
            _create = createFunc; _onGet = actionOnGet; _onRelease = actionOnRelease; _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck; _maxSize = maxSize;
        }

        public T Get()
        {
            T element;
            if (_stack.Count == 0) element = _create();
            else element = _stack.Pop();
            _onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            // This stub makes the double-release check whenever collectionCheck is set; Unity
            // makes it only in the Editor.
            if (_collectionCheck && _stack.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _onRelease?.Invoke(element);
            if (_stack.Count < _maxSize) _stack.Push(element);
            else _onDestroy?.Invoke(element);
        }

        public void Clear()
        {
            foreach (var e in _stack) _onDestroy?.Invoke(e);
            _stack.Clear();
        }
    }
}
