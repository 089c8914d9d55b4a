/*
 * Float asset whose runtimeValue is reset to the serialized initialValue each time the asset is
 * deserialized.
 */
using System;
using UnityEngine;

namespace Allavex.Framework.Core.Variables
{
    [CreateAssetMenu(
        fileName = "GP_FloatVariable",
        menuName = "Allavex/ScriptableObject/" + "Variable" + "/" + "GP_FloatVariable"
    )]
    public class GP_FloatVariable : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private float initialValue;

        /// <summary>
        /// Not serialized, so runtime changes are never saved into the asset.
        /// </summary>
        [NonSerialized] public float runtimeValue;

        public void OnAfterDeserialize()
        {
            runtimeValue = initialValue;
        }

        public void OnBeforeSerialize()
        {
        }
    }
}
