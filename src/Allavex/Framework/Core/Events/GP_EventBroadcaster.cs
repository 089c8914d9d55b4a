using System.Collections.Generic;
using System;
using UnityEngine;

namespace Allavex.Framework.Core.Events
{
    /// <summary>
    /// <para>새로운 Event Broadcaster를 위한 기반 클래스</para>
    /// <para>register, unregister는 GameObject에서 활성화될 때와 비활성화될 때 호출하는 것이 좋은 방식입니다.</para>
    /// <para>즉, OnEnable에서 register, OnDisable에서 unregister입니다.</para>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class GP_EventBroadcaster<T> : ScriptableObject
    {
        /// <summary>
        /// Static and keyed by asset name, so two assets with the same name share one listener set,
        /// and listeners persist beyond any single asset instance.
        /// </summary>
        private static Dictionary<string, HashSet<Action<T>>> _globalListeners = new Dictionary<string, HashSet<Action<T>>>();

        private HashSet<Action<T>> Func_GetMyListeners()
        {
            if (!_globalListeners.ContainsKey(this.name)) 
                _globalListeners[this.name] = new HashSet<Action<T>>();
            
            return _globalListeners[this.name];
        }

        public virtual void Func_RegisterListener(Action<T> listener)
        {
            var myListeners = Func_GetMyListeners();
            // Each delegate is held once; invocation order follows HashSet enumeration, not
            // registration order.
            if (!myListeners.Contains(listener)) myListeners.Add(listener);
        }

        public virtual void Func_UnregisterListener(Action<T> listener)
        {
            if (_globalListeners.ContainsKey(this.name))
                _globalListeners[this.name].Remove(listener);
        }

        public virtual void Func_Raise(T data)
        {
            if (!_globalListeners.ContainsKey(this.name)) return;

            // 리스트 순회 중 변경 방지를 위해 복사본 사용
            var listenersCopy = new List<Action<T>>(_globalListeners[this.name]);
            // The copy lets listeners register or unregister during a raise; a listener removed
            // mid-raise still receives this call.
            foreach (var listener in listenersCopy)
            {
                // An exception thrown here stops the remaining listeners from running.
                listener?.Invoke(data);
            }
        }

        /// <summary>
        /// 해당 이벤트를 사용하는 모든 등록된 Listener를 제거하는 작업을 수행합니다.
        /// </summary>
        public void Func_ClearAllListeners()
        {
            if (_globalListeners.ContainsKey(this.name))
                _globalListeners[this.name].Clear();
        }
    }
}
