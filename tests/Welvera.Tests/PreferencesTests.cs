/*
 * Checks that Preferences.Save writes a settings file in which the username and password do not
 * appear as plain text. It also checks that a fresh Preferences instance reads every saved field
 * back unchanged.
 */
using System.IO;
using Welvera.Models;
using Xunit;

namespace Welvera.Tests
{
    public class PreferencesTests
    {
        [Fact]
        public void SavedPreferencesAreEncryptedAndReadBack()
        {
            Preferences saved = new Preferences();
            saved.username = "reader@example.org";
            saved.password = "s3cret pass";
            saved.computerName = "desk";
            saved.folderLocation = Path.Combine(Path.GetTempPath(), "welvera-prefs-test");
            saved.unixDateTimeWhenLastGetFilesWasFinishedFully = 1700000000;
            saved.firstFullSynchronizationOfGetFilesWasMade = true;
            saved.Save();

            // The settings file at ConfigFullFileName is shared, so this test overwrites whatever
            // settings were stored there before it ran.
            string xml = File.ReadAllText(Preferences.ConfigFullFileName);
            Assert.DoesNotContain("reader@example.org", xml);
            Assert.DoesNotContain("s3cret", xml);

            // The new instance is built with no arguments, so these assertions pass only if
            // construction loads the file that Save just wrote.
            Preferences read = new Preferences();
            Assert.Equal("reader@example.org", read.username);
            Assert.Equal("s3cret pass", read.password);
            Assert.Equal("desk", read.computerName);
            Assert.Equal(saved.folderLocation, read.folderLocation);
            Assert.Equal(1700000000, read.unixDateTimeWhenLastGetFilesWasFinishedFully);
            Assert.True(read.firstFullSynchronizationOfGetFilesWasMade);
        }
    }
}
