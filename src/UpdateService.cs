/*
 * Checks a server for a newer release, downloads the release .zip to the temp folder, checks its
 * SHA-256 hash and hands installation to a batch script run by a separate cmd process. The
 * expected order is CheckAsync, then DownloadAsync and VerifyChecksum with the returned
 * UpdateInfo, then LaunchInstaller. The app must exit next, because the script waits until
 * JalleLor.exe is no longer running before it extracts the archive. Both requests share one
 * HttpClient, which has a 15-second timeout and a user agent carrying the current version.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace JalleLor;

public static class UpdateService
{
    // JALLELOR_UPDATE_ENDPOINT, read at each check, points the program at another server.
    public static string Endpoint => Environment.GetEnvironmentVariable(ProductSlug.ToUpperInvariant() + "_UPDATE_ENDPOINT") ?? "https://updates.example/index.php";
    /// <summary>
    /// Used both in the environment variable name read by Endpoint and as the product query
    /// parameter.
    /// </summary>
    public const string ProductSlug = "jallelor";

    public static string CurrentVersion
    {
        get
        {
            var v = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            return v is null ? "1.0.0" : $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }

    private static readonly HttpClient Http = CreateClient();
    /// <summary>
    /// The snake-case policy maps a property such as DownloadUrl to the key "download_url". Numbers
    /// sent as strings, such as "file_size":"1234", are also accepted.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    private static HttpClient CreateClient()
    {
        var c = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        c.DefaultRequestHeaders.UserAgent.ParseAdd("jallelor/" + CurrentVersion);
        return c;
    }

    public static async Task<UpdateInfo?> CheckAsync(string channel, CancellationToken ct = default)
    {
        try
        {
            // The machine name is sent as domain with a "desktop-" prefix and is escaped like
            // every other query value.
            var domain = Uri.EscapeDataString("desktop-" + Environment.MachineName);
            var url = $"{Endpoint}?product={ProductSlug}"
                    + $"&current={Uri.EscapeDataString(CurrentVersion)}"
                    + $"&channel={Uri.EscapeDataString(channel)}&domain={domain}";
            // GetStringAsync throws on a non-success status, so that case, network errors,
            // timeouts, cancellation and malformed JSON all end in the catch and return null.
            var json = await Http.GetStringAsync(url, ct);
            return JsonSerializer.Deserialize<UpdateInfo>(json, JsonOpts);
        }
        catch
        {
            return null; // Fehler → Updatecheck still ignorieren
        }
    }

    /// <summary>Lädt das Update (.zip) in den Temp-Ordner. Liefert Pfad oder null ohne Download-URL.</summary>
    public static async Task<string?> DownloadAsync(UpdateInfo info, IProgress<double> progress, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(info.DownloadUrl)) return null;
        // Only letters, digits, '.', '-' and '_' are kept, so path separators cannot enter the
        // file name: "1.2/../x" becomes "1.2..x". A null version gives an empty string.
        var safeVersion = string.Concat($"{info.Version}".Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_'));
        var tmp = Path.Combine(Path.GetTempPath(), "lanrolor_update_" + safeVersion + ".zip");

        using var resp = await Http.GetAsync(info.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
        resp.EnsureSuccessStatusCode();
        // Falls back to the server-reported FileSize when there is no Content-Length. With
        // neither, total is null and no progress is reported.
        var total = resp.Content.Headers.ContentLength ?? (info.FileSize > 0 ? info.FileSize : (long?)null);

        await using var src = await resp.Content.ReadAsStreamAsync(ct);
        await using var dst = File.Create(tmp);
        var buf = new byte[81920];
        long read = 0;
        int n;
        while ((n = await src.ReadAsync(buf, ct)) > 0)
        {
            await dst.WriteAsync(buf.AsMemory(0, n), ct);
            read += n;
            // Reports a fraction from 0 to 1: 40960 of 81920 bytes gives 0.5.
            if (total > 0) progress.Report((double)read / total.Value);
        }
        // File.Create overwrites an earlier download of the same version.
        return tmp;
    }

    public static bool VerifyChecksum(string filePath, string? expected)
    {
        if (string.IsNullOrEmpty(expected)) return false; // Ohne Pruefsumme wird das Update nicht installiert
        // Strips an optional 7-character "sha256:" prefix. Both sides are trimmed or lowercased,
        // so hex case does not matter.
        var hex = expected.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase) ? expected[7..] : expected;
        using var sha = SHA256.Create();
        using var fs = File.OpenRead(filePath);
        var actual = Convert.ToHexString(sha.ComputeHash(fs)).ToLowerInvariant();
        return actual.Equals(hex.Trim().ToLowerInvariant(), StringComparison.Ordinal);
    }

    /// <summary>Startet das Update-Skript in einem separaten Prozess.</summary>
    public static void LaunchInstaller(string zipPath)
    {
        // Trimming the trailing separator keeps "{batDir}\{exeName}" from getting a double
        // backslash.
        var appDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var exeName = "JalleLor.exe";

        // '%' is doubled because cmd expands it inside batch files. The PowerShell copies build on
        // that and also double "'" so that it fits inside single-quoted strings.
        var batZip = zipPath.Replace("%", "%%");
        var batDir = appDir.Replace("%", "%%");
        var psZip = batZip.Replace("'", "''");
        var psDir = batDir.Replace("'", "''");

        // Das Skript wartet bis die App beendet ist, entpackt die .zip über die Installation und startet sie neu.
        // Die .zip enthält die gesamten publizierten Dateien (Wurzel = Anwendungsordner).
        var bat = Path.Combine(Path.GetTempPath(), $"lanrolor_update_{Guid.NewGuid():N}.bat");
        // findstr sets errorlevel 0 while the process is listed, so the script polls once a
        // second. If extraction fails it pauses and exits, keeping the zip. On success it restarts
        // the app, deletes the zip and deletes itself through %~f0.
        var script =
            "@echo off\r\n" +
            "chcp 65001 >nul\r\n" +
            "echo JalleLor Update wird installiert...\r\n" +
            ":waitloop\r\n" +
            $"tasklist /FI \"IMAGENAME eq {exeName}\" | findstr /I \"{exeName}\" >nul\r\n" +
            "if not errorlevel 1 ( timeout /t 1 /nobreak >nul & goto waitloop )\r\n" +
            $"powershell -NoProfile -ExecutionPolicy Bypass -Command \"Expand-Archive -Path '{psZip}' -DestinationPath '{psDir}' -Force\"\r\n" +
            "if errorlevel 1 ( echo Fehler beim Entpacken & pause & exit /b 1 )\r\n" +
            $"start \"\" \"{batDir}\\{exeName}\"\r\n" +
            "del /q \"" + batZip + "\" >nul 2>&1\r\n" +
            "del /q \"%~f0\"\r\n";
        // WriteAllText writes UTF-8, which matches the "chcp 65001" line so non-ASCII paths are
        // read correctly.
        File.WriteAllText(bat, script);

        // The process is not awaited, and the caller keeps running.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = "/c \"" + bat + "\"",
            UseShellExecute = true,
            CreateNoWindow = false,
            WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized,
        });
    }
}
