/*
 * Ties a plain IDisposable to a GameObject: the bound object is disposed once, in OnDestroy, when
 * this component's GameObject is destroyed.
 */
using UnityEngine;
using Object = System.Object;

namespace Allavex.Framework.Core
{
    public class GP_LifecycleProxy : MonoBehaviour
    {
        public const string ObjectName = "lifecycleProxy";

        private System.IDisposable _target;

        public void Func_SetName(string name, int id)
        {
            gameObject.name = string.Format("lifecycleProxy_{0}_{1}", name, id);
        }

        public void Func_Bind(System.IDisposable target)
        {
            // Only one target per proxy; a second bind throws, even with the same object.
            if (_target != null)
            {
                throw new System.Exception($"Already bind {_target?.ToString()}");
            }

            _target = target;
        }

        private void OnDestroy()
        {
            if (_target != null)
            {
                _target.Dispose();
                _target = null;
            }
        }
    }
}
