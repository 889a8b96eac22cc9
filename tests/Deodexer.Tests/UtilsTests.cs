/*
 * Checks the Utils helpers on fixed strings and on fake folder layouts of empty files under a
 * fresh temp folder, adding or deleting files to see which path each helper picks. The zip test
 * builds a two-entry apk and checks that the dex contents are swapped.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Deodexer.Tests
{
    public class UtilsTests
    {
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Makes missing parent folders first, so a deep path like oat/arm/X.odex needs only one
        /// call.
        /// </summary>
        private static void Touch(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "");
        }

        [Fact]
        public void GetNameAndClassesSplitsAtColonOrDefaultsToClassesDex()
        {
            // The directory part is dropped and the dex entry follows the colon; with no colon the
            // entry defaults to classes.dex.
            Assert.Equal(new[] { "framework.jar", "classes2.dex" },
                Utils.getNameAndClasses("/system/framework/framework.jar:classes2.dex"));
            Assert.Equal(new[] { "core-oj.jar", "classes.dex" },
                Utils.getNameAndClasses("/system/framework/core-oj.jar"));
        }

        [Fact]
        public void GetLinesCountsListDexEntries()
        {
            // Two lines ending in a newline count as 2, so the empty piece after the last newline
            // is not counted.
            Assert.Equal(2, Utils.getLines("/system/app/X/X.apk\n/system/app/X/X.apk:classes2.dex\n"));
        }

        [Fact]
        public void GetSmaliBaksmaliVersionTakesTheSecondWordWithoutDots()
        {
            // The second word, 2.2.7, becomes 227 once its dots are dropped.
            Assert.Equal("227", Utils.getSmaliBaksmaliVersion("baksmali 2.2.7 (http://smali.org)"));
        }

        [Fact]
        public void GetApkPathFromOdexTakesApkBeforeJarAndNullWhenNeither()
        {
            // The archive is sought in app/X, the folder holding oat, two levels above the arm
            // folder.
            string app = Path.Combine(NewFolder(), "app", "X");
            string odex = Path.Combine(app, "oat", "arm", "X.odex");
            Touch(odex);
            Touch(Path.Combine(app, "X.apk"));
            Touch(Path.Combine(app, "X.jar"));

            Assert.Equal(Path.Combine(app, "X.apk"), Path.GetFullPath(Utils.getApkPathFromOdex(odex)));
            // Deleting the apk, then the jar, shows the apk is preferred, the jar is the fallback,
            // and null follows.
            File.Delete(Path.Combine(app, "X.apk"));
            Assert.Equal(Path.Combine(app, "X.jar"), Path.GetFullPath(Utils.getApkPathFromOdex(odex)));
            File.Delete(Path.Combine(app, "X.jar"));
            Assert.Null(Utils.getApkPathFromOdex(odex));
        }

        [Fact]
        public void GetJarPathFromOatLooksBesideTheArchFolder()
        {
            string framework = Path.Combine(NewFolder(), "framework");
            string oat = Path.Combine(framework, "arm", "boot-framework.oat");
            Touch(oat);

            Assert.Null(Utils.getJarPathFromOat(oat, "framework.jar"));
            Touch(Path.Combine(framework, "framework.jar"));
            // The jar is sought beside the arm folder; only the file name of the second argument
            // matters, so a full device path works.
            Assert.Equal(Path.Combine(framework, "framework.jar"),
                Path.GetFullPath(Utils.getJarPathFromOat(oat, "/system/framework/framework.jar")));
        }

        [Fact]
        public void ZipFileReplacesTheClassesEntry()
        {
            string dir = NewFolder();
            string apk = Path.Combine(dir, "X.apk");
            using (ZipArchive archive = ZipFile.Open(apk, ZipArchiveMode.Create))
            {
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("classes.dex").Open()))
                    w.Write("old");
                archive.CreateEntry("AndroidManifest.xml");
            }
            string dex = Path.Combine(dir, "classes.dex");
            File.WriteAllText(dex, "new");

            Utils.zipFile(apk, dex);

            using (ZipArchive archive = ZipFile.OpenRead(apk))
            {
                // A count of two shows the dex entry was replaced, not added as a duplicate.
                Assert.Equal(2, archive.Entries.Count);
                Assert.NotNull(archive.GetEntry("AndroidManifest.xml"));
                using (StreamReader r = new StreamReader(archive.GetEntry("classes.dex").Open()))
                    Assert.Equal("new", r.ReadToEnd());
            }
        }
    }
}
