// Stand-in for GPM CacheStorage (Gpm.CacheStorage package): texture requests through UnityWebRequest with a
// disk cache keyed by URL under Application.persistentDataPath/GpmCacheStorage. With FIRSTPLAY a URL is fetched
// from the web on its first request in a run (or when its copy is older than reRequestTime), otherwise from the
// cache; a failed fetch falls back to the cached copy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Gpm.CacheStorage
{
    public enum CacheRequestType { FIRSTPLAY }

    public class CachedTexture
    {
        public Texture2D texture;
        public bool requested; // true once the request has finished

        public void DestroyTexture()
        {
            if (texture != null) UnityEngine.Object.Destroy(texture);
            texture = null;
        }
    }

    // Returned by RequestTexture; its task ends after the callback has run.
    public sealed class CacheRequestOperation
    {
        private readonly UniTaskCompletionSource _done = new UniTaskCompletionSource();
        internal void Complete() => _done.TrySetResult();
        public UniTask ToUniTask(PlayerLoopTiming timing = PlayerLoopTiming.Update) => _done.Task;
    }

    public static class GpmCacheStorage
    {
        private static double _reRequestTime = 2592000;
        private static readonly HashSet<string> _requestedThisRun = new HashSet<string>();

        private static string CacheFolder => Path.Combine(Application.persistentDataPath, "GpmCacheStorage");

        public static void Initialize(int maxCount, long maxSize, double reRequestTime, CacheRequestType defaultRequestType, double unusedPeriodTime, double removeCycle)
        {
            _reRequestTime = reRequestTime;
            Directory.CreateDirectory(CacheFolder);
        }

        // onTextureLoad gets a CachedTexture (requested = true) when the texture is loaded, or null when it can't be.
        public static CacheRequestOperation RequestTexture(string url, bool autoCachingOn, Action<CachedTexture> onTextureLoad)
        {
            var operation = new CacheRequestOperation();
            string path = Path.Combine(CacheFolder, Key(url));
            bool cached = File.Exists(path);
            bool fresh = cached && _requestedThisRun.Contains(url) && (DateTime.UtcNow - File.GetLastWriteTimeUtc(path)).TotalSeconds < _reRequestTime;

            void Finish(Texture2D texture)
            {
                Invoke(onTextureLoad, texture == null ? null : new CachedTexture { texture = texture, requested = true });
                operation.Complete();
            }

            void FromCache() => Load(new Uri(path).AbsoluteUri, (request, ok) => Finish(ok ? DownloadHandlerTexture.GetContent(request) : null));

            if (fresh)
            {
                FromCache();
                return operation;
            }

            Load(url, (request, ok) =>
            {
                if (!ok)
                {
                    Debug.LogWarning($"[GpmCacheStorage] {url}: {request.error}");
                    if (cached) FromCache(); else Finish(null);
                    return;
                }
                _requestedThisRun.Add(url);
                try
                {
                    Directory.CreateDirectory(CacheFolder);
                    File.WriteAllBytes(path, request.downloadHandler.data);
                }
                catch (IOException e) { Debug.LogException(e); }
                Finish(DownloadHandlerTexture.GetContent(request));
            });
            return operation;
        }

        private static void Load(string uri, Action<UnityWebRequest, bool> onDone)
        {
            var request = UnityWebRequestTexture.GetTexture(uri);
            request.SendWebRequest().completed += _ =>
            {
                using (request) onDone(request, request.result == UnityWebRequest.Result.Success);
            };
        }

        private static void Invoke(Action<CachedTexture> callback, CachedTexture texture)
        {
            try { callback?.Invoke(texture); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static string Key(string url)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(url)).Select(b => b.ToString("x2")));
        }
    }
}
