/*
 * Saves a tool path on the shared Default instance, then restores and saves the earlier value so
 * the user's setting is kept.
 */
using Xunit;

namespace Deodexer.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedToolPathOutlivesARestart()
        {
            string before = Properties.Settings.Default.baksmaliPath;
            try
            {
                Properties.Settings.Default.baksmaliPath = "/tools/baksmali.jar";
                Properties.Settings.Default.Save();

                // A new instance can only know the saved value.
                Assert.Equal("/tools/baksmali.jar", new Properties.Settings().baksmaliPath);
            }
            finally
            {
                Properties.Settings.Default.baksmaliPath = before;
                Properties.Settings.Default.Save();
            }
        }
    }
}
