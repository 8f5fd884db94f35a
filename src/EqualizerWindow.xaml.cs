/*
 * Lets the user shape the sound of a LibVLCSharp MediaPlayer. A preset list, a preamp slider and
 * one vertical slider per band all edit a single Equalizer held in _eq, and each user change is
 * pushed to the player through Apply. The _loading flag is raised whenever the code itself sets
 * control values, so the change handlers ignore those updates instead of writing them back. Apply
 * records the enabled state and chosen preset in Settings, but Settings is only saved when the
 * window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LibVLCSharp.Shared;

namespace JalleLor;

public partial class EqualizerWindow : Window
{
    private readonly MediaPlayer _player;
    private readonly Settings _settings;
    private Equalizer? _eq;
    /// <summary>
    /// Position in this list equals the band index, which RefreshFromEq relies on when it copies
    /// gains into the sliders.
    /// </summary>
    private readonly List<Slider> _bands = new();
    /// <summary>
    /// Starts true so that change handlers fired while the constructor fills the controls return
    /// early.
    /// </summary>
    private bool _loading = true;

    public EqualizerWindow(MediaPlayer player, Settings settings)
    {
        InitializeComponent();
        _player = player;
        _settings = settings;

        _loading = true;
        using (var probe = new Equalizer())
        {
            for (uint i = 0; i < probe.PresetCount; i++)
                PresetCombo.Items.Add(probe.PresetName(i));
        }
        int max = Math.Max(0, PresetCombo.Items.Count - 1);
        // Clamps the stored preset to the list: with 5 presets a stored 9 becomes 4, and with no
        // presets max stays 0.
        int sel = Math.Min((int)_settings.EqualizerPreset, max);
        PresetCombo.SelectedIndex = sel;
        EnableBox.IsChecked = _settings.EqualizerEnabled;

        // Built from the same index the combo shows, so the sliders and the selection agree; Apply
        // below sends it to the player as soon as the window opens.
        _eq = new Equalizer((uint)sel);
        BuildBandSliders();
        RefreshFromEq();
        _loading = false;

        Apply();
    }

    private void BuildBandSliders()
    {
        BandsPanel.Children.Clear();
        _bands.Clear();
        uint bands = _eq!.BandCount;
        for (uint i = 0; i < bands; i++)
        {
            var column = new StackPanel { Margin = new Thickness(7, 0, 7, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
            // Tag holds the band index as a boxed uint, which Band_Changed unboxes with (uint), so
            // it must stay that type.
            var slider = new Slider
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                Height = 190,
                Minimum = -20,
                Maximum = 20,
                Tag = i,
                Foreground = (System.Windows.Media.Brush)FindResource("Accent")
            };
            slider.ValueChanged += Band_Changed;
            _bands.Add(slider);

            float f = _eq.BandFrequency(i);
            // Frequencies of 1000 and up are shown in k with at most one decimal (3600 gives 3.6k,
            // 1000 gives 1k); lower ones are rounded to whole numbers (60 gives 60).
            string label = f >= 1000 ? $"{f / 1000:0.#}k" : $"{f:0}";
            column.Children.Add(slider);
            column.Children.Add(new TextBlock
            {
                Text = label,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 6, 0, 0),
                Foreground = (System.Windows.Media.Brush)FindResource("TextMuted"),
                FontSize = 11
            });
            BandsPanel.Children.Add(column);
        }
    }

    private void RefreshFromEq()
    {
        // Suppresses Band_Changed and Preamp_Changed so that setting slider values does not call
        // SetAmp or SetPreamp back on the equalizer.
        _loading = true;
        PreampSlider.Value = _eq!.Preamp;
        for (uint i = 0; i < _bands.Count; i++)
            _bands[(int)i].Value = _eq.Amp(i);
        _loading = false;
    }

    private void Preset_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_loading || PresetCombo.SelectedIndex < 0) return;
        // Releases the old equalizer before a new one is built from the selected preset.
        _eq?.Dispose();
        _eq = new Equalizer((uint)PresetCombo.SelectedIndex);
        RefreshFromEq();
        Apply();
    }

    private void Band_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading || sender is not Slider s) return;
        _eq!.SetAmp((float)s.Value, (uint)s.Tag);
        Apply();
    }

    private void Preamp_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading) return;
        _eq!.SetPreamp((float)PreampSlider.Value);
        Apply();
    }

    private void Enable_Changed(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        Apply();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        _eq?.Dispose();
        _eq = new Equalizer();
        _loading = true;
        // With SelectedIndex at -1, Apply leaves the previously stored preset in Settings
        // unchanged.
        PresetCombo.SelectedIndex = -1;
        _loading = false;
        RefreshFromEq();
        Apply();
    }

    private void Apply()
    {
        if (EnableBox.IsChecked == true)
            _player.SetEqualizer(_eq);
        else
        {
            // When disabled, a fresh default Equalizer is handed to the player instead of _eq, and
            // it is disposed once the call returns.
            using var off = new Equalizer();
            _player.SetEqualizer(off);
        }

        _settings.EqualizerEnabled = EnableBox.IsChecked == true;
        // Only a real selection is stored, so the settings keep the last chosen preset after a
        // reset.
        if (PresetCombo.SelectedIndex >= 0)
            _settings.EqualizerPreset = (uint)PresetCombo.SelectedIndex;
    }

    protected override void OnClosed(System.EventArgs e)
    {
        base.OnClosed(e);
        _eq?.Dispose();
        _settings.Save();
    }
}
