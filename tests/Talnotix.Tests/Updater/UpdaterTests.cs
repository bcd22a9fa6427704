using System.Globalization;
using System.IO;
using System.Threading;
using ExitCodes;
using Localization;
using Xunit;

namespace Talnotix.Tests.Updater
{
    public class UpdaterTests
    {
        [Fact]
        public void ExitCodeIsWrittenAndReadBack()
        {
            var folder = TestPaths.NewTempDirectory();
            var store = new ExitCodeStore(folder);

            Assert.Null(store.ReadExitCode());
            store.WriteExitCode(1603);
            Assert.Equal(1603, store.ReadExitCode());

            // The Launcher's exit-code file (s0) is the one the updater polls.
            File.WriteAllText(Path.Combine(folder, "s0"), " 3010\n");
            Assert.Equal(3010, store.ReadExitCode());
            File.WriteAllText(Path.Combine(folder, "s0"), "  ");
            Assert.Null(store.ReadExitCode());
            File.WriteAllText(Path.Combine(folder, "s0"), "done");
            Assert.Null(store.ReadExitCode());
        }

        [Fact]
        public void OnlyInstallerSuccessCodesAskForARestart()
        {
            var store = new ExitCodeStore(TestPaths.NewTempDirectory());

            Assert.True(store.IsRestartCode(0));
            Assert.True(store.IsRestartCode(1641));
            Assert.True(store.IsRestartCode(3010));
            Assert.False(store.IsRestartCode(1618));
        }

        [Theory]
        [InlineData("de-DE", "Fehler", "Windows Installer Fehlercode: 1618.")]
        [InlineData("de-AT", "Fehler", "Windows Installer Fehlercode: 1618.")]
        [InlineData("en-US", "Error", "Windows Installer error code: 1618.")]
        [InlineData("fr-FR", "Error", "Windows Installer error code: 1618.")]
        public void TextsFollowTheUiCulture(string culture, string error, string codeLine)
        {
            var previous = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);

                Assert.Equal(error, LocalizedStrings.Error);
                Assert.EndsWith(codeLine, string.Format(LocalizedStrings.MsiErrorCode_1500_1618_Message, 1618));
                Assert.EndsWith(codeLine.Replace("1618", "42"), string.Format(LocalizedStrings.UpdateFailedMessage, 42));
                Assert.EndsWith(codeLine.Replace("1618", "1631"), string.Format(LocalizedStrings.MsiErrorCode_1631_Message, 1631));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }
    }
}
