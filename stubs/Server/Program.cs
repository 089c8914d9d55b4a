// Stand-in for the VRWARE web services: one HttpListener program on 127.0.0.1.
//   /auth/...    = https://auth.service.example/...      (auth API and licence server, see Auth.cs)
//   /storage/... = <object storage>/Demo/vrware-cloud/... (the files of data/storage/, Range requests answered;
//                  installers sent slowly)
// Options: --port N (0 or absent: a free port), --data DIR (default: the data folder beside Server.csproj),
//          --app PATH (the built App.exe, served as every installer Apps.json names; default: the App build output).
// Prints "listening http://127.0.0.1:<port>/" when ready; runs until stdin closes (when it is not /dev/null) or it is killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Program
{
    const string AppsPath = "client/production/metadata/Apps.json";
    static string _storage;
    static byte[] _apps; // Apps.json with the installers' size and hash fields filled in
    static readonly Dictionary<string, string> _installers = new Dictionary<string, string>(); // storage path -> file served

    static int Main(string[] args)
    {
        int port = 0;
        string data = null, app = null;
        if (args.Length % 2 != 0) return Usage();
        for (int i = 0; i < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--data": data = Path.GetFullPath(args[i + 1]); break;
                case "--app": app = Path.GetFullPath(args[i + 1]); break;
                default: return Usage();
            }
        }
        string home = FindProjectFolder(); // stubs/Server, found above this exe
        data ??= Path.Combine(home, "data");
        app ??= Path.GetFullPath(Path.Combine(home, "..", "App", "bin", "Debug", "net48", "App.exe"));
        _storage = Path.Combine(data, "storage") + Path.DirectorySeparatorChar;
        Auth.Load(Path.Combine(data, "users.json"));
        LoadApps(app);

        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"listening http://127.0.0.1:{port}/");
        Console.Out.Flush();

        // A caller that holds our stdin ends us by closing it; /dev/null (a background start) does not.
        if (!IsDevNull())
            new Thread(() => { while (Console.In.Read() >= 0) { } Environment.Exit(0); }) { IsBackground = true }.Start();
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
        }
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: Server.exe [--port N] [--data DIR] [--app App.exe]");
        return 2;
    }

    static bool IsDevNull()
    {
        try { return Mono.Unix.UnixPath.ReadLink("/proc/self/fd/0") == "/dev/null"; }
        catch { return false; }
    }

    static string FindProjectFolder()
    {
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Server.csproj")))
                return dir.FullName;
        throw new DirectoryNotFoundException("no Server.csproj above " + AppDomain.CurrentDomain.BaseDirectory);
    }

    // Every installer_file_url of Apps.json is served from the App build; its size and MD5 (the hash the
    // launcher checks) fill installer_file_size, installer_file_hash and app_file_hash (the installed app is a copy).
    static void LoadApps(string app)
    {
        JObject root = JObject.Parse(File.ReadAllText(_storage + AppsPath));
        if (File.Exists(app))
        {
            string hash;
            using (var md5 = MD5.Create())
            using (var fs = File.OpenRead(app))
                hash = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
            foreach (JToken detail in root.SelectTokens("data[*].platform_details[*]"))
            {
                string url = (string)detail.SelectToken("installation.installer_file_url");
                int at = url?.IndexOf("/vrware-cloud/") ?? -1;
                if (at < 0) continue;
                _installers[Uri.UnescapeDataString(url.Substring(at + 14))] = app;
                detail["installation"]["installer_file_size"] = new FileInfo(app).Length;
                detail["installation"]["installer_file_hash"] = hash;
                if (!string.IsNullOrEmpty((string)detail.SelectToken("execution.app_file_name")))
                    detail["execution"]["app_file_hash"] = hash;
            }
        }
        else
        {
            Console.Error.WriteLine($"[server] no App build at {app}: installers answer 404");
        }
        _apps = Encoding.UTF8.GetBytes(root.ToString(Formatting.Indented));
    }

    static void Handle(HttpListenerContext ctx)
    {
        HttpListenerResponse res = ctx.Response;
        try
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (path.StartsWith("/auth/"))
                Auth.Handle(ctx, path.Substring(5));
            else if (path.StartsWith("/storage/"))
                Storage(ctx, Uri.UnescapeDataString(path.Substring(9)));
            else
                Send(res, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
            try { res.StatusCode = 500; } catch { }
        }
        finally
        {
            Console.Error.WriteLine($"[server] {ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery} -> {res.StatusCode}");
            try { res.Close(); } catch { }
        }
    }

    static void Storage(HttpListenerContext ctx, string rel)
    {
        HttpListenerResponse res = ctx.Response;
        if (ctx.Request.HttpMethod != "GET")
        {
            Send(res, 405, "text/plain", Encoding.UTF8.GetBytes("Method Not Allowed"));
            return;
        }
        string file = _installers.TryGetValue(rel, out string installer) ? installer : Path.GetFullPath(_storage + rel);
        bool apps = rel == AppsPath;
        if (!apps && (installer == null && !file.StartsWith(_storage) || !File.Exists(file)))
        {
            Send(res, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
            return;
        }
        long length = apps ? _apps.Length : new FileInfo(file).Length, start = 0, end = length - 1;
        Match range = Regex.Match(ctx.Request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
        res.AddHeader("Accept-Ranges", "bytes");
        if (range.Success)
        {
            start = long.Parse(range.Groups[1].Value);
            if (range.Groups[2].Value != "") end = Math.Min(end, long.Parse(range.Groups[2].Value));
            if (start >= length || start > end)
            {
                res.AddHeader("Content-Range", $"bytes */{length}");
                Send(res, 416, "text/plain", new byte[0]);
                return;
            }
            res.StatusCode = 206;
            res.AddHeader("Content-Range", $"bytes {start}-{end}/{length}");
        }
        string ext = Path.GetExtension(file).ToLowerInvariant();
        res.ContentType = ext == ".json" ? "application/json" : ext == ".png" ? "image/png" : "application/octet-stream";
        res.ContentLength64 = end - start + 1;
        using (Stream source = apps ? new MemoryStream(_apps) : (Stream)File.OpenRead(file))
        {
            source.Position = start;
            // installers go out at about 10 KB/s, as a real one takes its time, so a download can be paused
            var buffer = new byte[installer != null ? 512 : 81920];
            for (long left = end - start + 1; left > 0;)
            {
                int n = source.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                res.OutputStream.Write(buffer, 0, n);
                left -= n;
                if (installer != null && left > 0) Thread.Sleep(50);
            }
        }
    }

    internal static void Send(HttpListenerResponse res, int status, string contentType, byte[] body)
    {
        res.StatusCode = status;
        res.ContentType = contentType;
        res.ContentLength64 = body.Length;
        res.OutputStream.Write(body, 0, body.Length);
    }
}
