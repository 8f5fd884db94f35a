/*
 * A live editor for the LibVLC video adjustment: an enable switch and five sliders. Each change is
 * written into the shared Settings object and sent straight to the MediaPlayer. The _loading flag
 * keeps handlers quiet while code sets values. Settings are saved to disk only when the window
 * closes.
 */
using LibVLCSharp.Shared;
using System.Windows;

namespace JalleLor;

/// <summary>Schalter + Regler (Helligkeit/Kontrast/Sättigung/Farbton/Gamma) mit Live-Vorschau.</summary>
public partial class VideoAdjustWindow : Window
{
    private readonly MediaPlayer _player;
    private readonly Settings _settings;
    /// <summary>
    /// Starts true because each slider assignment in the constructor raises Changed. Otherwise
    /// Apply would run before later sliders hold their stored values and would write their defaults
    /// into the settings.
    /// </summary>
    private bool _loading = true;

    public VideoAdjustWindow(MediaPlayer player, Settings settings)
    {
        _player = player;
        _settings = settings;
        InitializeComponent();

        EnableBox.IsChecked = _settings.VideoAdjustEnabled;
        BrightnessSlider.Value = _settings.VideoBrightness;
        ContrastSlider.Value = _settings.VideoContrast;
        SaturationSlider.Value = _settings.VideoSaturation;
        HueSlider.Value = _settings.VideoHue;
        GammaSlider.Value = _settings.VideoGamma;

        _loading = false;
        UpdateLabels();
        // Sends the stored values to the player even if the user changes nothing.
        Apply();
    }

    private void Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading) return;
        UpdateLabels();
        Apply();
    }

    private void Enable_Changed(object sender, RoutedEventArgs e)
    {
        // The checkbox has no value label, so only Apply is needed.
        if (_loading) return;
        Apply();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Suppresses the per-slider Apply so one Apply runs after all five values are set. The
        // enable checkbox is left as it is.
        _loading = true;
        BrightnessSlider.Value = 1.0;
        ContrastSlider.Value = 1.0;
        SaturationSlider.Value = 1.0;
        HueSlider.Value = 0.0;
        GammaSlider.Value = 1.0;
        _loading = false;
        UpdateLabels();
        Apply();
    }

    private void UpdateLabels()
    {
        BrightnessVal.Text = BrightnessSlider.Value.ToString("0.00");
        ContrastVal.Text = ContrastSlider.Value.ToString("0.00");
        SaturationVal.Text = SaturationSlider.Value.ToString("0.00");
        // Hue is shown as a truncated whole number: 12.7 becomes "12".
        HueVal.Text = ((int)HueSlider.Value).ToString();
        GammaVal.Text = GammaSlider.Value.ToString("0.00");
    }

    private void Apply()
    {
        var enabled = EnableBox.IsChecked == true;
        _settings.VideoAdjustEnabled = enabled;
        _settings.VideoBrightness = (float)BrightnessSlider.Value;
        _settings.VideoContrast = (float)ContrastSlider.Value;
        _settings.VideoSaturation = (float)SaturationSlider.Value;
        _settings.VideoHue = (float)HueSlider.Value;
        _settings.VideoGamma = (float)GammaSlider.Value;

        // When disabled, only Enable=0 is sent, and the slider values stay in the settings. Player
        // errors are swallowed after the settings are already updated.
        try
        {
            _player.SetAdjustInt(VideoAdjustOption.Enable, enabled ? 1 : 0);
            if (enabled)
            {
                _player.SetAdjustFloat(VideoAdjustOption.Brightness, _settings.VideoBrightness);
                _player.SetAdjustFloat(VideoAdjustOption.Contrast, _settings.VideoContrast);
                _player.SetAdjustFloat(VideoAdjustOption.Saturation, _settings.VideoSaturation);
                _player.SetAdjustFloat(VideoAdjustOption.Hue, _settings.VideoHue);
                _player.SetAdjustFloat(VideoAdjustOption.Gamma, _settings.VideoGamma);
            }
        }
        catch { }
    }

    protected override void OnClosed(System.EventArgs e)
    {
        base.OnClosed(e);
        // Until the window closes, the changes live only in memory.
        _settings.Save(); // einmalig beim Schließen speichern
    }
}
