// Stand-in for Unity's download/upload handlers (UnityEngine.Networking): DownloadHandlerBuffer keeps the body in memory,
// DownloadHandlerFile writes it to disk while it arrives, DownloadHandlerTexture keeps it and makes a Texture2D whose size
// comes from the PNG header (pixels are not decoded). UploadHandlerRaw holds the request body.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        // Called by UnityWebRequest on its background thread.
        internal virtual void OnBegin() { }
        internal virtual void OnReceive(byte[] buffer, int count) { }
        internal virtual string OnComplete(bool success) => null; // returns a data processing error, if any
        internal virtual void OnAbort() { }

        public virtual byte[] data => null;
        /// <summary>
        /// Always decodes as UTF-8 in this stub, whereas Unity's text uses the charset named in the
        /// response's Content-Type header when one is given.
        /// </summary>
        public virtual string text => data == null ? null : Encoding.UTF8.GetString(data);
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream _body = new MemoryStream();
        internal override void OnReceive(byte[] buffer, int count) { lock (_body) _body.Write(buffer, 0, count); }
        public override byte[] data { get { lock (_body) return _body.ToArray(); } }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string _path;
        readonly bool _append;
        FileStream _file;
        string _writeError;

        public DownloadHandlerFile(string path, bool append)
        {
            _path = path;
            _append = append;
        }

        public bool removeFileOnAbort { get; set; }

        internal override void OnBegin()
        {
            lock (this)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                    _file = new FileStream(_path, _append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                catch (Exception e) { _writeError = "Failed to create file: " + e.Message; }
            }
        }

        internal override void OnReceive(byte[] buffer, int count)
        {
            lock (this)
            {
                if (_file == null) return;
                try { _file.Write(buffer, 0, count); _file.Flush(); }
                catch (Exception e) { _writeError = "Failed to write to file: " + e.Message; Close(); }
            }
        }

        internal override string OnComplete(bool success) { lock (this) { Close(); return _writeError; } }

        internal override void OnAbort()
        {
            lock (this)
            {
                Close();
                if (removeFileOnAbort && File.Exists(_path)) File.Delete(_path);
            }
        }

        void Close() { _file?.Dispose(); _file = null; }

        public override byte[] data => throw new NotSupportedException("Raw data access is not supported");
        public override string text => throw new NotSupportedException("String access is not supported");
        public override void Dispose() { lock (this) Close(); }
    }

    public sealed class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        int _width, _height;
        Texture2D _texture;

        internal override string OnComplete(bool success)
        {
            if (!success) return null;
            return TryReadSize(data, out _width, out _height) ? null : "Failed to decode texture data";
        }

        public Texture2D texture
        {
            get
            {
                if (_texture == null && _width > 0) _texture = new Texture2D(_width, _height);
                return _texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result != UnityWebRequest.Result.Success) throw new InvalidOperationException(www.error);
            return ((DownloadHandlerTexture)www.downloadHandler).texture;
        }

        // PNG: width/height in the IHDR chunk.
        static bool TryReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            // Only data starting with the PNG signature passes this check, so a JPEG body ends as
            // DataProcessingError "Failed to decode texture data" here, while Unity's
            // DownloadHandlerTexture decodes JPEG as well as PNG.
            if (d.Length < 24 || d[0] != 0x89 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G') return false;
            w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
            h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            return w > 0 && h > 0;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] data;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
