// Stand-in for GPM CacheStorage (Gpm.CacheStorage package): texture requests through UnityWebRequest with a
// disk cache keyed by URL under Application.persistentDataPath/GpmCacheStorage. With FIRSTPLAY a URL is fetched
// from the web on its first request in a run (or when its copy is older than reRequestTime), otherwise from the
// cache; a failed fetch falls back to the cached copy. The cache is trimmed to maxCount/maxSize (least recently
// used first) and entries unused for unusedPeriodTime seconds are removed, at most every removeCycle seconds.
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
        public bool requested; // true once the request has finished; false for the early cached copy of autoCachingOn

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
        private static int _maxCount = 10000;
        private static long _maxSize = 5242880;
        private static double _reRequestTime = 2592000, _unusedPeriodTime = 31536000, _removeCycle = 1;
        private static DateTime _lastRemove = DateTime.MinValue;
        private static readonly HashSet<string> _requestedThisRun = new HashSet<string>();

        private static string CacheFolder => Path.Combine(Application.persistentDataPath, "GpmCacheStorage");

        public static void Initialize(int maxCount, long maxSize, double reRequestTime, CacheRequestType defaultRequestType, double unusedPeriodTime, double removeCycle)
        {
            _maxCount = maxCount;
            _maxSize = maxSize;
            _reRequestTime = reRequestTime;
            _unusedPeriodTime = unusedPeriodTime;
            _removeCycle = removeCycle;
            Directory.CreateDirectory(CacheFolder);
            Trim();
        }

        // onTextureLoad gets a CachedTexture (requested = true) when the texture is loaded, or null when it can't be.
        // With autoCachingOn a cached copy is handed over first (requested = false) while the request goes on.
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

            void FromCache() => Load(new Uri(path).AbsoluteUri, (request, ok) =>
            {
                if (ok) File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
                Finish(ok ? DownloadHandlerTexture.GetContent(request) : null);
            });

            if (fresh)
            {
                FromCache();
                return operation;
            }
            if (cached && autoCachingOn)
                Load(new Uri(path).AbsoluteUri, (request, ok) => { if (ok) Invoke(onTextureLoad, new CachedTexture { texture = DownloadHandlerTexture.GetContent(request) }); });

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
                    File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
                    Trim();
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

        // Drops entries unused for too long, then the least recently used ones beyond the count and size limits.
        private static void Trim()
        {
            if (!Directory.Exists(CacheFolder)) return;
            var files = new DirectoryInfo(CacheFolder).GetFiles().OrderBy(f => f.LastAccessTimeUtc).ToList();
            if ((DateTime.UtcNow - _lastRemove).TotalSeconds >= _removeCycle)
            {
                _lastRemove = DateTime.UtcNow;
                foreach (var f in files.Where(f => (DateTime.UtcNow - f.LastAccessTimeUtc).TotalSeconds > _unusedPeriodTime).ToList())
                {
                    f.Delete();
                    files.Remove(f);
                }
            }
            long size = files.Sum(f => f.Length);
            while (files.Count > 0 && (files.Count > _maxCount || size > _maxSize))
            {
                size -= files[0].Length;
                files[0].Delete();
                files.RemoveAt(0);
            }
        }
    }
}
