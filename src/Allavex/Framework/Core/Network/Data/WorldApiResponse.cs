/*
 * Envelope that World API replies are deserialized into: the server's status fields plus a typed
 * data payload, along with the transport fields inherited from UnityWebResponse.
 */
using Newtonsoft.Json;

namespace Allavex.Framework.Core.Network.Data
{
    // 공통 응답 구조
    public class WorldApiResponse<T> : UnityWebResponse
    {
        public string status;
        [JsonProperty("status_code")]
        public int statusCode;
        [JsonProperty("status_message")]
        public string statusMessage;
        [JsonProperty("alert_message")]
        public string alertMessage;
        public T data;

        /// <summary>
        /// Either signal is enough: a status_code of 200, or a status of exactly "successful", even
        /// when the other disagrees.
        /// </summary>
        public bool IsSuccess => statusCode == 200 || status == "successful";
    }

    public class EmptyData : UnityWebResponse
    {
    };
}
