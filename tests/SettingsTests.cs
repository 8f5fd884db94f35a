using Xunit;

namespace JalleLor.Tests;

public class SettingsTests
{
    /// <summary>Points the application-data folder (XDG_CONFIG_HOME here) at a new temporary one.</summary>
    private static void InTempAppData(Action test)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        try { test(); }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", before);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void NoFileGivesTheDefaults() => InTempAppData(() =>
    {
        var s = Settings.Load();
        Assert.Equal("de", s.Language);
        Assert.Equal("Dark", s.Theme);
        Assert.False(s.SetupCompleted);
        Assert.Equal(1f, s.VideoContrast);
        Assert.Equal(0f, s.VideoHue);
        Assert.True(s.AutoCheckUpdates);
        Assert.Equal("stable", s.UpdateChannel);
    });

    [Fact]
    public void SaveThenLoadGivesBackWhatWasSaved() => InTempAppData(() =>
    {
        var when = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
        var s = new Settings
        {
            Language = "en", Theme = "Light", SetupCompleted = true, EqualizerPreset = 7,
            VideoGamma = 2.5f, AutoCheckUpdates = false, LastUpdateCheck = when,
        };
        s.Save();

        var back = Settings.Load();
        Assert.Equal("en", back.Language);
        Assert.Equal("Light", back.Theme);
        Assert.True(back.SetupCompleted);
        Assert.Equal(7u, back.EqualizerPreset);
        Assert.Equal(2.5f, back.VideoGamma);
        Assert.False(back.AutoCheckUpdates);
        Assert.Equal(when, back.LastUpdateCheck);
    });
}
