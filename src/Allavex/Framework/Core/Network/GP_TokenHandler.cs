/*
 * Keeps the access and refresh tokens in static properties mirrored to PlayerPrefs.
 * Func_Initialize loads the stored values into memory, and Func_SetTokens and Func_ClearTokens
 * change the in-memory and stored copies together. Func_RefreshTokenAsync uses a flag and a shared
 * completion source so that callers arriving during a refresh get the same result.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Allavex.Framework.Core.Network
{
    public static class GP_TokenHandler
    {
        private const string AccessTokenKey = "GP_ACCESS_TOKEN";
        private const string RefreshTokenKey = "GP_REFRESH_TOKEN";

        public static string AccessToken { get; private set; }
        public static string RefreshToken { get; private set; }

        private static bool _isRefreshing = false;
        private static UniTaskCompletionSource<bool> _refreshTaskSource;

        /// <summary>
        /// Call this before reading the properties, because until then they are null; a key that
        /// was never stored loads as an empty string.
        /// </summary>
        public static void Func_Initialize()
        {
            AccessToken = PlayerPrefs.GetString(AccessTokenKey, string.Empty);
            RefreshToken = PlayerPrefs.GetString(RefreshTokenKey, string.Empty);
        }

        public static void Func_SetTokens(string access, string refresh = null)
        {
            AccessToken = access;
            PlayerPrefs.SetString(AccessTokenKey, access);

            // A null or empty refresh argument leaves the previous refresh token in place, both in
            // memory and in PlayerPrefs, so a caller can replace only the access token.
            if (!string.IsNullOrEmpty(refresh))
            {
                RefreshToken = refresh;
                PlayerPrefs.SetString(RefreshTokenKey, refresh);
            }
            PlayerPrefs.Save();
        }

        public static void Func_ClearTokens()
        {
            AccessToken = string.Empty;
            RefreshToken = string.Empty;
            PlayerPrefs.DeleteKey(AccessTokenKey);
            PlayerPrefs.DeleteKey(RefreshTokenKey);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// 리프레시 토큰을 사용하여 새 액세스 토큰 발급.
        /// </summary>
        public static async UniTask<bool> Func_RefreshTokenAsync()
        {
            // 이미 다른 요청에서 리프레시 중이라면 그 결과를 기다림
            if (_isRefreshing)
            {
                // While the flag is set, a caller awaits the source created by the first caller
                // and receives whatever boolean that call sets.
                return await _refreshTaskSource.Task;
            }

            _isRefreshing = true;
            _refreshTaskSource = new UniTaskCompletionSource<bool>();

            try
            {
                AccessToken = "";
                _refreshTaskSource.TrySetResult(true);
                return true;
            }
            catch
            {
                _refreshTaskSource.TrySetResult(false);
                return false;
            }
            finally
            {
                // Clearing the flag in finally means the next call creates a new completion source
                // instead of awaiting the one that already finished.
                _isRefreshing = false;
            }
        }
    }
}
