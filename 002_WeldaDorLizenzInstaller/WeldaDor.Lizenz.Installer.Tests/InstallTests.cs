/*
 * Starts the built installer under mono with /SILENT and checks the machine afterwards: copied
 * files, values under the 32-bit WeldaDor Lizenzen key, the license state file, the patch folder
 * and log lines. Other tests cover the setup-type texts, MainForm's light display and a DFRegistry
 * create, write, read and update round trip. The tests share the real registry, ProgramData and
 * the current working folder, where the installer runs and where the relative "WeldaDor" folder
 * lies. CleanMachine has to reset them before a fresh install.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class InstallTests
    {
        private const string LizenzenKey = @"SOFTWARE\Wow6432Node\WeldaDor\WeldaDor Lizenzen";
        /// <summary>
        /// CommonApplicationData holds both the SYSTEM\DFLicense.sta state file and the WeldaDor
        /// patch folders checked below.
        /// </summary>
        private static readonly string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// Starts the built installer with /SILENT in the working folder, so that it finds its
        /// payload beside itself and installs where this process looks.
        /// </summary>
        private static int RunInstaller()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeldaDor.Lizenz.Installer.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" /SILENT") { UseShellExecute = false, WorkingDirectory = Directory.GetCurrentDirectory() };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// First clears the registry, the relative WeldaDor folder and the state file. Only then
        /// does it build the DFSetup, so the setup sees a clean machine, and it deletes that
        /// setup's log so ReadLog shows only the next run.
        /// </summary>
        private static DFSetup CleanMachine()
        {
            TestEnvironment.ClearRegistry();
            if (Directory.Exists("WeldaDor"))
            {
                Directory.Delete("WeldaDor", true);
            }
            File.Delete(Path.Combine(ProgramData, "SYSTEM", "DFLicense.sta"));
            DFSetup setup = TestEnvironment.NewSetup();
            File.Delete(setup.LogFile.Filename);
            return setup;
        }

        [Theory]
        [InlineData(DFSetup.SetupTypes.Local, "Lokaler Arbeitsplatz")]
        [InlineData(DFSetup.SetupTypes.Local_Update, "Lokaler Arbeitsplatz (Update)")]
        [InlineData(DFSetup.SetupTypes.Local_Repair, "Lokaler Arbeitsplatz (Reparatur)")]
        [InlineData(DFSetup.SetupTypes.Local_Newer, "Lokaler Arbeitsplatz (neuere Version installiert)")]
        [InlineData(DFSetup.SetupTypes.Server, "Server")]
        [InlineData(DFSetup.SetupTypes.Server_Update, "Server (Update)")]
        [InlineData(DFSetup.SetupTypes.Server_Repair, "Server (Reparatur)")]
        [InlineData(DFSetup.SetupTypes.Server_Newer, "Server (neuere Version installiert)")]
        [InlineData((DFSetup.SetupTypes)99, "Unknown Setup Type!")]
        public void SetupTypeStringComesFromTheResources(DFSetup.SetupTypes setupType, string text)
        {
            // 99 is no defined SetupTypes member and falls back to "Unknown Setup Type!".
            Assert.Equal(text, DFSetup.GetSetupTypeString(setupType));
        }

        [Fact]
        public void WindowShowsEachLightAndBlocksInstallOnRed()
        {
            using (MainForm form = new MainForm(TestEnvironment.NewSetup()))
            {
                Button install = form.Controls.OfType<Button>().Single();
                // Grey is expected to paint the same red, 220,0,0, as Red. Install is disabled
                // only for Red itself, so Grey keeps the button enabled.
                foreach (var expected in new[] { (DFSetup.Light.Red, Color.FromArgb(220, 0, 0)), (DFSetup.Light.Yellow, Color.FromArgb(240, 200, 0)), (DFSetup.Light.Green, Color.FromArgb(0, 170, 0)), (DFSetup.Light.Grey, Color.FromArgb(220, 0, 0)) })
                {
                    form.SetLight(expected.Item1);

                    Assert.Equal(expected.Item1, form.Light);
                    // Pixel (0,0) of the picture box image is compared as an ARGB integer.
                    Assert.Equal(expected.Item2.ToArgb(), ((Bitmap)form.PictureBox.Image).GetPixel(0, 0).ToArgb());
                    Assert.Equal(expected.Item1 != DFSetup.Light.Red, install.Enabled);
                }
                form.Add("Zeile 2");
                // The label already ends with the MinOsName_Required line, and Add appends the new
                // line followed by a newline.
                Assert.EndsWith(DFInstSupport.MinOsName_Required + Environment.NewLine + "Zeile 2" + Environment.NewLine, form.LabelComponent.Text);
            }
        }

        [Fact]
        public void NewInstallCopiesWritesRegistryAndPatchFolderThenStopsAtPath()
        {
            DFSetup setup = CleanMachine();
            Assert.Equal(DFSetupSettings.InstType.Install, setup.Settings.InstallationType);
            // A clean machine is a new install, with Local and Server offered.
            Assert.Equal(new[] { DFSetup.SetupTypes.Local, DFSetup.SetupTypes.Server }, setup.AvailableSetupTypes.ToArray());

            // Exit code 1 together with the missing "Fertig." line shows the run stopped at the
            // path variable step. By then files, registry values, state file and patch folder are
            // already in place.
            Assert.Equal(1, RunInstaller());

            Assert.True(File.Exists(Path.Combine("WeldaDor", "DFLizenzen", "DFLicenseMgr.exe")));
            Assert.True(File.Exists(Path.Combine(setup.Settings.DfSYSFiles, "DFLicenseCli.dll")));
            Assert.True(File.Exists(Path.Combine(ProgramData, "SYSTEM", "DFLicense.sta")));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LizenzenKey))
            {
                Assert.Equal("24.1.0.0", key.GetValue("Version"));
                // The default LogLevel is a DWORD and reads back as the int 20.
                Assert.Equal(20, key.GetValue("LogLevel"));
            }
            Assert.True(Directory.Exists(Path.Combine(ProgramData, "WeldaDor", "Lizenz-Manager", "Patch_24.1.0.0")));
            string log = TestEnvironment.ReadLog(setup);
            Assert.Contains("Ergänze Pfad-Variablen.", log);
            Assert.Contains("AddToPathVarIfNotExists", log);
            Assert.DoesNotContain("Fertig.", log);

            DFSetup installed = TestEnvironment.NewSetup();
            Assert.Equal(DFSetupSettings.InstType.Update, installed.Settings.InstallationType);
            Assert.Equal(installed.Settings.Version_Lizenzen, installed.Settings.InstalledVersion);
            // After the install, a new DFSetup sees an update of the same version and offers only
            // Local_Repair.
            Assert.Equal(new[] { DFSetup.SetupTypes.Local_Repair }, installed.AvailableSetupTypes.ToArray());
        }

        [Fact]
        public void SecondInstallKeepsUserValueAndRewritesVersion()
        {
            CleanMachine();
            RunInstaller();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LizenzenKey, true))
            {
                key.SetValue("LogLevel", 40, RegistryValueKind.DWord);
                key.SetValue("Version", "23.0.0.0");
            }
            Assert.Equal(new[] { DFSetup.SetupTypes.Local_Update }, TestEnvironment.NewSetup().AvailableSetupTypes.ToArray());

            Assert.Equal(1, RunInstaller());

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LizenzenKey))
            {
                // The user's LogLevel 40 survives the second install, while Version is rewritten
                // to 24.1.0.0.
                Assert.Equal(40, key.GetValue("LogLevel"));
                Assert.Equal("24.1.0.0", key.GetValue("Version"));
            }
        }

        [Fact]
        public void InstalledServerIsUpdatedAsServer()
        {
            DFSetup setup = CleanMachine();
            RunInstaller();
            // A DFLicenseSrv.exe in DfSYSFiles makes the next DFSetup detect the Server feature.
            File.WriteAllText(Path.Combine(setup.Settings.DfSYSFiles, "DFLicenseSrv.exe"), "Server");

            DFSetup installed = TestEnvironment.NewSetup();
            Assert.Equal(DFSetupSettings.Features.Server, installed.Settings.FeatureType);
            Assert.Equal(new[] { DFSetup.SetupTypes.Server_Repair }, installed.AvailableSetupTypes.ToArray());

            Assert.Equal(1, RunInstaller());

            // The repair replaced the fake server file with the payload content and wrote the
            // version under the Lizenzserver subkey.
            Assert.Equal("Platzhalter (stubs/payload): Lizenzserver-Dienst", File.ReadAllText(Path.Combine(setup.Settings.DfSYSFiles, "DFLicenseSrv.exe")).Trim());
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LizenzenKey + @"\Lizenzserver"))
            {
                Assert.Equal("24.1.0.0", key.GetValue("Version"));
            }
        }

        [Fact]
        public void RegistryCreateWriteReadRoundTripsAndUpdateKeepsUserValues()
        {
            TestEnvironment.ClearRegistry();
            DFSetup setup = TestEnvironment.NewSetup();
            // Language is set to 7 and is read back as the string "7".
            setup.Settings.DfLanguageId = 7;
            setup.DF_Registry.Create(setup);
            setup.DF_Registry.Write(setup);

            DFRegistry read = new DFRegistry(setup);
            read.Read(setup);
            Assert.Equal("7", read.RegKey_Lizenzen.GetValue("Language"));
            Assert.Equal("24.1.0.0", read.RegKey_Lizenzen.GetValue("Version"));
            Assert.Equal(20, read.RegKey_Lizenzen.GetValue("LogLevel"));
            Assert.Equal("24.1.0.0", read.RegKey_Product.GetValue(DFRegistry.Product.Version));
            using (RegistryKey programme = Registry.LocalMachine.OpenSubKey(LizenzenKey + @"\Programme"))
            {
                // Programme gets nine program subkeys. ProgramCode is a DWORD 5 for greenXpert,
                // the string "B" for LANDXPERT, and absent for DFBV6.
                Assert.Equal(9, programme.GetSubKeyNames().Length);
                Assert.Equal(5, programme.OpenSubKey("greenXpert").GetValue("ProgramCode"));
                Assert.Equal("B", programme.OpenSubKey("LANDXPERT").GetValue("ProgramCode"));
                Assert.Null(programme.OpenSubKey("DFBV6").GetValue("ProgramCode"));
                programme.Close();
            }

            Registry.LocalMachine.OpenSubKey(LizenzenKey, true).SetValue("LogLevel", 40, RegistryValueKind.DWord);
            Registry.LocalMachine.OpenSubKey(LizenzenKey + @"\Programme\greenXpert", true).SetValue("Modus", 9, RegistryValueKind.DWord);
            setup.Settings.Version_Lizenzen = new Version(25, 0, 0, 0);
            DFRegistry update = new DFRegistry(setup);
            update.Read(setup);
            update.Update(setup);
            update.Write(setup);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LizenzenKey))
            {
                // The update keeps LogLevel 40, Modus 9 and ProgramCode 5 and rewrites only
                // Version.
                Assert.Equal(40, key.GetValue("LogLevel"));
                Assert.Equal("25.0.0.0", key.GetValue("Version"));
                Assert.Equal(9, key.OpenSubKey(@"Programme\greenXpert").GetValue("Modus"));
                Assert.Equal(5, key.OpenSubKey(@"Programme\greenXpert").GetValue("ProgramCode"));
            }
        }
    }
}
