/*
 * Runs the license-manager installation in a fixed order. It closes running license and support
 * programs, copies program references from folders beside the executable, and registers the
 * license server as a Windows service when the server feature applies. It then sets permissions,
 * writes registry data, extends the machine PATH, creates the start-menu shortcut and finally
 * starts the service. The server feature is used only when a Server folder ships with the setup,
 * and several steps differ between a fresh install and other installation types.
 * AddToPathVarIfNotExists, CreateShortcuts and DoSilent are helpers that Install calls along the
 * way.
 */
using WeldaDor.SetupKernel;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace WeldaDor.Lizenz.Installer
{
    public class DFInstall
    {

        internal static bool Install(BackgroundWorker worker, DFSetup setup)
        {
            // A requested server install is downgraded to Local when no Server folder sits next to
            // the executable, so every later Server check sees the corrected feature.
            bool serverSetup = Directory.Exists(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Server"));
            if (setup.Settings.FeatureType == DFSetupSettings.Features.Server && !serverSetup)
            {
                setup.Settings.FeatureType = DFSetupSettings.Features.Local;
            }
            setup.LogFile.Write("Beende Lizenzprogramme");
            DFProcess.TrySaveShutdown(setup, "DFLicenseMgr", DFProcess.WeldaDorWindowMessage.WM_DFST_CLOSE);
            DFProcess.TrySaveShutdown(setup, "DFLicenseUser", DFProcess.WeldaDorWindowMessage.WM_DFST_CLOSE);
            setup.LogFile.Write("Beende Support-Tool");
            DFProcess.TrySaveShutdown(setup, "WeldaDor.SupportAnfrage", DFProcess.WeldaDorWindowMessage.WM_DFST_CLOSE);
            if (setup.Settings.FeatureType == DFSetupSettings.Features.Server)
            {
                // Alten Dienst stoppen vor der Installation
                DFInstall.DoSilent("SC.EXE", "stop \"WeldaDor Lizenzserver\" 4:4:3");
            }
            // Any type other than a fresh install loads the existing registry data here, before
            // the Update and Write calls further down.
            if (setup.Settings.InstallationType != DFSetupSettings.InstType.Install)
            {
                //Install from Backup
                setup.DF_Registry.Read(setup);
            }
            // Copy Reference to Program
            SetupReference reference = new SetupReference
            (
                SetupReference.DestinationProgram.DFLicenseMgr,
                SetupReference.SetupMode.Silent,
                SetupLog.LogMode.FullWithHeader,
                setup.LogFile.Filename
            );
            // Each CopyReferenceToProgram call receives a NAME="folder" assignment followed by a
            // space, for example PROGRAMFILES="C:\Program Files (x86)\Common Files" plus a
            // trailing space. The variable set is reassigned before every call.
            string set = "PROGRAMFILES=\"" + Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) + "\" ";
            reference.CopyReferenceToProgram(setup.Settings.InstallationType.ToString(), Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Manager"), set, false);
            // The status sets from ManagerStatus, and later ServerStatus, are copied only on a
            // fresh install.
            if (setup.Settings.InstallationType == DFSetupSettings.InstType.Install)
            {
                set = "PROGRAMDATA=\"" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\" ";
                reference.CopyReferenceToProgram(setup.Settings.InstallationType.ToString(), Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ManagerStatus"), set, false);
            }
            // On 64-bit Windows the x64 references get DfSYSFiles_x64 as SYSPATH, and an older x64
            // DLL in the 32-bit common-files SYS folder is removed.
            if (DFInstSupport.Is64Bit())
            {
                set = "SYSPATH=\"" + setup.Settings.DfSYSFiles_x64 + "\" ";
                reference.CopyReferenceToProgram(setup.Settings.InstallationType.ToString(), Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Managerx64"), set, false);
                // Alte 64-Bit-Version in %ProgramFiles(x86)% löschen
                string pathOld64 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"WeldaDor\SYS", "DFLicenseCli_x64.dll");
                if (File.Exists(pathOld64))
                {
                    File.Delete(pathOld64);
                }
            }
            //Copy Server Files if client is server or server is available
            if (setup.Settings.FeatureType == DFSetupSettings.Features.Server)
            {
                set = "PROGRAMFILES=\"" + Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) + "\" ";
                reference.CopyReferenceToProgram(setup.Settings.InstallationType.ToString(), Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Server"), set, false);
                // On a fresh install the service is deleted and then recreated, so create does not
                // meet an existing service of that name. SC.EXE requires the space after binPath=
                // and start=, and start= auto makes the service start with Windows. Each SC call
                // waits up to 5 seconds and its result is not checked.
                if (setup.Settings.InstallationType == DFSetupSettings.InstType.Install)
                {
                    setup.LogFile.Write("Registriere Lizenzserverdienst.");
                    set = "PROGRAMDATA=\"" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\" ";
                    reference.CopyReferenceToProgram(setup.Settings.InstallationType.ToString(), Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ServerStatus"), set, false);

                    DFInstall.DoSilent("SC.EXE", "delete \"WeldaDor Lizenzserver\"");
                    DFInstall.DoSilent("SC.EXE", "create \"WeldaDor Lizenzserver\" binPath= \"" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"WeldaDor\SYS", "DFLicenseSrv.exe") + "\" start= auto");
                    DFInstall.DoSilent("SC.EXE", "description \"WeldaDor Lizenzserver\" \"WeldaDor Lizenzserver\"");
                }
            }
            // Read-only flags are cleared on everything below the common application data SYSTEM
            // folder before its ACL is set.
            DFInstSupport.RemoveReadOnlyFlag(setup, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SYSTEM"), "*.*", SearchOption.AllDirectories);
            // ACL setzen
            DFInstSupport.SetAcl(setup, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SYSTEM"));
            DFInstSupport.SetAcl(setup, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WeldaDor"));

            // Registry
            if (setup.Settings.InstallationType == DFSetupSettings.InstType.Install)
            {
                setup.DF_Registry.Create(setup);
            }
            else
            {
                setup.DF_Registry.Update(setup);
            }
            // Write runs in both cases, after Create or Update has prepared the data. Only
            // afterwards are old patch keys deleted and patch directories prepared.
            setup.DF_Registry.Write(setup);
            // Alte Einträge löschen
            DFRegistry.DeletePatchKeys(setup);
            DFInstSupport.PreparePatchDirectories(setup);
            // Pfad ergänzen
            setup.LogFile.Write("Ergänze Pfad-Variablen.");
            // Reads the machine-level PATH and adds the SYS and license-manager folders, plus the
            // x64 system folder on 64-bit, only when they are absent. It writes the result back in
            // a single call, which needs administrator rights because it changes the machine
            // environment.
            string sPath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
            string sToAddSys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"WeldaDor\SYS");
            string sToAddManager = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"WeldaDor\DFLizenzen");
            sPath = DFInstall.AddToPathVarIfNotExists(sPath, sToAddSys);
            sPath = DFInstall.AddToPathVarIfNotExists(sPath, sToAddManager);
            if (DFInstSupport.Is64Bit())
            {
                sPath = DFInstall.AddToPathVarIfNotExists(sPath, setup.Settings.DfSYSFiles_x64);
            }
            Environment.SetEnvironmentVariable("PATH", sPath, EnvironmentVariableTarget.Machine);

            // ShortCuts
            setup.LogFile.Write("Programmverknüpfungen anlegen.");
            DFInstall.CreateShortcuts(setup);
            DFShortcut.ClearIconCache(setup);

            // The service starts last, after its files, ACLs, registry data and PATH entries are
            // in place.
            if (setup.Settings.FeatureType == DFSetupSettings.Features.Server)
            {
                setup.LogFile.Write("Starte Lizenzserver-Dienst.");
                DFInstall.DoSilent("SC.EXE", "start \"WeldaDor Lizenzserver\"");
            }
            setup.LogFile.Write("Fertig.");
            // Returns true whenever the method runs to this point; no step above changes the
            // result.
            return true;
        }

        /// <summary>
        /// Treats sToAddSys as present when its first occurrence ends at the end of sPath or right
        /// before a ';'. With sPath "C:\A;C:\B", adding "C:\A" finds index 0 and a ';' at position
        /// 4, so nothing changes. Adding "C:\B" ends exactly at the string end, so it is also
        /// unchanged. Adding "C:\C" is absent and gives "C:\A;C:\B;C:\C". With "C:\AB;" the
        /// character after "C:\A" is 'B', so "C:\A" is appended.
        /// </summary>
        private static string AddToPathVarIfNotExists(string sPath, string sToAddSys)
        {
            // 20190801: Neue Prüffunktion, weil Pfad fehlte, nachdem DIS2019 (allg. Nachinstallationen) installiert wurde.
            // Laut https://www.ghacks.net/2017/01/19/maximum-path-length-limitation-in-windows-10/
            // kam das wohl per se vor. Ggf. wird Pfad durch Drittinstallation überschrieben.
            bool featureAlreadyAdded = false;
            int index = sPath.IndexOf(sToAddSys);
            if (index >= 0)
            {
                if (sPath.Length > index + sToAddSys.Length)
                {
                    // In der Mitte des Textes gefunden. Kein sonstiger Treffer dahinter?
                    // -> Wenn Semikolon, dann Treffer.
                    if (sPath[index + sToAddSys.Length] == ';')
                    {
                        featureAlreadyAdded = true;
                    }
                }
                else
                {
                    // Am Ende des Textes gefunden. Dann reicht Treffer ok.
                    featureAlreadyAdded = true;
                }
            }
            // Feature noch nicht eingetragen: anfügen
            if (!featureAlreadyAdded)
            {
                // A separator is added only when missing, so a PATH ending in ';' gets no empty
                // entry.
                if (!sPath.EndsWith(";"))
                {
                    sPath += ";";
                }
                sPath += sToAddSys;
            }
            return sPath;
        }

        public static void CreateShortcuts(DFSetup setup)
        {
            // The same name, with a non-breaking space (U+00A0), is used for the .lnk file and for
            // the shortcut title.
            string sAppName = "WeldaDor" + '\xa0' + "Lizenz-Manager";   // '\xa0': Ungewöhnliches Leerzeichen.

            setup.LogFile.Write("Shortcuts anlegen...");
            bool success = false;
            string linkPath = Path.Combine(DFInstSupport.GetAllUsersFolder(Environment.SpecialFolder.CommonPrograms), "WeldaDor\\", sAppName + ".lnk");
            // Earlier link names, one with a non-breaking space and one with a normal space, are
            // passed to UpdateShortcutName together with the new path.
            string[] oldLinkPaths = new string[]
            {
                // 20191008: Neuer Pfad ist 'XY.Lizenz-Manager.lnk', ohne 'd'!
                Path.Combine(DFInstSupport.GetAllUsersFolder(Environment.SpecialFolder.CommonPrograms), "WeldaDor\\WeldaDor\u00A0Lizenzmanager.lnk"),
                Path.Combine(DFInstSupport.GetAllUsersFolder(Environment.SpecialFolder.CommonPrograms), "WeldaDor\\WeldaDor Lizenzmanager.lnk"),
            };
            // A new shortcut to DFLicenseMgr.exe with its icon is created only when
            // UpdateShortcutName returns false, and only then is its result logged.
            if (!DFShortcut.UpdateShortcutName(setup, oldLinkPaths, linkPath))
            {
                success = DFInstSupport.CreateShortcut(setup, linkPath,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "WeldaDor\\DFLizenzen\\DFLicenseMgr.exe"),
                    sAppName,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "WeldaDor\\DFLizenzen\\DFLicenseMgr.ico"));
                setup.LogFile.Write("Startmenü-Shortcut erzeugt (lokal): " + success);
            }
            setup.LogFile.Write("Shortcuts fertig.");
        }

        /// <summary>
        /// Starts the program without a shell or window and waits at most 5000 ms. A process still
        /// running after that is left running, and its exit code is not read. Disposing the Process
        /// object does not end the process.
        /// </summary>
        private static void DoSilent(string Programm, string Parameter)
        {
            using Process process = new Process
            {
                StartInfo =
                    {
                        FileName = Programm,
                        Arguments = Parameter,
                        CreateNoWindow = true,
                        UseShellExecute = false
                    }
            };
            process.Start();
            process.WaitForExit(5000);
        }
    }
}
