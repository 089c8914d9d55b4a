/*
 * Declares an empty plain class and an empty ScriptableObject that can be created from the asset
 * menu as a log setting.
 */
using UnityEngine;

namespace Allavex.VRWARE.Cloud
{
    public class GP_LogDefine
    {
    }
    [CreateAssetMenu(fileName = "GP_LogSetting", menuName = "Allavex/ScriptableObject/GP_LogSetting")]
    public class GP_LogSetting : ScriptableObject
    {

    }
}
