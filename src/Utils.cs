/*
 * Static helpers for the deodexing work. They toggle WPF controls, parse text from tool output,
 * find the apk or jar that belongs to an odex or oat file, replace a dex entry inside an archive
 * and delete folder trees. Path lookups return null and log a warning when nothing matches.
 * zipFile logs exceptions instead of throwing them. Deletion goes through Win32 calls with a
 * "\\?\" prefix.
 */
using System;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.IO.Compression;

namespace Deodexer
{
    class Utils
    {
        const string TAG = "Utils";

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a delete call returned false.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool DeleteFileW(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool RemoveDirectoryW(string lpPathName);

        public static string getOsBit()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return "64bit";
            }
            else
            {
                return "32bit";
            }
        }

        public static void enableCheckboxes(params CheckBox[] checkBox)
        {
            foreach (CheckBox chkBox in checkBox)
            {
                chkBox.IsEnabled = true;
            }
        }

        public static void disableCheckboxes(params CheckBox[] checkBox)
        {
            foreach (CheckBox chkBox in checkBox)
            {
                chkBox.IsEnabled = false;
            }
        }

        public static void enableButtons(params Button[] button)
        {
            foreach (Button btn in button)
            {
                btn.IsEnabled = true;
            }
        }

        public static void disableButtons(params Button[] button)
        {
            foreach (Button btn in button)
            {
                btn.IsEnabled = false;
            }
        }

        public static void enableAndCheck(CheckBox checkBox)
        {
            checkBox.IsEnabled = true;
            checkBox.IsChecked = true;
        }

        /// <summary>
        /// Counts '\n' characters. "a\nb\n" splits into 3 parts and gives 2, "a\nb" gives 1 and an
        /// empty string gives 0.
        /// </summary>
        public static int getLines(string output)
        {
            return output.Split('\n').GetLength(0) - 1;
        }

        public static string[] getNameAndClasses(string output)
        {
            // Uses the text after the last '/' (the whole string if there is none). It splits at
            // the first ':', so "x/app.apk:classes2.dex" gives ["app.apk", "classes2.dex"].
            // Without a ':' the second element defaults to "classes.dex".
            if (output.Substring(output.LastIndexOf("/") + 1).Contains(":"))
            {
                return output.Substring(output.LastIndexOf("/") + 1).Split(new[] { ':' }, 2);
            }
            return new string[] { output.Substring(output.LastIndexOf("/") + 1), "classes.dex" };
        }

        public static string getOatNameFromBoot(string fullOatName)
        {
            // Removes every "boot-" occurrence, e.g. "boot-core.oat" becomes "core.oat".
            return fullOatName.Replace("boot-", "");
        }

        public static string getBuildPropFile(string path)
        {
            return path + "\\build.prop";
        }

        public static string getSmaliBaksmaliVersion(string version)
        {
            // Takes the second space-separated word and strips its dots, so "baksmali 2.1.3" gives
            // "213". Input with fewer than two words throws.
            return version.Split(' ')[1].Replace(".", string.Empty);
        }

        public static void zipFile(string apkFile, string classes)
        {
            try
            {
                // FileMode.Open throws when the archive is missing. The catch below logs that
                // instead of passing it to the caller.
                using (System.IO.FileStream zipToOpen = new System.IO.FileStream(apkFile, System.IO.FileMode.Open))
                {
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(zipToOpen, System.IO.Compression.ZipArchiveMode.Update))
                    {
                        // The entry is looked up by the bare file name of classes. GetEntry yields
                        // null when there is none, and Contains(null) is false, so only an
                        // existing entry is deleted before the file on disk is added under that
                        // name.
                        System.IO.Compression.ZipArchiveEntry classesEntry = archive.GetEntry(System.IO.Path.GetFileName(classes));
                        if (archive.Entries.Contains(classesEntry))
                        {
                            classesEntry.Delete();
                        }
                        archive.CreateEntryFromFile(classes, System.IO.Path.GetFileName(classes));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        public static string getApkPathFromOdex(string odexFile)
        {
            // This will also work on JAR files => returns apk / jar file
            string filePath = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(
                                System.IO.Path.GetDirectoryName(odexFile)))
                                + "\\" + System.IO.Path.GetFileNameWithoutExtension(odexFile);
            // For "C:\s\app\Foo\oat\arm\Foo.odex", three parent steps reach "C:\s\app\Foo", giving
            // "C:\s\app\Foo\Foo". The .apk is tried before the .jar.
            if (System.IO.File.Exists(filePath + ".apk"))
            {
                return filePath + ".apk";
            }
            if (System.IO.File.Exists(filePath + ".jar"))
            {
                return filePath + ".jar";
            }
            Log.w(TAG, "getApkPathFromOdex() returned null!");
            return null;
        }

        public static string getJarPathFromOat(string oatFile, string name)
        {
            // For "C:\fw\arm\boot.oat" with name "/system/framework/core.jar", this builds
            // "C:\fw\core.jar", since GetFileName also splits on '/'.
            string filePath = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(oatFile))
                                + "\\" + System.IO.Path.GetFileName(name);
            if (System.IO.File.Exists(filePath))
            {
                return filePath;
            }
            Log.w(TAG, "getJarPathFromOat() returned null!");
            return null;
        }
        
        /// <summary>
        /// Works depth-first, so a folder's contents are removed before the folder itself. A failed
        /// delete is logged with its Win32 error code and the loop goes on.
        /// </summary>
        public static void DeleteDirectory(string dir)
        {
            foreach (string file in System.IO.Directory.EnumerateFileSystemEntries(dir))
            {
                if (System.IO.Directory.Exists(file))
                {
                    DeleteDirectory(file);
                }
                else
                {
                    // The "\\?\" prefix lets paths pass the usual length limit but needs an
                    // absolute path.
                    if (!DeleteFileW("\\\\?\\" + file))
                        Log.w(TAG, "DeleteDirectory() failed to delete " +
                        "\\\\?\\" + file + " because " + Marshal.GetLastWin32Error());
                }
            }

            // RemoveDirectoryW removes only empty folders, so any earlier failed file delete makes
            // this fail as well.
            if (!RemoveDirectoryW("\\\\?\\" + dir))
                Log.w(TAG, "DeleteDirectory() failed to delete " +
                "\\\\?\\" + dir + " because " + Marshal.GetLastWin32Error());
        }
    }
}
