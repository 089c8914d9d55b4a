/*
 * Base type for every response GP_NetworkClient returns; the client copies the transport result,
 * status code and raw body into these fields.
 */
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Allavex.Framework.Core.Network.Data
{
    public abstract class UnityWebResponse
    {
        public UnityWebRequest.Result Result;
        public long ResponseCode;
        public string ResponseBody;
    }
}
