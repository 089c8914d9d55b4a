// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation (Unity's web request module).
// Requests run for real on a background thread: HTTP(S) through HttpWebRequest (no proxy), local paths and file:// URLs
// from disk. Body data goes to the download handler while it arrives; the result is published on the main thread in
// PlayerLoopHost.EarlyUpdate, where the async operation completes. result, responseCode and error are set as Unity does.
// URL prefixes are rewritten from the VRWARE_URL_MAP setting ("prefix=replacement;..."), like a hosts file would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        // ---- URL map (host / tests) ----
        static readonly object s_mapLock = new object();
        static string s_urlMap;
        static KeyValuePair<string, string>[] s_map = new KeyValuePair<string, string>[0];

        // "prefix=replacement" pairs separated by ';'. Starts from the VRWARE_URL_MAP environment variable.
        public static string UrlMap
        {
            get { lock (s_mapLock) return s_urlMap; }
            set
            {
                var pairs = (value ?? "").Split(';').Select(p => p.Trim()).Where(p => p.IndexOf('=') > 0)
                    .Select(p => new KeyValuePair<string, string>(p.Substring(0, p.IndexOf('=')).Trim(), p.Substring(p.IndexOf('=') + 1).Trim()))
                    .OrderByDescending(p => p.Key.Length).ToArray();
                lock (s_mapLock) { s_urlMap = value; s_map = pairs; }
            }
        }

        // Applies the longest matching prefix of UrlMap; URLs without a match are returned unchanged.
        public static string RewriteUrl(string url)
        {
            if (url == null) return null;
            KeyValuePair<string, string>[] map;
            lock (s_mapLock) map = s_map;
            foreach (var p in map)
                if (url.StartsWith(p.Key, StringComparison.Ordinal)) return p.Value + url.Substring(p.Key.Length);
            return url;
        }

        // ---- in-flight requests, finished on the main thread ----
        static readonly List<UnityWebRequest> s_active = new List<UnityWebRequest>();

        static UnityWebRequest()
        {
            UrlMap = Environment.GetEnvironmentVariable("VRWARE_URL_MAP");
            ServicePointManager.DefaultConnectionLimit = 64; // Unity does not queue requests per host as .NET's default of 2 would
            PlayerLoopHost.EarlyUpdate += PollActive;
        }

        static void PollActive()
        {
            UnityWebRequest[] active;
            lock (s_active) active = s_active.ToArray();
            foreach (var r in active)
            {
                if (!r._finished)
                {
                    r._op.SetProgress(r.downloadProgress);
                    continue;
                }
                lock (s_active) s_active.Remove(r);
                r._isDone = true;
                r._op.Complete();
            }
        }

        readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation _op;
        HttpWebRequest _http;
        readonly object _writeLock = new object();
        volatile bool _finished, _aborted, _timedOut, _isDone;
        long _received, _expected = -1, _responseCode;
        Result _result = Result.InProgress;
        string _error;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }          // seconds, 0 = none
        public bool useHttpContinue { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public Result result => _isDone ? _result : Result.InProgress;
        public long responseCode => Interlocked.Read(ref _responseCode);
        public string error => _isDone ? _error : null;
        public bool isDone => _isDone;
        public float downloadProgress
        {
            get
            {
                if (_isDone) return 1f;
                long expected = Interlocked.Read(ref _expected);
                return expected > 0 ? Math.Min(1f, Interlocked.Read(ref _received) / (float)expected) : 0f;
            }
        }

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            _op = new UnityWebRequestAsyncOperation(this);
            lock (s_active) s_active.Add(this);
            new Thread(Run) { IsBackground = true, Name = "UnityWebRequest" }.Start();
            return _op;
        }

        public void Abort()
        {
            if (_op == null || _finished) return;
            lock (_writeLock) _aborted = true; // no byte reaches the handler after Abort returns
            try { _http?.Abort(); } catch { }
        }

        public void Dispose()
        {
            Abort();
            // Both handlers are always disposed here, while Unity disposes them only while
            // disposeDownloadHandlerOnDispose and disposeUploadHandlerOnDispose are true (their
            // default).
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        // ---- background part ----
        void Run()
        {
            var handler = downloadHandler;
            Timer timer = timeout > 0 ? new Timer(_ => { _timedOut = true; try { _http?.Abort(); } catch { } }, null, timeout * 1000, Timeout.Infinite) : null;
            try
            {
                string target = RewriteUrl(url);
                if (IsLocalFile(target, out string path)) RunFile(path, handler);
                else RunHttp(target, handler);
            }
            catch (Exception e)
            {
                if (_timedOut) Finish(Result.ConnectionError, "Request timeout");
                else if (_aborted) Finish(Result.ConnectionError, "Request aborted");
                else if (e is WebException we) Finish(Result.ConnectionError, Describe(we.Status));
                else if (e is UriFormatException) Finish(Result.ConnectionError, "Cannot resolve destination host");
                else if (e is IOException) Finish(Result.ConnectionError, "Failed to receive data");
                else Finish(Result.ConnectionError, "Unknown Error");
            }
            finally
            {
                timer?.Dispose();
                if (_aborted || _timedOut) handler?.OnAbort();
                else
                {
                    string processingError = handler?.OnComplete(_result == Result.Success);
                    if (processingError != null && _result == Result.Success) Finish(Result.DataProcessingError, processingError);
                }
                _finished = true;
            }
        }

        void Finish(Result r, string error) { _result = r; _error = error; }

        static bool IsLocalFile(string target, out string path)
        {
            path = null;
            if (target.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) { path = new Uri(target).LocalPath; return true; }
            if (!target.Contains("://") && Path.IsPathRooted(target)) { path = target; return true; }
            return false;
        }

        void RunFile(string path, DownloadHandler handler)
        {
            if (!File.Exists(path)) { Finish(Result.ConnectionError, "Cannot connect to destination host"); return; }
            using (var stream = File.OpenRead(path))
            {
                Interlocked.Exchange(ref _responseCode, 200);
                Interlocked.Exchange(ref _expected, stream.Length);
                handler?.OnBegin();
                Pump(stream, handler);
            }
            Finish(Result.Success, null);
        }

        void RunHttp(string target, DownloadHandler handler)
        {
            // Nothing leaves this machine: a host that the URL map does not point here is not resolved.
            if (!new Uri(target).IsLoopback) throw new WebException(target, WebExceptionStatus.NameResolutionFailure);
            var http = (HttpWebRequest)WebRequest.Create(target);
            http.Method = method;
            http.Proxy = null;
            http.Timeout = http.ReadWriteTimeout = Timeout.Infinite; // the overall timeout is ours
            http.ServicePoint.Expect100Continue = useHttpContinue;
            // Redirects follow HttpWebRequest's own limit (MaximumAutomaticRedirections, 50 by
            // default), not a redirectLimit property as in Unity, which stops at 32 by default.
            http.AllowAutoRedirect = true;
            http.KeepAlive = false; // a fresh connection each request: Mono's pooled keep-alive connections can stall a later request
            foreach (var h in _headers) SetHeader(http, h.Key, h.Value);
            _http = http;
            if (_aborted) throw new WebException("aborted", WebExceptionStatus.RequestCanceled);

            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                if (!_headers.ContainsKey("Content-Type")) http.ContentType = "application/octet-stream";
                http.ContentLength = body.Length;
                using (var s = http.GetRequestStream()) s.Write(body, 0, body.Length);
            }

            HttpWebResponse response;
            try { response = (HttpWebResponse)http.GetResponse(); }
            catch (WebException e) when (e.Response is HttpWebResponse r) { response = r; }
            using (response)
            {
                int code = (int)response.StatusCode;
                Interlocked.Exchange(ref _responseCode, code);
                Interlocked.Exchange(ref _expected, response.ContentLength);
                handler?.OnBegin();
                using (var stream = response.GetResponseStream()) Pump(stream, handler);
                if (code >= 400) Finish(Result.ProtocolError, $"HTTP/1.1 {code} {response.StatusDescription}");
                else Finish(Result.Success, null);
            }
        }

        void Pump(Stream stream, DownloadHandler handler)
        {
            var buffer = new byte[64 * 1024];
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                lock (_writeLock)
                {
                    if (_aborted || _timedOut) throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
                    handler?.OnReceive(buffer, n);
                }
                Interlocked.Add(ref _received, n);
            }
        }

        static void SetHeader(HttpWebRequest http, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type": http.ContentType = value; break;
                case "accept": http.Accept = value; break;
                case "user-agent": http.UserAgent = value; break;
                case "referer": http.Referer = value; break;
                // A suffix range such as "bytes=-500" leaves an empty first part, so long.Parse
                // throws a FormatException and the request ends as ConnectionError "Unknown
                // Error", whereas Unity sends a Range header to the server as it was set.
                case "range":
                    // "bytes=from-" or "bytes=from-to"
                    var parts = value.Substring(value.IndexOf('=') + 1).Split('-');
                    long from = long.Parse(parts[0]);
                    if (parts.Length > 1 && parts[1].Length > 0) http.AddRange(from, long.Parse(parts[1]));
                    else http.AddRange(from);
                    break;
                default: http.Headers[name] = value; break;
            }
        }

        static string Describe(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
                case WebExceptionStatus.Timeout: return "Request timeout";
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.ConnectionClosed: return "Failed to receive data";
                case WebExceptionStatus.SendFailure: return "Failed to send data";
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
                default: return "Unknown Error";
            }
        }

        // Form-style escaping as Unity's: UTF-8, space as '+', reserved and non-ASCII bytes as lower-case %xx.
        public static string EscapeURL(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            const string forbidden = " @&;:<>=?\"'/\\!#%+$,{}|^[]`";
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ') sb.Append('+');
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }
    }
}
