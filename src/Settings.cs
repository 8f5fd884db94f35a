using System;
using System.IO;
using System.Text.Json;

namespace JalleLor;

/// <summary>
/// Benutzereinstellungen, als JSON im Anwendungsdaten-Ordner des Benutzers (Unterordner JalleLor).
/// </summary>
public class Settings
{
    public string Language { get; set; } = "de";
    public string Theme { get; set; } = "Dark";
    public bool SetupCompleted { get; set; }

    public bool EqualizerEnabled { get; set; }
    public uint EqualizerPreset { get; set; }

    public bool VideoAdjustEnabled { get; set; }
    // The neutral values that VideoAdjustWindow.Reset_Click sets; at 0 the picture would be black.
    public float VideoBrightness { get; set; } = 1f;
    public float VideoContrast { get; set; } = 1f;
    public float VideoSaturation { get; set; } = 1f;
    public float VideoHue { get; set; }
    public float VideoGamma { get; set; } = 1f;

    public bool AutoCheckUpdates { get; set; } = true;
    public string UpdateChannel { get; set; } = "stable";
    public DateTime LastUpdateCheck { get; set; }

    private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = true };

    // Resolved on each call, so the file follows the current application-data folder.
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalleLor", "settings.json");

    /// <summary>Ohne Datei gelten die Standardwerte.</summary>
    public static Settings Load()
    {
        var path = FilePath;
        if (!File.Exists(path)) return new Settings();
        return JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), JsonOpts) ?? new Settings();
    }

    public void Save()
    {
        var path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOpts));
    }
}
