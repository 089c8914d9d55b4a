/*
 * Sends HTTP requests through UnityWebRequest and turns JSON replies into UnityWebResponse
 * subclasses. Both public entry points go through Func_SendRequest, which adds the bearer token
 * from GP_TokenHandler unless told to skip it, adds caller headers, and sets either a raw JSON
 * body or a URL-encoded form body. A successful reply is deserialized with Newtonsoft.Json and
 * stamped with the transport result, status code and raw text. A 401 triggers one token refresh
 * and a single resend, and every failure leaves as a WebRequestException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Allavex.Framework.Core.Network.Data;

namespace Allavex.Framework.Core.Network
{
    public static class GP_NetworkClient
    {
        // 타임아웃 10초
        private const int TimeoutSeconds = 10;

        /// <summary>
        /// General entry for any HTTP verb; a null or empty jsonBody sends no body.
        /// </summary>
        public static async UniTask<T> Func_RequestAsync<T>(
            string url, string method,
            string jsonBody = null,
            Dictionary<string, string> headers = null,
            bool skipTokenCheck = false)
            where T : UnityWebResponse
        {
            // allowRetry starts true, so one 401 refresh cycle is possible per call.
            return await Func_SendRequest<T>(url, method, jsonBody, null, headers, skipTokenCheck, true);
        }

        // POST Form 전송 (URL-encoded form, Content-Type: application/x-www-form-urlencoded)
        public static async UniTask<T> Func_PostFormAsync<T>(
            string url,
            Dictionary<string, string> formData,
            Dictionary<string, string> headers = null,
            bool skipTokenCheck = false)
            where T : UnityWebResponse
        {
            // Always POST with no JSON body, so the form branch in Func_SendRequest is used when
            // formData has entries.
            return await Func_SendRequest<T>(url, "POST", null, formData, headers, skipTokenCheck, true);
        }

        private static async UniTask<T> Func_SendRequest<T>(
            string url, string method,
            string jsonBody,
            Dictionary<string, string> formData,
            Dictionary<string, string> headers,
            bool skipTokenCheck,
            bool allowRetry)
            where T : UnityWebResponse
        {
            using UnityWebRequest request = new UnityWebRequest(url, method);
            // UnityWebRequest.timeout is in seconds, so a request aborts after 10.
            request.timeout = TimeoutSeconds;
            request.downloadHandler = new DownloadHandlerBuffer();

            // 토큰 첨부
            if (!skipTokenCheck && !string.IsNullOrEmpty(GP_TokenHandler.AccessToken))
            {
                // Read at send time, so the resend after a refresh picks up the new token.
                request.SetRequestHeader("Authorization", $"Bearer {GP_TokenHandler.AccessToken}");
            }

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> kv in headers)
                {
                    request.SetRequestHeader(kv.Key, kv.Value);
                }
            }

            // JSON wins: if both jsonBody and formData are given, the form is ignored.
            if (!string.IsNullOrEmpty(jsonBody))
            {
                // JSON Body
                byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody);
                request.uploadHandler = new UploadHandlerRaw(bodyBytes);
                request.SetRequestHeader("Content-Type", "application/json");
            }
            else if (formData != null && formData.Count > 0)
            {
                // Form Body (x-www-form-urlencoded)
                string formBody = BuildFormString(formData);
                byte[] bodyBytes = Encoding.UTF8.GetBytes(formBody);
                request.uploadHandler = new UploadHandlerRaw(bodyBytes);
                request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            }

            try
            {
                // Awaiting the operation lets the try/catch below see the outcome before the
                // response is read.
                await request.SendWebRequest().ToUniTask();

                // 성공 시 JSON 응답 처리
                if (request.result == UnityWebRequest.Result.Success)
                {
                    string responseBody = request.downloadHandler.text;
                    T result = JsonConvert.DeserializeObject<T>(responseBody);
                    result.Result = request.result;
                    result.ResponseCode = request.responseCode;
                    result.ResponseBody = responseBody;
                    return result;
                }

                // 401 Unauthorized → 토큰 갱신 후 재요청 (1회)
                if (request.responseCode == 401 && allowRetry && !skipTokenCheck)
                {
                    Debug.LogWarning($"[Network] 401 Unauthorized 감지. 토큰 갱신 시도: {url}");
                    bool refreshed = await GP_TokenHandler.Func_RefreshTokenAsync();
                    if (refreshed)
                    {
                        // Recurses with allowRetry false and a new UnityWebRequest, so a second
                        // 401 falls through to the generic error instead of looping.
                        return await Func_SendRequest<T>(url, method, jsonBody, formData, headers, skipTokenCheck, allowRetry: false);
                    }
                    throw new Exception("세션이 만료되었습니다. 다시 로그인 해주세요.");
                }

                // Non-success results other than a retryable 401 carry the Unity error text and
                // any body the server sent.
                throw new WebRequestException(request.result, request.responseCode, request.error, request.downloadHandler.text);
            }
            catch (Exception ex)
            {
                // Every exception raised in the try, including those thrown just above and from
                // the resend, is wrapped again here with its message and this request's result,
                // code and body.
                throw new WebRequestException(request.result, request.responseCode, ex.Message, request.downloadHandler.text);
            }
        }

        /// <summary>
        /// Joins pairs as key=value with '&amp;', escaping both sides. For example,
        /// {"member_id":"abc","auto_login":"N"} gives "member_id=abc&amp;auto_login=N" in
        /// dictionary enumeration order. An '&amp;' or '=' inside a value is escaped, so it cannot
        /// split a pair.
        /// </summary>
        private static string BuildFormString(Dictionary<string, string> formData)
        {
            // Returns an empty string for null or empty input; Func_SendRequest only calls this
            // when entries exist.
            if (formData == null || formData.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in formData)
            {
                // Puts the separator before every pair except the first.
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                sb.Append(UnityWebRequest.EscapeURL(kv.Key));
                sb.Append("=");
                sb.Append(UnityWebRequest.EscapeURL(kv.Value));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Gives callers the Unity result, HTTP status and raw body of a failed request alongside the
    /// message.
    /// </summary>
    public class WebRequestException : Exception
    {
        public UnityWebRequest.Result Result { get; }
        public long ResponseCode { get; }
        public string ResponseBody { get; }

        public WebRequestException(UnityWebRequest.Result result, long responseCode, string message, string responseBody = null)
            : base(message)
        {
            Result = result;
            ResponseCode = responseCode;
            ResponseBody = responseBody;
        }
    }
}
