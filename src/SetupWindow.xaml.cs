using System.Windows;

namespace JalleLor;

/// <summary>
/// Einrichtung beim ersten Start: Sprache, dann Theme. Die Wahl landet erst bei "Fertig" in den
/// Einstellungen; App speichert und übernimmt sie danach.
/// </summary>
public partial class SetupWindow : Window
{
    private const int StepCount = 2;
    private readonly Settings _settings;
    private int _step = 1;

    public SetupWindow(Settings settings)
    {
        InitializeComponent();
        _settings = settings;

        // Radio buttons in the same panel form one group, so each step has its own.
        EnglishRadio.IsChecked = _settings.Language == "en";
        GermanRadio.IsChecked = _settings.Language != "en";
        LightRadio.IsChecked = _settings.Theme == "Light";
        DarkRadio.IsChecked = _settings.Theme != "Light";

        ApplyTexts();
        ShowStep();
    }

    private void ApplyTexts()
    {
        Title = I18n.T("Setup.Title");
        HeadingText.Text = I18n.T("Setup.Title");
        LanguageTitle.Text = I18n.T("Setup.LanguageTitle");
        LanguageDesc.Text = I18n.T("Setup.LanguageDesc");
        ThemeTitle.Text = I18n.T("Setup.ThemeTitle");
        ThemeDesc.Text = I18n.T("Setup.ThemeDesc");
        DarkRadio.Content = I18n.T("Setup.ThemeDark");
        LightRadio.Content = I18n.T("Setup.ThemeLight");
        MoreSoonText.Text = I18n.T("Setup.MoreSoon");
        BackBtn.Content = I18n.T("Setup.Back");
        NextBtn.Content = I18n.T("Setup.Next");
        FinishBtn.Content = I18n.T("Setup.Finish");
    }

    private void ShowStep()
    {
        StepText.Text = I18n.T("Setup.Step", _step, StepCount);
        LanguagePanel.Visibility = _step == 1 ? Visibility.Visible : Visibility.Collapsed;
        ThemePanel.Visibility = _step == 2 ? Visibility.Visible : Visibility.Collapsed;
        BackBtn.Visibility = _step > 1 ? Visibility.Visible : Visibility.Collapsed;
        NextBtn.Visibility = _step < StepCount ? Visibility.Visible : Visibility.Collapsed;
        FinishBtn.Visibility = _step == StepCount ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        _step--;
        ShowStep();
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        _step++;
        ShowStep();
    }

    private void Finish_Click(object sender, RoutedEventArgs e)
    {
        _settings.Language = EnglishRadio.IsChecked == true ? "en" : "de";
        _settings.Theme = LightRadio.IsChecked == true ? "Light" : "Dark";
        // Closes the dialog; closing it any other way leaves the result null and App ends.
        DialogResult = true;
    }
}
