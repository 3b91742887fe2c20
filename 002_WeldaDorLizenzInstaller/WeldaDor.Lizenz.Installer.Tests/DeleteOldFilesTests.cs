/*
 * Tests the three entry points of DFDeleteOldFilesAndFolders with XML lists produced by
 * serializing its own FilesAndFolders type. Entries use %ProgramPath% and %DataPath%, which the
 * constructor writes to the registry as folders under one static temporary root. Delete takes
 * delete.xml from Application.StartupPath, while DeletePreInstall and DeleteOnUpdateClientSetup
 * take a list path. A missing list ends in log lines instead of an exception.
 */
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class DeleteOldFilesTests
    {
        // DFDeleteOldFilesAndFolders reads its placeholders once, so they stay the same for all tests.
        private static readonly string Root = TestEnvironment.NewFolder();
        /// <summary>
        /// Each test instance gets a new DFSetup, whose log the last test reads.
        /// </summary>
        private readonly DFSetup setup = TestEnvironment.NewSetup();

        public DeleteOldFilesTests()
        {
            // Before every test, writes ProgramPath and DataPath under the 32-bit software key
            // that GetSoftwareRegString32bit builds for WeldaDor\GaLaBau 6.0. These two values are
            // what the placeholders in the lists resolve to.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DFInstSupport.GetSoftwareRegString32bit(@"WeldaDor\GaLaBau 6.0")))
            {
                key.SetValue("ProgramPath", Path.Combine(Root, "Programm"));
                key.SetValue("DataPath", Path.Combine(Root, "Daten"));
            }
        }

        /// <summary>
        /// Creates missing parent folders, writes "x" and returns the full path under Root.
        /// </summary>
        private static string NewFile(string relativePath)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "x");
            return path;
        }

        /// <summary>
        /// Serializing the class's own FilesAndFolders type gives a list in exactly the shape that
        /// Delete and the other methods read back.
        /// </summary>
        private static string WriteList(string path, string[] files, string[] folders)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(DFDeleteOldFilesAndFolders.FilesAndFolders)).Serialize(writer, new DFDeleteOldFilesAndFolders.FilesAndFolders { Files = files, Folders = folders });
            }
            return path;
        }

        [Fact]
        public void DeleteTakesTheListBesideTheExeWithRegistryPlaceholders()
        {
            string file = NewFile(@"Programm/Alt.dll");
            // Making the file read-only shows that Delete removes it anyway.
            new FileInfo(file).IsReadOnly = true;
            string folderFile = NewFile(@"Daten/AltOrdner/Unter/daten.db");
            string kept = NewFile(@"Programm/Neu.dll");
            // Fehlt.dll does not exist, and its entry must not keep the other entries from being
            // deleted. The list lies beside the executable and is removed in finally, so no later
            // test finds it.
            string list = WriteList(Path.Combine(Application.StartupPath, "delete.xml"), new[] { @"%ProgramPath%\Alt.dll", @"%ProgramPath%\Fehlt.dll" }, new[] { @"%DataPath%\AltOrdner" });
            try
            {
                DFDeleteOldFilesAndFolders.Delete(this.setup);
            }
            finally
            {
                File.Delete(list);
            }

            Assert.False(File.Exists(file));
            // Two GetDirectoryName steps from .../AltOrdner/Unter/daten.db give .../AltOrdner, so
            // the folder entry removed the folder together with its subfolder.
            Assert.False(Directory.Exists(Path.GetDirectoryName(Path.GetDirectoryName(folderFile))));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void AnEntryWhosePlaceholderHasNoValueDeletesNothing()
        {
            // DatabasePath is not in the registry: the entry must not become a path at the drive's root.
            string file = Path.Combine(Path.GetPathRoot(Root), "dftest_" + Path.GetFileName(Root) + ".dll");
            // The file is named after Root's folder name so that it belongs to this test run
            // alone, and finally removes it together with the list.
            File.WriteAllText(file, "x");
            string list = WriteList(Path.Combine(Application.StartupPath, "delete.xml"), new[] { @"%DatabasePath%\" + Path.GetFileName(file) }, new string[0]);
            try
            {
                DFDeleteOldFilesAndFolders.Delete(this.setup);

                Assert.True(File.Exists(file));
            }
            finally
            {
                File.Delete(list);
                File.Delete(file);
            }
        }

        [Fact]
        public void DeletePreInstallDeletesByPatternEntriesOnly()
        {
            string top = NewFile(@"Programm/Bin/a.tmp");
            string nested = NewFile(@"Programm/Bin/Unter/b.tmp");
            string log = NewFile(@"Programm/Bin/c.log");
            string nestedLog = NewFile(@"Programm/Bin/Unter/d.log");
            string plain = NewFile(@"Programm/Bin/e.txt");
            // A "folder|pattern|SearchOption" entry deletes by pattern. *.tmp with AllDirectories
            // takes a.tmp and the nested b.tmp. *.log with TopDirectoryOnly takes c.log but keeps
            // Unter/d.log. The plain path entry for e.txt is left alone by DeletePreInstall.
            string list = WriteList(Path.Combine(Root, "preinstall.xml"), new[] { @"%ProgramPath%|*.tmp|AllDirectories", @"%ProgramPath%\Bin|*.log|TopDirectoryOnly", @"%ProgramPath%\Bin\e.txt" }, new string[0]);

            DFDeleteOldFilesAndFolders.DeletePreInstall(this.setup, list);

            Assert.False(File.Exists(top));
            Assert.False(File.Exists(nested));
            Assert.False(File.Exists(log));
            Assert.True(File.Exists(nestedLog));
            Assert.True(File.Exists(plain));
        }

        [Fact]
        public void DeleteOnUpdateClientSetupDeletesEntriesBelowTheClientFolder()
        {
            string file = NewFile(@"Client/alt.dll");
            string folderFile = NewFile(@"Client/Alt/x.dll");
            string kept = NewFile(@"Client/neu.dll");
            // The entries are bare names and are resolved against the client folder passed to the
            // call.
            string list = WriteList(Path.Combine(Root, "client.xml"), new[] { "alt.dll" }, new[] { "Alt" });

            DFDeleteOldFilesAndFolders.DeleteOnUpdateClientSetup(this.setup, Path.Combine(Root, "Client"), list);

            Assert.False(File.Exists(file));
            Assert.False(File.Exists(folderFile));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void AMissingListFileIsLogged()
        {
            string missing = Path.Combine(Root, "fehlt.xml");
            // Removing delete.xml makes Delete hit a missing list as well.
            File.Delete(Path.Combine(Application.StartupPath, "delete.xml"));

            DFDeleteOldFilesAndFolders.Delete(this.setup);
            DFDeleteOldFilesAndFolders.DeletePreInstall(this.setup, missing);
            DFDeleteOldFilesAndFolders.DeleteOnUpdateClientSetup(this.setup, Root, missing);

            // The three methods report a missing list in three wordings, and the log must hold
            // each of them.
            string text = TestEnvironment.ReadLog(this.setup);
            Assert.Contains("FileNotFoundException", text);
            Assert.Contains("ERROR: " + missing + " wurde nicht gefunden!", text);
            Assert.Contains("Datei nicht gefunden: " + missing, text);
        }
    }
}
