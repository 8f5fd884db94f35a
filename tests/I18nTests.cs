using Xunit;

namespace JalleLor.Tests;

public class I18nTests
{
    [Fact]
    public void LooksUpTheLanguageThenGermanThenTheKey()
    {
        try
        {
            I18n.Language = "en";
            Assert.Equal("_File", I18n.T("Menu.File"));
            Assert.Equal("Step 1 of 2", I18n.T("Setup.Step", 1, 2));

            // An unknown language falls back to German; a key no table holds comes back as itself.
            I18n.Language = "fr";
            Assert.Equal("_Datei", I18n.T("Menu.File"));
            Assert.Equal("No.Such.Key", I18n.T("No.Such.Key"));
        }
        finally
        {
            I18n.Language = "de";
        }
    }
}
