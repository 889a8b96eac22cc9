/*
 * Appends tagged, timestamped lines to log.txt in the executable's folder. The public one-letter
 * methods each pass a fixed level to the private writer. That writer opens the file, formats one
 * line per level and closes the file again on every call. Debug lines are kept only when the
 * debugLog setting is on.
 */
using System.IO;
using System;
using System.Windows.Forms;

namespace Deodexer
{
    public class Log
    {
        private const int DEBUG = 0;
        private const int INFO = 1;
        private const int WARNING = 2;
        private const int ERROR = 3;

        /// <summary>
        /// The private constructor leaves only the static methods usable.
        /// </summary>
        private Log()
        {
        }

        private static void log(string tag, string msg, int type)
        {
            // Any failure opening or writing the file is swallowed, so logging never throws into
            // callers.
            try
            {
                // File.AppendText creates the file if it is missing. The file is opened and closed
                // on every call, so no handle is held between calls.
                using (StreamWriter w = File.AppendText(Path.GetDirectoryName(Application.ExecutablePath) + "\\log.txt"))
                {
                    string output = null;
                    switch (type)
                    {
                        case DEBUG:
                            // With debugLog off, output stays null and nothing is written, though
                            // the file has still been opened or created.
                            if (Properties.Settings.Default.debugLog == true)
                                output = String.Format("D/{0}({1}): {2}", tag, DateTime.Now, msg);
                            break;

                        case INFO:
                            output = String.Format("I/{0}({1}): {2}", tag, DateTime.Now, msg);
                            break;

                        case WARNING:
                            output = String.Format("W/{0}({1}): {2}", tag, DateTime.Now, msg);
                            break;

                        case ERROR:
                            output = String.Format("E/{0}({1}): {2}", tag, DateTime.Now, msg);
                            break;

                        default:
                            return;
                    }
                    // WriteLine plus the extra "\n" leaves a blank line after each entry, e.g.
                    // "W/Utils(<time>): msg" followed by an empty line.
                    if (output != null)
                        w.WriteLine(output + "\n");
                }
            }
            catch (Exception)
            {
                //ignore exceptions
            }
        }
        public static void d(string tag, string msg)
        {
            log(tag, msg, DEBUG);
        }

        public static void i(string tag, string msg)
        {
            log(tag, msg, INFO);
        }

        public static void w(string tag, string msg)
        {
            log(tag, msg, WARNING);
        }

        public static void e(string tag, string msg)
        {
            log(tag, msg, ERROR);
        }
    }
}
