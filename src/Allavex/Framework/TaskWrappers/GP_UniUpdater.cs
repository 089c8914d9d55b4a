/*
 * Lets plain objects get Update, FixedUpdate and LateUpdate without being MonoBehaviours. Targets
 * sit in one static list kept sorted by order. The first registration creates a DontDestroyOnLoad
 * GameObject whose runner forwards each Unity callback to every target in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Allavex.Framework.TaskWrappers
{
    // MonoBehaviour 없이 매 프레임 갱신을 받는 대상(GP_IUniUpdate)을 순서(order)대로 호출
    public static class GP_UniUpdater
    {
        private static readonly List<(GP_IUniUpdate target, int order)> _targets = new();
        private static GP_UniUpdaterRunner _runner;

        public static void AddUpdateTarget(GP_IUniUpdate target, int order = 0)
        {
            // Null and already registered targets are ignored, so adding again with another order
            // does not move a target.
            if (target == null || _targets.Exists(entry => entry.target == target))
            {
                return;
            }

            // Inserting before the first larger order keeps the list ascending, and equal orders
            // keep their registration order: with orders [0, 5], a new 5 finds no larger entry
            // (-1) and is appended.
            int index = _targets.FindIndex(entry => entry.order > order);
            _targets.Insert(index < 0 ? _targets.Count : index, (target, order));

            if (_runner == null)
            {
                var go = new GameObject(nameof(GP_UniUpdater));
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<GP_UniUpdaterRunner>();
            }
        }

        public static void RemoveUpdateTarget(GP_IUniUpdate target)
        {
            _targets.RemoveAll(entry => entry.target == target);
        }

        // 호출 중 대상이 스스로 제거될 수 있으므로 복사본을 순회
        internal static void Func_Invoke(System.Action<GP_IUniUpdate> call)
        {
            foreach (var (target, _) in _targets.ToArray())
            {
                // A target removed by an earlier call in the same pass is skipped; one added
                // during the pass waits for the next.
                if (_targets.Exists(entry => entry.target == target))
                {
                    call(target);
                }
            }
        }
    }

    internal class GP_UniUpdaterRunner : MonoBehaviour
    {
        private void Update() => GP_UniUpdater.Func_Invoke(target => target.OnUpdate());
        private void FixedUpdate() => GP_UniUpdater.Func_Invoke(target => target.OnFixedUpdate());
        private void LateUpdate() => GP_UniUpdater.Func_Invoke(target => target.OnLateUpdate());
    }
}
