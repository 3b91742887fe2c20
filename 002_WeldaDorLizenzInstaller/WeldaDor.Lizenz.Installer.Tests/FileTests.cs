/*
 * Tests the DFInstSupport file helpers against a new temporary folder for each test. Covered are
 * copy and move of single files and by pattern, renaming, deleting, clearing read-only flags, a
 * case-only folder rename, XPath reads, counting database lines in a cfg file, free disk space and
 * patch folder preparation. Failures come back as false, -1 or "0" and are written to the setup's
 * log, which some tests read.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class FileTests
    {
        private readonly DFSetup setup = TestEnvironment.NewSetup();
        private readonly string folder = TestEnvironment.NewFolder();

        /// <summary>
        /// IsReadOnly is set in every case, so readOnly false also clears a flag.
        /// </summary>
        private string NewFile(string name, string content, bool readOnly = false)
        {
            string path = Path.Combine(this.folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            new FileInfo(path).IsReadOnly = readOnly;
            return path;
        }

        [Fact]
        public void CopyAndMoveFileCarryTheReadOnlyFlag()
        {
            string source = this.NewFile("Quelle.dll", "neu", true);
            string kept = this.NewFile("Ziel/Behalten.dll", "alt");
            string replaced = this.NewFile("Ziel/Ersetzt.dll", "alt", true);

            // With overwrite false the existing target is kept, and the call still counts as a
            // success.
            Assert.True(DFInstSupport.CopyFile(this.setup, source, kept, false));
            // With overwrite true even a read-only target is replaced.
            Assert.True(DFInstSupport.CopyFile(this.setup, source, replaced, true));
            // The missing target folder Neu is created by the copy.
            Assert.True(DFInstSupport.CopyFile(this.setup, source, Path.Combine(this.folder, "Neu", "Kopie.dll"), false));

            Assert.Equal("alt", File.ReadAllText(kept));
            // Although its content stays "alt", the kept target now carries the source's read-only
            // flag.
            Assert.True(new FileInfo(kept).IsReadOnly);
            Assert.Equal("neu", File.ReadAllText(replaced));
            Assert.True(new FileInfo(Path.Combine(this.folder, "Neu", "Kopie.dll")).IsReadOnly);

            string moved = Path.Combine(this.folder, "Ziel", "Verschoben.dll");
            // A move removes the source and keeps its read-only flag on the new file.
            Assert.True(DFInstSupport.MoveFile(this.setup, source, moved, true));
            Assert.False(File.Exists(source));
            Assert.True(new FileInfo(moved).IsReadOnly);

            // The source was moved away, so copying it gives false and logs "<source> existiert
            // nicht!".
            Assert.False(DFInstSupport.CopyFile(this.setup, source, kept, true));
            Assert.Contains(source + " existiert nicht!", TestEnvironment.ReadLog(this.setup));
        }

        [Fact]
        public void CopyAndMoveByPatternCountOrGiveMinusOneOnAFailure()
        {
            this.NewFile("Quelle/a.dll", "a");
            this.NewFile("Quelle/b.dll", "b");
            this.NewFile("Quelle/c.txt", "c");
            string source = Path.Combine(this.folder, "Quelle");
            string target = Path.Combine(this.folder, "Ziel");

            // The pattern overloads return how many files they handled: 2 for *.dll, 1 for the
            // moved *.txt, and 0 when nothing matches.
            Assert.Equal(2, DFInstSupport.CopyFile(this.setup, source, target, "*.dll", true));
            Assert.Equal(1, DFInstSupport.MoveFile(this.setup, source, target, "*.txt", true));
            Assert.Equal(0, DFInstSupport.CopyFile(this.setup, source, target, "*.exe", true));
            Assert.True(File.Exists(Path.Combine(target, "c.txt")));
            Assert.False(File.Exists(Path.Combine(source, "c.txt")));

            string blocked = this.NewFile("Blockiert", "eine Datei, kein Ordner");
            // The target path is a file, so the copy cannot create the folder; the result is -1
            // and a log line.
            Assert.Equal(-1, DFInstSupport.CopyFile(this.setup, source, blocked, "*.dll", true));
            Assert.Contains("Es konnten nicht alle Dateien kopiert werden.", TestEnvironment.ReadLog(this.setup));
        }

        [Fact]
        public void RenameFileKeepsTheFlagAndRefusesAnExistingName()
        {
            string file = this.NewFile("Alt.ini", "x", true);
            this.NewFile("Belegt.ini", "y");

            // A new name that is already taken gives false and leaves Belegt.ini with its content
            // "y". The name is taken relative to the file's folder.
            Assert.False(DFInstSupport.RenameFile(this.setup, file, "Belegt.ini"));
            Assert.True(DFInstSupport.RenameFile(this.setup, file, "Neu.ini"));
            // Alt.ini was renamed a line earlier, so renaming it again fails.
            Assert.False(DFInstSupport.RenameFile(this.setup, file, "Noch.ini"));

            Assert.True(new FileInfo(Path.Combine(this.folder, "Neu.ini")).IsReadOnly);
            Assert.Equal("y", File.ReadAllText(Path.Combine(this.folder, "Belegt.ini")));
        }

        [Fact]
        public void DeleteFileAndFolderAndRemoveReadOnlyFlag()
        {
            string file = this.NewFile("Weg.dll", "x", true);
            Assert.True(DFInstSupport.DeleteFile(this.setup, file));
            Assert.False(File.Exists(file));
            // Deleting a read-only file works; deleting it a second time gives false because it no
            // longer exists.
            Assert.False(DFInstSupport.DeleteFile(this.setup, file));

            string top = this.NewFile("Ordner/Oben.dll", "x", true);
            string nested = this.NewFile("Ordner/Unter/Unten.dll", "x", true);
            // TopDirectoryOnly clears only Oben.dll. The AllDirectories call with "*.*" then also
            // clears Unter/Unten.dll.
            DFInstSupport.RemoveReadOnlyFlag(this.setup, Path.Combine(this.folder, "Ordner"), "*.dll", SearchOption.TopDirectoryOnly);
            Assert.False(new FileInfo(top).IsReadOnly);
            Assert.True(new FileInfo(nested).IsReadOnly);
            DFInstSupport.RemoveReadOnlyFlag(this.setup, Path.Combine(this.folder, "Ordner"), "*.*", SearchOption.AllDirectories);
            Assert.False(new FileInfo(nested).IsReadOnly);

            new FileInfo(nested).IsReadOnly = true;
            // DeleteFolder removes the folder even though a read-only file is inside, and a second
            // call on the now missing folder still gives true.
            Assert.True(DFInstSupport.DeleteFolder(this.setup, Path.Combine(this.folder, "Ordner")));
            Assert.False(Directory.Exists(Path.Combine(this.folder, "Ordner")));
            Assert.True(DFInstSupport.DeleteFolder(this.setup, Path.Combine(this.folder, "Ordner")));
        }

        [Fact]
        public void RenameFileOrDirectoryChangesOnlyTheCase()
        {
            this.NewFile("Lizenzen/daten.lic", "x");

            // The paths differ only in case. The test checks that the returned DirectoryInfo
            // carries the new name and that no Lizenzen_tmp folder is left.
            DirectoryInfo renamed = DFInstSupport.RenameFileOrDirectory(Path.Combine(this.folder, "Lizenzen"), Path.Combine(this.folder, "LIZENZEN"));

            Assert.Equal("LIZENZEN", renamed.Name);
            Assert.True(File.Exists(Path.Combine(this.folder, "LIZENZEN", "daten.lic")));
            Assert.False(Directory.Exists(Path.Combine(this.folder, "Lizenzen_tmp")));
        }

        [Fact]
        public void XmlReadStringGivesTheFirstNodeOrZero()
        {
            string xml = this.NewFile("Setup.xml", "<Setup><Version>24.1</Version><Version>23.0</Version><Info><b>fett</b></Info></Setup>");

            // The first matching node is returned with its inner XML: "24.1" rather than "23.0",
            // and the <b> markup is kept. A missing node or a missing file both give "0".
            Assert.Equal("24.1", DFInstSupport.XmlReadString(xml, "/Setup/Version"));
            Assert.Equal("<b>fett</b>", DFInstSupport.XmlReadString(xml, "/Setup/Info"));
            Assert.Equal("0", DFInstSupport.XmlReadString(xml, "/Setup/Fehlt"));
            Assert.Equal("0", DFInstSupport.XmlReadString(Path.Combine(this.folder, "Fehlt.xml"), "/Setup/Version"));
        }

        [Fact]
        public void GetAnzahlMandantenCountsPairsOfDatabaseLines()
        {
            string cfg = this.NewFile("sasa800.cfg", string.Join(Environment.NewLine,
                "# mandant0.db", "mandant1.db", "mandant1_log.db", "mandant2.db", "mandant2_log.db", "mandant3.db", "server=lokal"));

            // Apart from the commented mandant0 line and the server line, five .db lines remain:
            // two full data/log pairs plus mandant3 alone. The expected count is 2.
            Assert.Equal(2, DFInstSupport.GetAnzahlMandanten(cfg));
        }

        [Fact]
        public void GetDriveSpaceGivesTheFreeMegabytesOfThePathsDrive()
        {
            // df -P gives the POSIX layout and -m gives megabytes. Field index 3 of the last line
            // is the available column.
            Process df = Process.Start(new ProcessStartInfo("df", "-Pm \"" + this.folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string[] lines = df.StandardOutput.ReadToEnd().Trim().Split('\n');
            df.WaitForExit();
            long available = long.Parse(lines[lines.Length - 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[3]);

            // Free space can change between the two readings, so 200 MB either way is allowed.
            Assert.InRange(DFInstSupport.GetDriveSpace(this.setup, this.folder), available - 200, available + 200);
        }

        [Fact]
        public void PreparePatchDirectoriesReplacesOldPatchFolders()
        {
            this.NewFile("Patch_23.0.0.0/hotfix.dll", "x", true);
            this.NewFile("Andere/datei.txt", "x");
            // Points PatchPath in the product registry key at the test folder.
            this.setup.DF_Registry.RegKey_Product.AddChangeRegistryEntry(DFRegistry.Product.PatchPath, this.folder);

            DFInstSupport.PreparePatchDirectories(this.setup);

            Assert.False(Directory.Exists(Path.Combine(this.folder, "Patch_23.0.0.0")));
            Assert.True(Directory.Exists(Path.Combine(this.folder, "Patch_24.1.0.0")));
            Assert.True(Directory.Exists(Path.Combine(this.folder, "Andere")));
        }

        [Fact]
        public void PreparePatchDirectoriesWithoutAPatchPathDoesNothing()
        {
            DFInstSupport.PreparePatchDirectories(this.setup);

            // With no PatchPath nothing is created; the check looks in the current working folder.
            Assert.False(Directory.Exists("Patch_24.1.0.0"));
        }
    }
}
