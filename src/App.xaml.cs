using System;
using System.Windows;

namespace JalleLor
{
    /// <summary>
    /// Anwendungslogik.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until OnStartup has loaded it.
        /// </summary>
        public static Settings AppSettings { get; private set; } = null!;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                AppSettings = Settings.Load();
                // Sprache setzen (Static I18n)
                I18n.Language = string.IsNullOrEmpty(AppSettings.Language) ? "de" : AppSettings.Language;
                // Theme laden (VOR dem Setup, damit das Setup das Theme anwendet)
                ApplyTheme(string.IsNullOrEmpty(AppSettings.Theme) ? "Dark" : AppSettings.Theme);

                if (!AppSettings.SetupCompleted)
                {
                    // The setup is the only window yet; closing it must not end the app.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    var setupWindow = new SetupWindow(AppSettings);
                    bool? result = setupWindow.ShowDialog();
                    // Both false and null (window closed without a result) end the app.
                    if (result != true)
                    {
                        Shutdown();
                        return;
                    }
                    // Nach Setup: Sprache und Theme erneut anwenden (falls geändert)
                    I18n.Language = AppSettings.Language;
                    ApplyTheme(AppSettings.Theme);
                    // The flag is saved only after a confirmed setup, so a cancelled setup appears
                    // again on the next launch.
                    AppSettings.SetupCompleted = true;
                    AppSettings.Save();
                }

                var main = new MainWindow();
                MainWindow = main;
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                main.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("JalleLor konnte nicht starten:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Startfehler", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
            }
        }

        /// <summary>Theme wechseln: Lädt *.xaml aus dem Themes-Ordner.</summary>
        public static void ApplyTheme(string themeName)
        {
            try
            {
                var uri = new Uri($"pack://application:,,,/Themes/{themeName}.xaml", UriKind.Absolute);
                // Assigning Source loads the file here, so a missing or broken theme throws before
                // slot 0 is touched and the current theme stays.
                var dict = new ResourceDictionary { Source = uri };
                var appResources = Current.Resources;
                // Ersetze das Theme-Dictionary (MergedDictionaries[0])
                if (appResources.MergedDictionaries.Count > 0)
                    appResources.MergedDictionaries[0] = dict;
                else
                    appResources.MergedDictionaries.Add(dict);
            }
            catch (Exception)
            {
                // Falls Theme nicht geladen werden kann, bisheriges Theme beibehalten
            }
        }
    }
}
