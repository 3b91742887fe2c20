/*
 * Tests the installer's registry code against the Mono registry: staging changes on one key and
 * writing them in one pass, removing the product key's patch subkeys, and writing and deleting an
 * uninstall entry. The constructor clears the WeldaDor keys and builds a new setup, and xUnit
 * makes a new instance for each test, so every test starts from an empty WeldaDor tree.
 */
using Microsoft.Win32;
using System;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class RegistryTests
    {
        private readonly DFSetup setup;

        public RegistryTests()
        {
            // Clears the native and the Wow6432Node branch, so a key left by a test in either view
            // can't change the next test.
            TestEnvironment.ClearRegistry();
            this.setup = TestEnvironment.NewSetup();
        }

        [Fact]
        public void StagingKeepsExistingValuesDeletesAndRenames()
        {
            const string subKey = @"SOFTWARE\WeldaDor\Staging";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
            {
                key.SetValue("Vorhanden", "alt");
                key.SetValue("Weg", "x");
                key.SetValue("AlterName", "wert");
            }
            DFRegKey regKey = new DFRegKey(Registry.LocalMachine, subKey);
            // The three values seeded above are read first, so later calls work on known entries.
            Assert.Equal(3, regKey.ReadRegistryEntries());

            // A value that is added and then deleted before WriteRegistryEntries never reaches the
            // registry.
            regKey.AddChangeRegistryEntry("NieGeschrieben", "x");
            regKey.DeleteRegistryEntry("NieGeschrieben");
            // CreateMissing leaves an existing value as it is: "Vorhanden" keeps "alt".
            regKey.CreateMissing("Vorhanden", "neu");
            regKey.CreateMissing("Neu", 5, RegistryValueKind.DWord);
            regKey.DeleteRegistryEntry("Weg");
            // Deleting or renaming a name the key doesn't hold is ignored; no "Egal" value
            // appears.
            regKey.DeleteRegistryEntry("Unbekannt");
            regKey.ChangeValueName("AlterName", "NeuerName");
            regKey.ChangeValueName("Unbekannt", "Egal");

            Assert.Equal(2, regKey.WriteRegistryEntries(this.setup));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                Assert.Equal("alt", key.GetValue("Vorhanden"));
                Assert.Equal(5, key.GetValue("Neu"));
                Assert.Null(key.GetValue("Weg"));
                Assert.Null(key.GetValue("AlterName"));
                Assert.Null(key.GetValue("Egal"));
                Assert.Equal("wert", key.GetValue("NeuerName"));
            }
        }

        [Fact]
        public void DeletePatchKeysRemovesOnlyPatchSubkeys()
        {
            string product = this.setup.DF_Registry.RegKey_Product.SubKey;
            // On a 64-bit system the subkeys go to the 64-bit view, where the test expects
            // DeletePatchKeys and GetSubKeys to look.
            RegistryKey root = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine;
            // A patch key with its own child must go as a whole tree, while "Einstellungen" must
            // stay.
            root.CreateSubKey(product + @"\Patch_202401011200\Details").Close();
            root.CreateSubKey(product + @"\Patch_202402011200").Close();
            root.CreateSubKey(product + @"\Einstellungen").Close();

            DFRegistry.DeletePatchKeys(this.setup);

            // Key names are case-insensitive; Mono's registry gives them in lower case.
            Assert.Equal("EINSTELLUNGEN", Assert.Single(this.setup.DF_Registry.RegKey_Product.GetSubKeys()).ToUpper());
        }

        [Fact]
        public void CreateUninstallEntryWritesTheProductsValues()
        {
            const string name = "WeldaDorLizenzManagerTest";
            this.setup.Settings.DfProgramFiles = "/opt/WeldaDor";

            DFInstSupport.CreateUninstallEntry(this.setup, name);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + name))
            {
                Assert.Equal(DFRegistry.Product.Name, key.GetValue("DisplayName"));
                Assert.Equal("24.1.0.0", key.GetValue("DisplayVersion"));
                Assert.Equal(24, key.GetValue("MajorVersion"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("NoModify"));
                Assert.Equal(DFInstSupport.GetAssemblyStartupPath(), key.GetValue("InstallSource"));
            }
            // Removes the entry again, which also tests DeleteUninstallEntry.
            DFInstSupport.DeleteUninstallEntry(name);
            Assert.False(DFRegistry.SubKeyExists(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + name));
        }
    }
}
