/*
 * Int asset whose runtimeValue is reset to the serialized initialValue each time the asset is
 * deserialized.
 */
using System;
using UnityEngine;

namespace Allavex.Framework.Core.Variables
{
    [CreateAssetMenu(
        fileName = "GP_IntVariable",
        menuName = "Allavex/ScriptableObject/" + "Variable" + "/" + "GP_IntVariable"
    )]
    public class GP_IntVariable : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private int initialValue;

        /// <summary>
        /// Not serialized, so runtime changes are never saved into the asset.
        /// </summary>
        [NonSerialized] public int runtimeValue;

        public void OnAfterDeserialize()
        {
            runtimeValue = initialValue;
        }

        public void OnBeforeSerialize()
        {
        }
    }
}
