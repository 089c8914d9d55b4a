/*
 * String asset whose runtimeValue is reset to the serialized initialValue each time the asset is
 * deserialized.
 */
using System;
using UnityEngine;

namespace Allavex.Framework.Core.Variables
{
    [CreateAssetMenu(
        fileName = "GP_StringVariable",
        menuName = "Allavex/ScriptableObject/" + "Variable" + "/" + "GP_StringVariable"
    )]
    public class GP_StringVariable : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private string initialValue;

        /// <summary>
        /// Not serialized, so runtime changes are never saved into the asset.
        /// </summary>
        [NonSerialized] public string runtimeValue;

        public void OnAfterDeserialize()
        {
            runtimeValue = initialValue;
        }

        public void OnBeforeSerialize()
        {
        }
    }
}
