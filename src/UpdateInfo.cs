namespace JalleLor;

/// <summary>Antwort des Update-Servers; UpdateService bildet dessen snake_case-Namen hierauf ab.</summary>
public class UpdateInfo
{
    public bool UpdateAvailable { get; set; }
    public string? Version { get; set; }
    public string? DownloadUrl { get; set; }
    public long FileSize { get; set; }
    /// <summary>"sha256:" and the hex digest, or the bare digest.</summary>
    public string? Checksum { get; set; }
    public string? Changelog { get; set; }
    public bool IsCritical { get; set; }
}
