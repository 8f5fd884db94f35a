// Stand-in for the update server (not the real one): serves the releases in a folder over an
// HttpListener, answering the check that UpdateService.CheckAsync makes and the download after it.
// Releases are the files <folder>/<product>/<channel>/<version>.zip; beside each, <version>.txt
// holds the changelog and <version>.critical marks a critical update.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UpdateServer;

public sealed class ReleaseServer : IDisposable
{
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
    private readonly HttpListener _listener = new();
    private readonly string _folder;

    /// <summary>Starts listening at once; prefix such as "http://127.0.0.1:8080/".</summary>
    public ReleaseServer(string prefix, string folder)
    {
        _folder = Path.GetFullPath(folder);
        _listener.Prefixes.Add(prefix.EndsWith('/') ? prefix : prefix + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch { return; } // stopped
            _ = Task.Run(() => Handle(ctx));
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        var res = ctx.Response;
        try
        {
            var url = ctx.Request.Url!;
            var file = Path.GetFullPath(Path.Combine(_folder, Uri.UnescapeDataString(url.AbsolutePath.TrimStart('/'))));
            if (url.AbsolutePath.EndsWith("/index.php"))
                Write(res, "application/json", Encoding.UTF8.GetBytes(Check(ctx.Request)));
            else if (file.StartsWith(_folder + Path.DirectorySeparatorChar) && file.EndsWith(".zip") && File.Exists(file))
                Write(res, "application/zip", File.ReadAllBytes(file));
            else
                res.StatusCode = 404;
        }
        catch { res.StatusCode = 500; }
        finally { res.Close(); }
    }

    private static void Write(HttpListenerResponse res, string type, byte[] body)
    {
        res.ContentType = type;
        res.ContentLength64 = body.Length;
        res.OutputStream.Write(body);
    }

    /// <summary>The highest release above current in the product's channel, else no update.</summary>
    private string Check(HttpListenerRequest req)
    {
        string product = req.QueryString["product"] ?? "", channel = req.QueryString["channel"] ?? "";
        var current = Version.TryParse(req.QueryString["current"], out var c) ? c : new Version(0, 0);
        var dir = Path.Combine(_folder, product, channel);
        var newest = (Directory.Exists(dir) ? Directory.GetFiles(dir, "*.zip") : [])
            .Select(f => (File: f, Version: Version.TryParse(Path.GetFileNameWithoutExtension(f), out var v) ? v : null))
            .Where(r => r.Version is not null && r.Version > current)
            .OrderByDescending(r => r.Version)
            .FirstOrDefault();
        if (newest.File is null) return JsonSerializer.Serialize(new { UpdateAvailable = false }, JsonOpts);

        var name = Path.GetFileNameWithoutExtension(newest.File);
        var bytes = File.ReadAllBytes(newest.File);
        var changelog = Path.ChangeExtension(newest.File, ".txt");
        return JsonSerializer.Serialize(new
        {
            UpdateAvailable = true,
            Version = name,
            DownloadUrl = $"{req.Url!.GetLeftPart(UriPartial.Authority)}/{Uri.EscapeDataString(product)}/{Uri.EscapeDataString(channel)}/{name}.zip",
            FileSize = bytes.LongLength,
            Checksum = "sha256:" + Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant(),
            Changelog = File.Exists(changelog) ? File.ReadAllText(changelog) : null,
            IsCritical = File.Exists(Path.ChangeExtension(newest.File, ".critical")),
        }, JsonOpts);
    }

    public void Dispose() => _listener.Close();
}
