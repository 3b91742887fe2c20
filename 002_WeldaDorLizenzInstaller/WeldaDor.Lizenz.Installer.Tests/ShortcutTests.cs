/*
 * Tests the installer's shortcut handling with the stub shell, where a link is a text file that
 * DFShortcut can read back. Each test gets a new setup and its own temporary folder from its
 * fields, so links of different tests never meet. The tests cover saving, loading and copying a
 * link, folding old link names into one, taking an icon from beside the target, the
 * AppUserModelId, and the Start Menu link that DFInstall.CreateShortcuts makes.
 */
using System;
using System.IO;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class ShortcutTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these fields give each test its own setup
        /// and folder.
        /// </summary>
        private readonly DFSetup setup = TestEnvironment.NewSetup();
        private readonly string folder = TestEnvironment.NewFolder();

        /// <summary>
        /// Creates a link with the icon "/opt/alt.ico", which the icon test expects to stay where
        /// no icon lies beside the target.
        /// </summary>
        private string NewLink(string name, string target)
        {
            string path = Path.Combine(this.folder, name);
            Assert.True(DFInstSupport.CreateShortcut(this.setup, path, target, "Alt", "/opt/alt.ico"));
            return path;
        }

        [Fact]
        public void CreateShortcutSavesAndLoads()
        {
            // The "Menü" folder does not exist yet, so CreateShortcut must create it for the call
            // to succeed.
            string path = Path.Combine(this.folder, "Menü", "App.lnk");
            Assert.True(DFInstSupport.CreateShortcut(this.setup, path, "/opt/app/App.exe", "-x", "Beschreibung", "/opt/app/App.ico"));

            DFShortcut loaded = new DFShortcut(path);
            Assert.Equal(new[] { path, "/opt/app/App.exe", "-x", "Beschreibung", "/opt/app/App.ico" }, new[] { loaded.FullName, loaded.Target, loaded.Arguments, loaded.Description, loaded.Icon });

            // The copy takes every value of the loaded link and changes only the path, in a new
            // folder, and the arguments.
            DFShortcut copy = new DFShortcut(loaded) { FullName = Path.Combine(this.folder, "Neu", "Kopie.lnk"), Arguments = "-y" };
            Assert.True(copy.Save(this.setup));
            Assert.Equal("-y", new DFShortcut(copy.FullName).Arguments);
            // Saving the copy must leave the original link unchanged.
            Assert.Equal("-x", new DFShortcut(path).Arguments);

            // A path below an existing file can't get its folder, so Save fails and logs the path
            // it tried.
            copy.FullName = Path.Combine(path, "Unter.lnk");
            Assert.False(copy.Save(this.setup));
            Assert.Contains("FullName: " + copy.FullName, TestEnvironment.ReadLog(this.setup));
        }

        [Fact]
        public void UpdateShortcutNameRenamesTheFirstOldLinkAndDeletesTheOthers()
        {
            string first = this.NewLink("WeldaDor Lizenzmanager.lnk", "/opt/erster.exe");
            // The two old names differ only in a plain or a non-breaking space.
            string second = this.NewLink("WeldaDor\u00a0Lizenzmanager.lnk", "/opt/zweiter.exe");
            string renamed = Path.Combine(this.folder, "WeldaDor", "WeldaDor\u00a0Lizenz-Manager.lnk");
            // The missing first entry is skipped; the first link that exists is moved to the new
            // name and every later one is deleted.
            string[] old = { Path.Combine(this.folder, "Fehlt.lnk"), first, second };

            Assert.True(DFShortcut.UpdateShortcutName(this.setup, old, renamed));
            DFShortcut shortcut = new DFShortcut(renamed);
            Assert.Equal("/opt/erster.exe", shortcut.Target);
            // After the rename the description holds the new link's path.
            Assert.Equal(renamed, shortcut.Description);
            Assert.False(File.Exists(first));
            Assert.False(File.Exists(second));

            string third = this.NewLink("Dritter.lnk", "/opt/dritter.exe");
            // When the new link already exists, the old link is only deleted and the new target is
            // not applied: the target stays "/opt/erster.exe".
            Assert.True(DFShortcut.UpdateShortcutName(this.setup, new[] { third }, renamed, "/opt/neu.exe"));
            Assert.False(File.Exists(third));
            Assert.Equal("/opt/erster.exe", new DFShortcut(renamed).Target);

            // Neither the old link nor the new one exists, so there is nothing to rename and the
            // call gives false.
            Assert.False(DFShortcut.UpdateShortcutName(this.setup, new[] { third }, Path.Combine(this.folder, "Nichts.lnk")));
        }

        [Fact]
        public void UpdateShortcutIconTakesTheIconBesideTheTarget()
        {
            // Only Tool.exe gets an icon file beside it; Anderes.exe has none.
            File.WriteAllText(Path.Combine(this.folder, "Tool.exe"), "exe");
            File.WriteAllText(Path.Combine(this.folder, "Tool.ico"), "ico");
            string withIcon = this.NewLink("Tool.lnk", Path.Combine(this.folder, "Tool.exe"));
            string withoutIcon = this.NewLink("Anderes.lnk", Path.Combine(this.folder, "Anderes.exe"));

            Assert.True(DFShortcut.UpdateShortcutIcon(this.setup, withIcon));
            // A missing icon is no error: the call succeeds and the old icon stays.
            Assert.True(DFShortcut.UpdateShortcutIcon(this.setup, withoutIcon));

            Assert.Equal(Path.Combine(this.folder, "Tool.ico"), new DFShortcut(withIcon).Icon);
            Assert.Equal("/opt/alt.ico", new DFShortcut(withoutIcon).Icon);
        }

        [Fact]
        public void AppUserModelIdIsKeptForAnExistingShortcut()
        {
            string link = this.NewLink("Id.lnk", "/opt/id.exe");

            Assert.True(DFShortcut.SetId(this.setup, link, "WeldaDor.Lizenz-Manager"));
            Assert.Equal("WeldaDor.Lizenz-Manager", DFShortcut.GetId(this.setup, link));

            string missing = Path.Combine(this.folder, "Fehlt.lnk");
            // A missing link gives false on setting and null on reading the id.
            Assert.False(DFShortcut.SetId(this.setup, missing, "X"));
            Assert.Null(DFShortcut.GetId(this.setup, missing));
        }

        /// <summary>
        /// Mono gives "" for the Start Menu, so the link path is relative here, and Mono maps its
        /// backslashes only where it makes a path absolute (opening a file), not in File.Exists:
        /// an old link found by name can't be renamed here, so this runs the branch that creates
        /// the link; UpdateShortcutName's test covers the rename with full paths.
        /// </summary>
        [Fact]
        public void CreateShortcutsCreatesTheStartMenuLink()
        {
            string linkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "WeldaDor\\", "WeldaDor\u00a0Lizenz-Manager.lnk");
            // Removes a link from an earlier run, so CreateShortcuts takes its creating branch and
            // logs True.
            File.Delete(linkPath.Replace('\\', '/'));

            DFInstall.CreateShortcuts(this.setup);

            DFShortcut created = new DFShortcut(linkPath);
            // The expected target is DFLicenseMgr.exe under the Common Files (x86) folder.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "WeldaDor\\DFLizenzen\\DFLicenseMgr.exe"), created.Target);
            Assert.Equal("WeldaDor\u00a0Lizenz-Manager", created.Description);
            Assert.Contains("Startmenü-Shortcut erzeugt (lokal): True", TestEnvironment.ReadLog(this.setup));
        }
    }
}
