using System;
using System.Threading.Tasks;
using System.Windows;
using LibVLCSharp.Shared;

namespace JalleLor;

/// <summary>Hauptfenster: besitzt den Player und öffnet die übrigen Fenster.</summary>
public partial class MainWindow : Window
{
    private readonly LibVLC _libVlc;
    private readonly MediaPlayer _player;

    public MainWindow()
    {
        InitializeComponent();
        Core.Initialize();
        _libVlc = new LibVLC();
        _player = new MediaPlayer(_libVlc);

        Title = I18n.T("Empty.Title");
        FileMenu.Header = I18n.T("Menu.File");
        OpenStreamItem.Header = I18n.T("Empty.OpenStream");
        AudioMenu.Header = I18n.T("Menu.Audio");
        VideoMenu.Header = I18n.T("Menu.Video");
        HelpMenu.Header = I18n.T("Menu.Help");
        CheckUpdateItem.Header = I18n.T("Menu.CheckUpdate");

        // Runs once the window is on screen, so an update window can take it as its owner.
        if (App.AppSettings.AutoCheckUpdates) ContentRendered += async (_, _) => await CheckUpdatesOnStartupAsync();
    }

    /// <summary>The startup check: a failed check or no update shows nothing.</summary>
    private async Task CheckUpdatesOnStartupAsync()
    {
        var settings = App.AppSettings;
        var info = await UpdateService.CheckAsync(settings.UpdateChannel);
        // Stored as for a manual check, a failed one included.
        settings.LastUpdateCheck = DateTime.UtcNow;
        settings.Save();
        // UpdateWindow's rule: a reported update with an empty version is no update.
        if (info is null || !info.UpdateAvailable || string.IsNullOrEmpty(info.Version)) return;
        new UpdateWindow(settings, info) { Owner = this }.ShowDialog();
    }

    /// <summary>Plays a URL or the full path of a file; Cancel or a blank entry does nothing.</summary>
    private void OpenStream_Click(object sender, RoutedEventArgs e)
    {
        var text = InputDialog.Ask(this, I18n.T("Empty.OpenStream"), I18n.T("Empty.KeyOpenStream"))?.Trim();
        if (string.IsNullOrEmpty(text)) return;
        if (!Uri.TryCreate(text, UriKind.Absolute, out var uri))
        {
            MessageBox.Show(this, "Ungültige Adresse:\n" + text, I18n.T("Empty.OpenStream"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The panel's handle exists once the window is shown, so it is handed over here.
        _player.Hwnd = VideoPanel.Handle;
        using var media = new Media(_libVlc, uri);
        _player.Play(media);
    }

    private void Equalizer_Click(object sender, RoutedEventArgs e) =>
        new EqualizerWindow(_player, App.AppSettings) { Owner = this }.ShowDialog();

    private void VideoAdjust_Click(object sender, RoutedEventArgs e) =>
        new VideoAdjustWindow(_player, App.AppSettings) { Owner = this }.ShowDialog();

    private void CheckUpdate_Click(object sender, RoutedEventArgs e) =>
        new UpdateWindow(App.AppSettings) { Owner = this }.ShowDialog();

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        _player.Dispose();
        _libVlc.Dispose();
    }
}
