/*
 * Response models for launcher requests. Response holds the client-side outcome of a request:
 * cancel flag, error text, UnityWebRequest result and caught exceptions. These fields are marked
 * NonSerialized and kept out of JSON. APIResponse<T> adds the server envelope, mapping status,
 * status_message, status_code, alert_message and data onto private fields through Newtonsoft
 * attributes. Only Data is public; the rest is visible to subclasses.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using Allavex.Framework.Core;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_LauncherAPI
    {
        
    }

    [System.Serializable]
    public class Response
    {
        [System.NonSerialized]public bool isCancel = false;
        [System.NonSerialized]public string error;
        [System.NonSerialized]public UnityWebRequest.Result result;
        
        /// <summary>
        /// Starts as an empty list, so code can add exceptions without a null check.
        /// </summary>
        [System.NonSerialized]public List<System.Exception> exceptions = new List<System.Exception>();
    }

    [System.Serializable]
    public class TestData : Response
    {
    }

    [System.Serializable]
    public class APIResponse<T> : Response
    {
        /// <summary>
        /// JsonProperty opts these private fields into Json.NET mapping, so they are filled even
        /// without public setters.
        /// </summary>
        [JsonProperty("status")] private string _status;
        [JsonProperty("status_message")] private string _statusMessage;
        [JsonProperty("status_code")] private int _statusCode;
        [JsonProperty("alert_message")] private string _alertMessage;

        /// <summary>
        /// Missing or null "data" in the JSON leaves this at default(T), so Data is null for
        /// reference types.
        /// </summary>
        [JsonProperty("data")] private T _data;
        
        public T Data => _data;
        protected string Status => _status;
        protected string StatusMessage => _statusMessage;
        protected int StatusCode => _statusCode;

        protected string AlertMessage => _alertMessage;
    }

    /// <summary>
    /// Has no members, so used as T it takes nothing from the "data" field.
    /// </summary>
    [System.Serializable]
    public class EmptyData
    {
        
    }
}
