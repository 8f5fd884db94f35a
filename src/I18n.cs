/*
 * Provides the UI texts for the player in German and English through T, which looks a key up in
 * the table for the current Language. A lookup falls back first to the German table and then to
 * the key itself, so T always returns a string. The overload with arguments feeds the found text
 * into string.Format to fill the {0}-style placeholders.
 */
using System.Collections.Generic;

namespace JalleLor;

public static class I18n
{
    /// <summary>
    /// Selects the table T reads from; any string is accepted, and a value without its own table,
    /// such as "fr", simply makes T use the German texts. The dictionary uses the default
    /// case-sensitive comparer, so "EN" also falls back to German. Because T reads this on every
    /// call, a change affects only texts fetched afterwards.
    /// </summary>
    public static string Language { get; set; } = "de";

    /// <summary>
    /// Outer keys are language codes and inner keys follow an Area.Name pattern. An underscore in a
    /// menu text marks the WPF access key, so "_File" is underlined at F and reachable with Alt+F.
    /// Entries such as Setup.Step and Update.NoUpdate contain composite-format placeholders and are
    /// meant for the overload of T that takes arguments.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Texts = new()
    {
        ["de"] = new()
        {
            ["Menu.File"] = "_Datei",
            ["Menu.Playback"] = "_Wiedergabe",
            ["Menu.Audio"] = "_Audio",
            ["Menu.Video"] = "_Video",
            ["Menu.Subtitles"] = "_Untertitel",
            ["Menu.View"] = "_Ansicht",
            ["Menu.Help"] = "_Hilfe",
            ["Menu.CheckUpdate"] = "Auf Update prüfen…",
            ["Menu.About"] = "Über",
            ["Status.Ready"] = "Bereit",
            ["Status.Initializing"] = "Initialisiere Player…",
            ["Status.Stopped"] = "Gestoppt",
            ["Empty.Drop"] = "Datei öffnen oder hierher ziehen",
            ["Empty.Hint"] = "Strg+O · Strg+N (Stream) · Doppelklick = Vollbild",

            // Setup wizard
            ["Setup.Title"] = "Willkommen bei JalleLor",
            ["Setup.LanguageTitle"] = "Sprache auswählen",
            ["Setup.LanguageDesc"] = "Welche Sprache möchten Sie verwenden?",
            ["Setup.ThemeTitle"] = "Erscheinungsbild wählen",
            ["Setup.ThemeDesc"] = "Welches Theme gefällt Ihnen besser?",
            ["Setup.ThemeDark"] = "Dunkel",
            ["Setup.ThemeLight"] = "Hell",
            ["Setup.MoreSoon"] = "(weitere Optionen folgen später)",
            ["Setup.Next"] = "Weiter",
            ["Setup.Back"] = "Zurück",
            ["Setup.Finish"] = "Fertig",
            ["Setup.Step"] = "Schritt {0} von {1}",

            // Updates
            ["Update.MenuTitle"] = "Updates",
            ["Update.Title"] = "Update verfügbar",
            ["Update.NoUpdateTitle"] = "Alles aktuell",
            ["Update.NoUpdate"] = "Sie verwenden bereits die aktuelle Version ({0}).",
            ["Update.Checking"] = "Suche nach Updates…",
            ["Update.CheckingDesc"] = "Verbinde mit dem Update-Server…",
            ["Update.Error"] = "Update-Server nicht erreichbar.",
            ["Update.CurrentVersion"] = "Aktuelle Version",
            ["Update.NewVersion"] = "Neue Version",
            ["Update.Size"] = "Größe",
            ["Update.Changelog"] = "Neuerungen",
            ["Update.InstallNow"] = "Jetzt aktualisieren",
            ["Update.Later"] = "Später",
            ["Update.Close"] = "Schließen",
            ["Update.Downloading"] = "Lade Update herunter…",
            ["Update.Verifying"] = "Überprüfe Download…",
            ["Update.Installing"] = "Installiere und starte neu…",
            ["Update.ChecksumFail"] = "Prüfsumme stimmt nicht – Download verworfen.",
            ["Update.Critical"] = "WICHTIGES SICHERHEITSUPDATE",
            ["Update.AutoCheck"] = "Beim Starten automatisch nach Updates suchen",
            ["Update.Channel"] = "Kanal",
            ["Update.UpToDateMsg"] = "Sie verwenden die neueste Version.",
            ["Update.AllGood"] = "Alles auf dem neuesten Stand 🎉",

            // Einstellungen
            ["Settings.Title"] = "Einstellungen",
            ["Settings.Menu"] = "Einstellungen…",
            ["Settings.Appearance"] = "Erscheinungsbild",
            ["Settings.Language"] = "Sprache",
            ["Settings.UpdatesSection"] = "Updates",
            ["Settings.Save"] = "Speichern",
            ["Settings.Cancel"] = "Abbrechen",

            // Leerer Player / Startseite
            ["Empty.Title"] = "JalleLor",
            ["Empty.Subtitle"] = "Datei öffnen oder hier hineinziehen",
            ["Empty.OpenFile"] = "Datei öffnen",
            ["Empty.OpenStream"] = "Stream öffnen",
            ["Empty.KeyOpenFile"] = "Datei öffnen",
            ["Empty.KeyOpenStream"] = "Netzwerk-Stream",
            ["Empty.KeyPlayPause"] = "Play / Pause",
            ["Empty.KeyFullscreen"] = "Vollbild",

            // Watch Together
            ["Watch.Menu"] = "Watch Together…"
        },
        ["en"] = new()
        {
            ["Menu.File"] = "_File",
            ["Menu.Playback"] = "_Playback",
            ["Menu.Audio"] = "_Audio",
            ["Menu.Video"] = "_Video",
            ["Menu.Subtitles"] = "_Subtitles",
            ["Menu.View"] = "Vie_w",
            ["Menu.Help"] = "_Help",
            ["Menu.CheckUpdate"] = "Check for updates…",
            ["Menu.About"] = "About",
            ["Status.Ready"] = "Ready",
            ["Status.Initializing"] = "Initializing player…",
            ["Status.Stopped"] = "Stopped",
            ["Empty.Drop"] = "Open a file or drop one here",
            ["Empty.Hint"] = "Ctrl+O · Ctrl+N (stream) · Double-click = fullscreen",

            // Setup wizard
            ["Setup.Title"] = "Welcome to JalleLor",
            ["Setup.LanguageTitle"] = "Choose your language",
            ["Setup.LanguageDesc"] = "Which language would you like to use?",
            ["Setup.ThemeTitle"] = "Choose your theme",
            ["Setup.ThemeDesc"] = "Which appearance do you prefer?",
            ["Setup.ThemeDark"] = "Dark",
            ["Setup.ThemeLight"] = "Light",
            ["Setup.MoreSoon"] = "(more options coming later)",
            ["Setup.Next"] = "Next",
            ["Setup.Back"] = "Back",
            ["Setup.Finish"] = "Finish",
            ["Setup.Step"] = "Step {0} of {1}",

            // Updates
            ["Update.MenuTitle"] = "Updates",
            ["Update.Title"] = "Update available",
            ["Update.NoUpdateTitle"] = "Up to date",
            ["Update.NoUpdate"] = "You're already on the latest version ({0}).",
            ["Update.Checking"] = "Checking for updates…",
            ["Update.CheckingDesc"] = "Connecting to update server…",
            ["Update.Error"] = "Update server unreachable.",
            ["Update.CurrentVersion"] = "Current version",
            ["Update.NewVersion"] = "New version",
            ["Update.Size"] = "Size",
            ["Update.Changelog"] = "What's new",
            ["Update.InstallNow"] = "Update now",
            ["Update.Later"] = "Later",
            ["Update.Close"] = "Close",
            ["Update.Downloading"] = "Downloading update…",
            ["Update.Verifying"] = "Verifying download…",
            ["Update.Installing"] = "Installing and restarting…",
            ["Update.ChecksumFail"] = "Checksum mismatch – download discarded.",
            ["Update.Critical"] = "IMPORTANT SECURITY UPDATE",
            ["Update.AutoCheck"] = "Check for updates automatically on startup",
            ["Update.Channel"] = "Channel",
            ["Update.UpToDateMsg"] = "You're running the latest version.",
            ["Update.AllGood"] = "All up to date 🎉",

            // Settings
            ["Settings.Title"] = "Settings",
            ["Settings.Menu"] = "Settings…",
            ["Settings.Appearance"] = "Appearance",
            ["Settings.Language"] = "Language",
            ["Settings.UpdatesSection"] = "Updates",
            ["Settings.Save"] = "Save",
            ["Settings.Cancel"] = "Cancel",

            // Empty player / Start page
            ["Empty.Title"] = "JalleLor",
            ["Empty.Subtitle"] = "Open a file or drop one here",
            ["Empty.OpenFile"] = "Open file",
            ["Empty.OpenStream"] = "Open stream",
            ["Empty.KeyOpenFile"] = "Open file",
            ["Empty.KeyOpenStream"] = "Network stream",
            ["Empty.KeyPlayPause"] = "Play / Pause",
            ["Empty.KeyFullscreen"] = "Fullscreen",

            // Watch Together
            ["Watch.Menu"] = "Watch Together…"
        }
    };

    /// <summary>
    /// Resolves a key in three steps. It first tries the current Language, then the "de" table, and
    /// finally returns the key itself. A missing text therefore shows up on screen as its key, for
    /// example "Menu.Foo", rather than causing an exception.
    /// </summary>
    public static string T(string key)
    {
        // Both lookups must succeed. An unknown language or a key missing from that language's
        // table both fall through to the German lookup.
        if (Texts.TryGetValue(Language, out var d) && d.TryGetValue(key, out var v))
            return v;
        // Assumes the "de" table is always present, since the indexer would throw otherwise.
        return Texts["de"].TryGetValue(key, out var fb) ? fb : key;
    }

    /// <summary>
    /// For Language "en", T("Setup.Step", 2, 3) finds "Step {0} of {1}" and returns "Step 2 of 3".
    /// string.Format throws a FormatException when the text names a placeholder index without a
    /// matching argument. A call with only a key binds to the single-argument overload instead of
    /// this one.
    /// </summary>
    public static string T(string key, params object[] args) => string.Format(T(key), args);
}
