/*
 * A ScriptableObject asset holding one application id set in the Inspector, exposed read-only
 * through AppId.
 */
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Core
{
    public class GP_AppInfo : ScriptableObject
    {
        [SerializeField] private string appId;
        
        public string AppId => appId;
    }
}
