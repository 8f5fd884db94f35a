/*
 * A WPF dialog that checks for an application update, shows the result, and downloads, verifies
 * and launches the update. The constructor either receives an already-fetched UpdateInfo and shows
 * it at once, or shows a checking stage and runs the check after the window loads. Each Show*
 * method first collapses every panel and footer control through HideAllPanels and then reveals
 * only its own, so one stage is on screen at a time. Install_Click uses _info from the check and a
 * fresh _cts, which OnClosed cancels, so closing the window mid-download cancels the token passed
 * to the download.
 */
using System;
using System.IO;
using System.Windows;

namespace JalleLor;

public partial class UpdateWindow : Window
{
    private readonly Settings _settings;
    private UpdateInfo? _info;
    /// <summary>
    /// Created anew on each install click; stays null until then, which is why OnClosed uses a
    /// null-conditional cancel.
    /// </summary>
    private System.Threading.CancellationTokenSource? _cts;
    private readonly bool _autoTrigger;

    /// <summary>Manual check (menu).</summary>
    public UpdateWindow(Settings settings) : this(settings, null) { }

    /// <summary>
    /// When <paramref name="preFetched"/> is non-null the check already ran (e.g. the startup check) and the
    /// window goes straight to the update stage. Otherwise it runs the check itself.
    /// </summary>
    public UpdateWindow(Settings settings, UpdateInfo? preFetched)
    {
        InitializeComponent();
        _settings = settings;
        _info = preFetched;
        _autoTrigger = preFetched is null;
        ApplyTexts();
        AutoCheckBox.IsChecked = _settings.AutoCheckUpdates;

        if (preFetched is not null)
        {
            ShowUpdateAvailable();
            return;
        }

        ShowChecking();
        // The check starts from Loaded rather than in the constructor, so the checking panel is
        // shown before the awaited network call begins.
        Loaded += async (_, _) => await RunCheckAsync();
    }

    private void ApplyTexts()
    {
        Title = I18n.T("Update.MenuTitle");
        HeadingText.Text = I18n.T("Update.MenuTitle");
        SubtitleText.Text = "JalleLor";
        CriticalText.Text = I18n.T("Update.Critical");
        LblCurrent.Text = I18n.T("Update.CurrentVersion");
        LblNew.Text = I18n.T("Update.NewVersion");
        LblSize.Text = I18n.T("Update.Size");
        LblChangelog.Text = I18n.T("Update.Changelog");
        LaterBtn.Content = I18n.T("Update.Later");
        InstallBtn.Content = I18n.T("Update.InstallNow");
        CloseBtn.Content = I18n.T("Update.Close");
        AutoCheckBox.Content = I18n.T("Update.AutoCheck");
        CheckingLabel.Text = I18n.T("Update.Checking");
        CheckingDesc.Text = I18n.T("Update.CheckingDesc");
        NoUpdateTitle.Text = I18n.T("Update.AllGood");
        ErrorTitle.Text = I18n.T("Update.Error");
    }

    private void HideAllPanels()
    {
        CheckingPanel.Visibility = Visibility.Collapsed;
        NoUpdatePanel.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Collapsed;
        InfoPanel.Visibility = Visibility.Collapsed;
        ProgressPanel.Visibility = Visibility.Collapsed;
        LaterBtn.Visibility = Visibility.Collapsed;
        InstallBtn.Visibility = Visibility.Collapsed;
        CloseBtn.Visibility = Visibility.Collapsed;
        AutoCheckBox.Visibility = Visibility.Collapsed;
    }

    private void ShowChecking()
    {
        HideAllPanels();
        CheckingPanel.Visibility = Visibility.Visible;
        CloseBtn.Visibility = Visibility.Visible;
    }

    private void ShowNoUpdate()
    {
        HideAllPanels();
        NoUpdatePanel.Visibility = Visibility.Visible;
        NoUpdateMsg.Text = I18n.T("Update.UpToDateMsg");
        NoUpdateVersionLine.Text = "v" + UpdateService.CurrentVersion;
        CloseBtn.Visibility = Visibility.Visible;
        AutoCheckBox.Visibility = Visibility.Visible;
    }

    private void ShowError(string detail)
    {
        HideAllPanels();
        ErrorPanel.Visibility = Visibility.Visible;
        // An empty detail falls back to the generic localized error text.
        ErrorMsg.Text = string.IsNullOrEmpty(detail) ? I18n.T("Update.Error") : detail;
        CloseBtn.Visibility = Visibility.Visible;
    }

    private void ShowUpdateAvailable()
    {
        HideAllPanels();
        InfoPanel.Visibility = Visibility.Visible;
        // _info is null only if neither a pre-fetched result nor a check result was stored, so the
        // null-conditionals keep this stage from throwing.
        CriticalBanner.Visibility = (_info?.IsCritical == true) ? Visibility.Visible : Visibility.Collapsed;
        CurrentVersionText.Text = UpdateService.CurrentVersion;
        NewVersionText.Text = _info?.Version ?? "?";
        // A size of zero or less shows a dash; for example 2_500_000 bytes goes through FormatSize
        // to "2.5 MB".
        SizeText.Text = (_info?.FileSize ?? 0) > 0 ? FormatSize(_info!.FileSize) : "—";
        ChangelogText.Text = string.IsNullOrWhiteSpace(_info?.Changelog) ? "—" : _info!.Changelog;
        LaterBtn.Visibility = Visibility.Visible;
        InstallBtn.Visibility = Visibility.Visible;
        AutoCheckBox.Visibility = Visibility.Visible;
    }

    private void ShowProgress(string label)
    {
        HideAllPanels();
        ProgressPanel.Visibility = Visibility.Visible;
        ProgressLabel.Text = label;
        DownloadProgress.Value = 0;
        DownloadProgress.IsIndeterminate = false;
        PercentText.Text = "0 %";
    }

    private async System.Threading.Tasks.Task RunCheckAsync()
    {
        var result = await UpdateService.CheckAsync(_settings.UpdateChannel);
        // The check time is saved even when the check returns null, so a failed check still counts
        // as the last check.
        _settings.LastUpdateCheck = DateTime.UtcNow;
        _settings.Save();

        if (result is null) { ShowError(I18n.T("Update.Error")); return; }

        _info = result;
        // A result that claims an update but has no version is treated as up to date.
        if (!result.UpdateAvailable || string.IsNullOrEmpty(result.Version)) ShowNoUpdate();
        else ShowUpdateAvailable();
    }

    // ----- buttons -----

    private void Later_Click(object sender, RoutedEventArgs e)
    {
        SaveFooterSettings();
        Close();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        SaveFooterSettings();
        Close();
    }

    private void SaveFooterSettings()
    {
        // The checkbox is visible only in the no-update and update-available stages, so closing
        // from the checking or error stage leaves the stored setting unchanged.
        if (AutoCheckBox.Visibility != Visibility.Visible) return;
        _settings.AutoCheckUpdates = AutoCheckBox.IsChecked == true;
        _settings.Save();
    }

    private async void Install_Click(object sender, RoutedEventArgs e)
    {
        if (_info is null) return;
        SaveFooterSettings();

        _cts = new System.Threading.CancellationTokenSource();
        try
        {
            ShowProgress(I18n.T("Update.Downloading"));
            // Progress<T> created here posts callbacks back to the UI thread; p is read as a
            // fraction, so 0.374 shows "37 %".
            var progress = new Progress<double>(p =>
            {
                DownloadProgress.Value = p;
                PercentText.Text = $"{(int)(p * 100)} %";
            });

            // A null path means the download failed without throwing; thrown exceptions go to the
            // catch below and show their message.
            var zipPath = await UpdateService.DownloadAsync(_info, progress, _cts.Token);
            if (zipPath is null) { ShowError("Download fehlgeschlagen"); return; }

            ProgressLabel.Text = I18n.T("Update.Verifying");
            DownloadProgress.IsIndeterminate = true;
            if (!UpdateService.VerifyChecksum(zipPath, _info.Checksum))
            {
                // The rejected file is deleted, and a failed delete is ignored so the checksum
                // error is still shown.
                try { File.Delete(zipPath); } catch { }
                ShowError(I18n.T("Update.ChecksumFail"));
                return;
            }

            ProgressLabel.Text = I18n.T("Update.Installing");
            // Keeps the installing label on screen for 450 ms before the installer is launched and
            // the application shuts down.
            await System.Threading.Tasks.Task.Delay(450);

            UpdateService.LaunchInstaller(zipPath);
            Application.Current.Shutdown();
        }
        catch (Exception ex) { ShowError(ex.Message); }
    }

    private static string FormatSize(long bytes)
    {
        // Uses decimal steps of 1000, not 1024: 1_500 gives "1.5 kB" and 999 gives "999 B"; the
        // decimal separator follows the current culture.
        if (bytes >= 1_000_000_000) return $"{bytes / 1_000_000_000.0:0.0} GB";
        if (bytes >= 1_000_000) return $"{bytes / 1_000_000.0:0.0} MB";
        if (bytes >= 1_000) return $"{bytes / 1_000.0:0.0} kB";
        return $"{bytes} B";
    }

    protected override void OnClosed(EventArgs e)
    {
        // Cancels a download still in progress; does nothing if Install was never clicked.
        _cts?.Cancel();
        base.OnClosed(e);
    }
}
