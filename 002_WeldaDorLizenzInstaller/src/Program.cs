/*
 * Starts the installer and builds its setup, which the tests also build through CreateSetup.
 * CreateSetup fills the log, settings, paths and version, builds the registry, runs the system
 * check and then chooses the setup types from the install state. Main either installs at once with
 * /SILENT and turns the outcome into an exit code, or shows the window with the setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WeldaDor.Lizenz.Installer
{
    public static class Program
    {
        /// <summary>
        /// Builds the setup, checks the system and the install state, then shows the window or, with
        /// /SILENT, installs at once and ends with 0 on success and 1 on an error.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            DFSetup setup = Program.CreateSetup();
            // The switch is found in any letter case, so "/silent" counts as well.
            if (Array.Exists(args, arg => arg.ToUpper() == "/SILENT"))
            {
                setup.Settings.Silent = true;
                try
                {
                    // No worker is passed in silent mode, so there is nothing to report progress
                    // to.
                    DFInstall.Install(null, setup);
                    return 0;
                }
                catch (Exception ex)
                {
                    setup.LogFile.WriteExceptionError("Installation fehlgeschlagen!", ex);
                    return 1;
                }
            }
            Application.EnableVisualStyles();
            Application.Run(new MainForm(setup));
            // The window path always gives 0; errors there show in the window and the log.
            return 0;
        }

        public static DFSetup CreateSetup()
        {
            DFSetup setup = new DFSetup();
            // A fixed name in the temporary folder, so every run writes the same log file.
            setup.LogFile = new DFLog(Path.Combine(Path.GetTempPath(), "WeldaDor.Lizenz.Installer.log"));
            setup.Settings = new DFSetupSettings();
            // GetCommandLineArgs includes the program's own path as its first element.
            setup.Settings.CmdLine = Environment.GetCommandLineArgs();
            setup.Settings.FeatureType = DFSetupSettings.Features.Local;
            // Full paths: where the system gives no Common Files folder, the install goes below the
            // working folder.
            setup.Settings.DfSYSFiles = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"WeldaDor\SYS"));
            setup.Settings.DfSYSFiles_x64 = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"WeldaDor\SYS"));
            // The assembly's version is the version this installer brings, e.g. 24.1.0.0.
            setup.Settings.Version_Lizenzen = typeof(Program).Assembly.GetName().Version;
            // A first registry built with the local feature, so the calls below have one to work
            // with.
            setup.DF_Registry = new DFRegistry(setup);

            DFInstSupport.CheckSystemRequirements(setup);
            setup.AvailableSetupTypes = new List<DFSetup.SetupTypes>();
            // Nothing installed: both a local and a server install are offered.
            if (!DFInstSupport.GetInstallState(setup))
            {
                setup.AvailableSetupTypes.Add(DFSetup.SetupTypes.Local);
                setup.AvailableSetupTypes.Add(DFSetup.SetupTypes.Server);
            }
            else
            {
                // Reads the feature after GetInstallState, which may have set it from the
                // installed product.
                bool server = setup.Settings.FeatureType == DFSetupSettings.Features.Server;
                // Installed 23.0 against 24.1 gives a negative result and an update; equal
                // versions give a repair; a higher installed version gives Newer.
                int compare = setup.Settings.InstalledVersion.CompareTo(setup.Settings.Version_Lizenzen);
                if (compare < 0)
                {
                    setup.AvailableSetupTypes.Add(server ? DFSetup.SetupTypes.Server_Update : DFSetup.SetupTypes.Local_Update);
                }
                else if (compare == 0)
                {
                    setup.AvailableSetupTypes.Add(server ? DFSetup.SetupTypes.Server_Repair : DFSetup.SetupTypes.Local_Repair);
                }
                else
                {
                    setup.AvailableSetupTypes.Add(server ? DFSetup.SetupTypes.Server_Newer : DFSetup.SetupTypes.Local_Newer);
                }
            }
            // The server key exists only for the server feature, which GetInstallState may have
            // found.
            setup.DF_Registry = new DFRegistry(setup);
            // Logs the chosen installation and feature type.
            setup.LogFile.Write("Installationsart: " + setup.Settings.InstallationType + " / " + setup.Settings.FeatureType);
            return setup;
        }
    }
}
