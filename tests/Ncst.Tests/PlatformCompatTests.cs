/*
 * Builds a throwaway zip in the temp folder and runs PlatformCompat.ExtractZipOverwrite on it. One
 * test checks that nested entries are created and an existing file is replaced. The other checks
 * that an entry named with "../" is refused with an IOException and writes nothing outside the
 * target. Each finally block removes the target folder, the zip and any escaped file, even when an
 * assertion fails.
 */
using System.IO;
using System.IO.Compression;
using Ncst.Core;
using Xunit;

namespace Ncst.Tests
{
    public class PlatformCompatTests
    {
        [Fact]
        public void ExtractZipOverwrite_PlacesNestedEntriesAndOverwritesExistingFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string zip = dir + ".zip";
            try
            {
                using (var arc = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    // The entry name uses forward slashes and two folder levels, so extraction
                    // must create CdiResource and dialog itself.
                    using (var w = new StreamWriter(arc.CreateEntry("CdiResource/dialog/lang.txt").Open())) w.Write("nested");
                    using (var w = new StreamWriter(arc.CreateEntry("DiskInfo.ini").Open())) w.Write("new");
                }
                Directory.CreateDirectory(dir);
                // A file with different content already exists, so the test proves overwriting
                // rather than skipping or failing.
                File.WriteAllText(Path.Combine(dir, "DiskInfo.ini"), "old content");

                PlatformCompat.ExtractZipOverwrite(zip, dir);

                Assert.Equal("nested", File.ReadAllText(Path.Combine(dir, "CdiResource", "dialog", "lang.txt")));
                Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "DiskInfo.ini")));
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                File.Delete(zip);
            }
        }

        [Fact]
        public void ExtractZipOverwrite_RefusesEntryThatLeavesTheTargetDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string zip = dir + ".zip";
            string outside = Path.Combine(Path.GetTempPath(), Path.GetFileName(dir) + "-escaped.txt");
            try
            {
                using (var arc = ZipFile.Open(zip, ZipArchiveMode.Create))
                using (var w = new StreamWriter(arc.CreateEntry("../" + Path.GetFileName(outside)).Open())) w.Write("escaped");
                Directory.CreateDirectory(dir);

                Assert.Throws<IOException>(() => PlatformCompat.ExtractZipOverwrite(zip, dir));
                // The file must be absent afterwards, which shows the refusal happens before
                // anything is written.
                Assert.False(File.Exists(outside));
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                File.Delete(zip);
                File.Delete(outside);
            }
        }
    }
}
