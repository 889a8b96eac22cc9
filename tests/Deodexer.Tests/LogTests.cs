/*
 * Verifies what the Log methods write to log.txt beside the executable. Each test logs a fresh
 * GUID, so entries left by earlier runs cannot satisfy an assertion, and then rereads the whole
 * file. The debug test changes the shared debugLog setting and puts the earlier value back in
 * finally, even if logging throws.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// Every test may write log.txt, and the log tests read it back, so none run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Deodexer.Tests
{
    public class LogTests
    {
        private static string LogText()
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "log.txt"));
        }

        [Fact]
        public void DebugEntriesAreWrittenOnlyWhileDebugLogIsOn()
        {
            bool before = Properties.Settings.Default.debugLog;
            string off = Guid.NewGuid().ToString(), on = Guid.NewGuid().ToString();
            try
            {
                Properties.Settings.Default.debugLog = false;
                Log.d("LogTests", off);
                Properties.Settings.Default.debugLog = true;
                Log.d("LogTests", on);
            }
            finally
            {
                Properties.Settings.Default.debugLog = before;
            }

            Assert.DoesNotContain(off, LogText());
            // The entry must show the letter, a slash, the tag, any text in parentheses, a colon
            // and then the message.
            Assert.Matches(@"D/LogTests\(.*\): " + on, LogText());
        }

        [Fact]
        public void InfoWarningAndErrorEntriesCarryTheirLetterTagAndMessage()
        {
            string msg = Guid.NewGuid().ToString();
            Log.i("LogTests", msg);
            Log.w("LogTests", msg);
            Log.e("LogTests", msg);

            foreach (string letter in new[] { "I", "W", "E" })
                Assert.Matches(letter + @"/LogTests\(.*\): " + msg, LogText());
        }
    }
}
