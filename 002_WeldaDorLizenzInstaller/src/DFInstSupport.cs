/*
 * Static helpers for a license installer: file and folder copy, move, rename and delete that keep
 * track of read-only flags, shortcut and uninstall registry entries, registry and OS queries, and
 * starting helper executables through DFProcess. Many methods take a DFSetup, which supplies
 * settings, registry wrappers and the log. Most of them report failure by writing to setup.LogFile
 * and returning false or -1, but several let exceptions reach the caller. CheckSystemRequirements
 * fills the static OS fields that the OS_* properties expose, so those properties only hold
 * meaningful values after it has run. GetInstallState chooses between Install and Update from the
 * registry and files on disk, and the patch-directory methods build a versioned patch folder from
 * the product's registry key.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Management;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

using System.Net.NetworkInformation;

namespace WeldaDor.Lizenz.Installer
{
    /// <summary>
    /// All members are static, and the only mutable state is the four OS-check fields, which
    /// CheckSystemRequirements writes.
    /// </summary>
    public static class DFInstSupport
    {
        [DllImport("mpr.dll", EntryPoint = "WNetGetUniversalName", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int WNetGetUniversalName(string lpLocalPath, [MarshalAs(UnmanagedType.U4)] int dwInfoLevel, IntPtr lpBuffer, [MarshalAs(UnmanagedType.U4)] ref int lpBufferSize);
        private const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        private const int REMOTE_NAME_INFO_LEVEL = 2;
        private const int ERROR_MORE_DATA = 234;
        private const int NOERROR = 0;

        /// <summary>
        /// Shell notification import that RefreshDesktop calls.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Stays null until CheckSystemRequirements assigns a fresh OS instance.
        /// </summary>
        private static OS os_Current;
        /// <summary>
        /// Holds the enum's default value until CheckSystemRequirements sets Green, Yellow or Red.
        /// </summary>
        private static DFSetup.Light os_Light;
        /// <summary>
        /// Display name shown to the user. CheckSystemRequirements first sets the minimum OS name
        /// and then, if the check passes, replaces it with the current OS name.
        /// </summary>
        private static string minOsName_Required = string.Empty;
        /// <summary>
        /// Starts as an empty Version (0.0) and is set to the minimum OS version by
        /// CheckSystemRequirements.
        /// </summary>
        private static Version os_Required = new Version();

        // -------------------------------------------------------------
        public static bool Is64Bit() => IntPtr.Size == 8;

        /// <summary>
        /// Reads the identifier string of the first processor from the registry and treats every
        /// value that does not contain "x86" as 64-bit; for example, "Intel64 Family 6 ..." gives
        /// true and "x86 Family 6 ..." gives false. It checks the machine, not the running process;
        /// Is64Bit checks the process.
        /// </summary>
        public static bool Os64Bit()
        {
            if ((Registry.GetValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0", "Identifier", null) as string).Contains("x86")) return false;
            else return true;
        }

        //---UNC-Pfad holen---
        public static string GetLocalPathFromUnc(string uncPath)
        {
            // Every failure, such as a WMI error or an unexpected path shape, falls back to
            // returning the input unchanged.
            try
            {
                // Paths that are not UNC paths, such as C:\Data, are already local and are
                // returned as they are.
                if (!uncPath.StartsWith(@"\\")) return uncPath;

                // Splits the path into host, share and remaining segments; for example,
                // \\PC1\Daten\Patch gives ["PC1", "Daten", "Patch"].
                string[] arr = uncPath.Replace(@"\\", "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                // Only shares on this machine can be mapped to a local folder. Another host, or a
                // path without a share name, is returned unchanged. The host name comparison
                // ignores case.
                if ((arr.Length < 2) || (arr[0].ToUpper() != Environment.MachineName.ToUpper())) return uncPath;

                // Queries WMI in the cimv2 namespace of the named host, which at this point is the
                // local machine.
                var scope = new ManagementScope($@"\\{arr[0]}\root\cimv2");
                // Looks up the share by name. A single quote in the name is escaped with a
                // backslash so the WQL string literal stays closed.
                var query = new SelectQuery($"Select * From Win32_Share Where Name = '{arr[1].Replace("'", "\\'")}'");
                var searcher = new ManagementObjectSearcher(scope, query);

                string localPath = String.Empty;
                // If several shares match, the path of the last one is kept.
                foreach (ManagementObject share in searcher.Get())
                {
                    localPath = share["path"].ToString();
                }

                // Appends the segments after the share name to the share's local folder. For
                // example, share Daten at D:\Daten plus Patch gives D:\Daten\Patch, and a share at
                // D:\ gives D:\Patch without a doubled backslash.
                if (arr.Length > 2)
                {
                    for (int i = 2; i < arr.Length; i++)
                    {
                        localPath = localPath.EndsWith(@"\") ? localPath + arr[i] : localPath + @"\" + arr[i];
                    }
                }

                return localPath;
            }
            catch { return uncPath; }
        }

        // -------------------------------------------------------------
        private static string CommonFilesPath()
        {
            // The x86 variable exists on 64-bit Windows and points to the 32-bit Common Files
            // folder. On 32-bit Windows it is null, so the plain Common Files variable is used
            // instead.
            string cpfPath = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
            if (cpfPath == null) cpfPath = Environment.GetEnvironmentVariable("CommonProgramFiles");
            return Path.Combine(cpfPath, @"WeldaDor\Sys");
        }

        // -------------------------------------------------------------
        public static void RegServer(string exeFile)
        {
            // Runs the executable with /regserver and no window. UseShellExecute must be false for
            // the changed EnvironmentVariables below to reach the child process.
            ProcessStartInfo psInfo = new ProcessStartInfo(exeFile, "/regserver");
            psInfo.CreateNoWindow = true;
            psInfo.UseShellExecute = false;
            // Adds the Sys folder under Common Files to the child's PATH only, so the started
            // process also searches that folder; the installer's own environment is not changed.
            string path = psInfo.EnvironmentVariables["PATH"];
            // Adds a separator if needed, so the new folder is not glued onto the last existing
            // PATH entry.
            if (!path.EndsWith(";")) path += ";";
            path += CommonFilesPath();
            psInfo.EnvironmentVariables["PATH"] = path;
            DFProcess.Run(psInfo, -1);
        }

        // -------------------------------------------------------------
        public static bool CreateShortcut(DFSetup setup, string shortcut, string target, string description, string icon)
        {
            // Overload that creates the shortcut with no command-line arguments.
            return DFInstSupport.CreateShortcut(setup, shortcut, target, String.Empty, description, icon);
        }
        /// <summary>
        /// Builds a .lnk file through the WSH shell COM object. It returns true after Save, and
        /// false with a logged exception for any failure, including creating the folder.
        /// </summary>
        public static bool CreateShortcut(DFSetup setup, string shortcut, string target, string arguments, string description, string icon)
        {
            try
            {
                //Sicherstellen, dass der Pfad vorhanden ist
                if (!Directory.Exists(Path.GetDirectoryName(shortcut)))
                {
                    // Creates the shortcut's parent folder first, so Save has a directory to write
                    // the file into.
                    Directory.CreateDirectory(Path.GetDirectoryName(shortcut));
                }

                //Shortcut anlegen
                IWshRuntimeLibrary.IWshShortcut iShortcut = (IWshRuntimeLibrary.IWshShortcut)new IWshRuntimeLibrary.WshShellClass().CreateShortcut(shortcut);
                iShortcut.TargetPath = target;
                iShortcut.Arguments = arguments;
                iShortcut.Description = description;
                iShortcut.IconLocation = icon;
                iShortcut.Save();

                setup.LogFile.Write("Shortcuts angelegt in " + shortcut);
                return true;
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("Erzeugen des Shortcuts fehlgeschlagen: " + ex.ToString());
                return false;
            }
        }

        // -------------------------------------------------------------
        public static string GetAllUsersFolder(Environment.SpecialFolder specialFolder) => Environment.GetFolderPath(specialFolder);

        // -------------------------------------------------------------
        //Ordner inkl. Unterordner kopieren
        private static int CopyDirectory(string src, string dst)
        {
            // Returns the number of files copied, or -1 after the first exception. Files copied
            // before the failure stay in place.
            int ret;
            try
            {
                ret = 0;
                // Only files are listed, recursively, so empty subfolders of src are not recreated
                // under dst.
                string[] arrFile = Directory.GetFiles(src, "*.*", SearchOption.AllDirectories);

                foreach (string filePath in arrFile)
                {
                    // Maps each file by replacing src with dst in its path; for example, src C:\A,
                    // dst D:\B and file C:\A\x\f.txt give D:\B\x\f.txt.
                    string target = filePath.Replace(src, dst);
                    if (!Directory.Exists(Path.GetDirectoryName(target))) Directory.CreateDirectory(Path.GetDirectoryName(target));

                    // Existing target files are overwritten.
                    File.Copy(filePath, target, true);
                    ret++;
                }
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }

        // -------------------------------------------------------------
        public static void DeleteUninstallEntry(string regKeyName)
        {
            // Removes the product's key under the Windows Uninstall list. A missing key, missing
            // rights, or a key that still has subkeys (DeleteSubKey refuses those) are all
            // ignored.
            try
            {
                Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + regKeyName);
            }
            catch { }
        }
        /// <summary>
        /// Describes the entry in the Windows programs list. Each value is handed to the DFRegKey
        /// first, and WriteRegistryEntries is called last with the setup.
        /// </summary>
        public static void CreateUninstallEntry(DFSetup setup, string regKeyName)
        {
            DFRegKey RegUninstallEntry = new DFRegKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + regKeyName);
            RegUninstallEntry.AddChangeRegistryEntry("Comments", "Copyright WeldaDor AG - All rights reserved.");
            RegUninstallEntry.AddChangeRegistryEntry("Contact", "support@vendor.example");
            // Icon, install location and uninstall program all point into the Business folder
            // under the product's program files folder.
            RegUninstallEntry.AddChangeRegistryEntry("DisplayIcon", Path.Combine(setup.Settings.DfProgramFiles, @"Business\Business_256.ico"));
            RegUninstallEntry.AddChangeRegistryEntry("DisplayName", WeldaDor.Lizenz.Installer.Properties.Resources.Produktname);
            RegUninstallEntry.AddChangeRegistryEntry("DisplayVersion", setup.Settings.Version_Lizenzen);
            RegUninstallEntry.AddChangeRegistryEntry("HelpLink", "http://www.vendor.example/");
            // Builds InstallDate as yyyyMMdd from the current local date, padding month and day to
            // two digits.
            RegUninstallEntry.AddChangeRegistryEntry("InstallDate", DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"));
            RegUninstallEntry.AddChangeRegistryEntry("InstallLocation", Path.Combine(setup.Settings.DfProgramFiles, @"Business"));
            // Records the folder the running installer assembly was loaded from as the install
            // source.
            RegUninstallEntry.AddChangeRegistryEntry("InstallSource", DFInstSupport.GetAssemblyStartupPath());
            // Major and minor version numbers are stored as DWORDs, while DisplayVersion holds the
            // full version text.
            RegUninstallEntry.AddChangeRegistryEntry("MajorVersion", setup.Settings.Version_Lizenzen.Major, RegistryValueKind.DWord);
            RegUninstallEntry.AddChangeRegistryEntry("MinorVersion", setup.Settings.Version_Lizenzen.Minor, RegistryValueKind.DWord);
            // In the Uninstall key, 1 for NoModify and NoRepair hides those options, and 0 for
            // NoRemove keeps removal available.
            RegUninstallEntry.AddChangeRegistryEntry("NoModify", 1, RegistryValueKind.DWord);
            RegUninstallEntry.AddChangeRegistryEntry("NoRemove", 0, RegistryValueKind.DWord);
            RegUninstallEntry.AddChangeRegistryEntry("NoRepair", 1, RegistryValueKind.DWord);
            RegUninstallEntry.AddChangeRegistryEntry("Publisher", "WeldaDor AG");
            // The uninstaller registered here is DFUninstall.exe in the Business folder.
            RegUninstallEntry.AddChangeRegistryEntry("UninstallString", Path.Combine(setup.Settings.DfProgramFiles, @"Business\DFUninstall.exe"));
            RegUninstallEntry.AddChangeRegistryEntry("URLInfoAbout", "http://www.vendor.example/");
            RegUninstallEntry.WriteRegistryEntries(setup);
        }

        /// <summary>
        /// Renames a file within its own folder, keeping its read-only flag. It returns false, with
        /// a log entry, when the source is missing, the new name already exists, or an exception
        /// occurs.
        /// </summary>
        public static bool RenameFile(DFSetup setup, string path, string newName)
        {
            try
            {
                if (!File.Exists(path))
                {
                    setup.LogFile.Write("Error: " + path + " existiert nicht!");
                    return false;
                }

                string newPath = Path.Combine(Path.GetDirectoryName(path), newName);
                // Refuses to replace an existing file with the new name.
                if (File.Exists(newPath))
                {
                    setup.LogFile.Write("Error: " + newPath + " bereits vorhanden!");
                    return false;
                }

                FileInfo fileInfo = new FileInfo(path);
                // Remembers the read-only flag and clears it so the move is not blocked. The same
                // flag is then set on the renamed file.
                bool isReadOnly = fileInfo.IsReadOnly;
                fileInfo.IsReadOnly = false;

                File.Move(path, newPath);

                FileInfo newFileInfo = new FileInfo(newPath);
                newFileInfo.IsReadOnly = isReadOnly;
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("Error: " + DFLog.GetExceptionString(ex));
                return false;
            }

            return true;
        }

        // -------------------------------------------------------------
        public static bool DeleteFile(DFSetup setup, string file)
        {
            // Returns false without logging when the file does not exist, and false with a log
            // entry when deleting fails. Only an actual deletion returns true.
            try
            {
                if (File.Exists(file))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // File.Delete throws on read-only files, so the flag is cleared first.
                    fileInfo.IsReadOnly = false;
                    File.Delete(file);
                }
                else return false;
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("ERROR: Fehler beim Löschen von " + file + Environment.NewLine + DFLog.GetExceptionString(ex));
                return false;
            }
            return true;
        }

        // -------------------------------------------------------------
        public static bool DeleteFolder(DFSetup setup, string folder)
        {
            // Unlike DeleteFile, a folder that does not exist counts as success and returns true.
            try
            {
                if (Directory.Exists(folder))
                {
                    // A recursive Directory.Delete fails on read-only files, so the flag is
                    // cleared on every file in the tree beforehand.
                    string[] arrFile = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
                    foreach (string filePath in arrFile)
                    {
                        var fileInfo = new FileInfo(filePath);
                        fileInfo.IsReadOnly = false;
                    }

                    Directory.Delete(folder, true);
                }
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("ERROR: Fehler beim Löschen von " + folder + Environment.NewLine + DFLog.GetExceptionString(ex));
                return false;
            }
            return true;
        }

        // -------------------------------------------------------------
        public static bool CopyFile(DFSetup setup, string source, string destination, bool overwrite)
        {
            // Single-file copy. The overwrite rules and read-only handling are in the private
            // CopyMoveFile.
            return DFInstSupport.CopyMoveFile(setup, source, destination, overwrite, true);
        }

        public static bool MoveFile(DFSetup setup, string source, string destination, bool overwrite)
        {
            // Single-file move. With overwrite set, an existing destination is deleted first.
            return DFInstSupport.CopyMoveFile(setup, source, destination, overwrite, false);
        }

        //---Dateien+Endung kopieren---
        public static int CopyFile(DFSetup setup, string srcFolder, string dstFolder, string searchPattern, bool overwrite)
        {
            // Copies the files in srcFolder that match the pattern (top level only). It returns
            // the count, or -1 if any file failed.
            return CopyMoveFile(setup, srcFolder, dstFolder, searchPattern, overwrite, true);
        }

        public static int MoveFile(DFSetup setup, string srcFolder, string dstFolder, string searchPattern, bool overwrite)
        {
            // Moves the matching top-level files. It returns the count, or -1 if any file failed.
            return CopyMoveFile(setup, srcFolder, dstFolder, searchPattern, overwrite, false);
        }

        private static int CopyMoveFile(DFSetup setup, string srcFolder, string dstFolder, string searchPattern, bool overwrite, bool copy)
        {
            // Subfolders are not searched. A missing srcFolder makes GetFiles throw, and nothing
            // here catches that.
            string[] files = Directory.GetFiles(srcFolder, searchPattern, SearchOption.TopDirectoryOnly);
            int nCount = 0;

            foreach (string src in files)
            {
                // Builds the destination by text replacement; for example, C:\In\a.txt with
                // srcFolder C:\In and dstFolder D:\Out gives D:\Out\a.txt.
                string dst = src.Replace(srcFolder, dstFolder);
                bool done = CopyMoveFile(setup, src, dst, overwrite, copy);
                if (done) nCount++;
            }

            // All or nothing for the return value: with 3 matches and 2 successes the result is
            // -1, while an empty match list gives 0 == 0 and returns 0. The log text says copy for
            // moves too.
            if (files.Length == nCount) return nCount;
            else
            {
                setup.LogFile.Write("Error: Es konnten nicht alle Dateien kopiert werden.");
                return -1;
            }
        }

        /// <summary>
        /// Copies or moves one file, creating the target folder. The destination's read-only flag
        /// ends up equal to the source's. It returns false when the source is missing or any
        /// exception occurs.
        /// </summary>
        private static bool CopyMoveFile(DFSetup setup, string source, string destination, bool overwrite, bool copy)
        {
            try
            {
                if (File.Exists(source))
                {
                    //Sicherstellen, dass der Pfad zieldatei vorhanden ist
                    if (!Directory.Exists(Path.GetDirectoryName(destination)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    }

                    //Vor dem Kopieren dst-datei zugreifbar machen
                    if ((File.Exists(destination)) & overwrite)
                    {
                        FileInfo fileInfo = new FileInfo(destination);
                        fileInfo.IsReadOnly = false;
                    }

                    // Read before the operation because, after a move, the source file no longer
                    // exists.
                    bool srcReadOnly = new FileInfo(source).IsReadOnly;

                    if (copy)
                    {
                        // Copy cases: if the destination exists and overwrite is set, it is
                        // replaced; if the destination is missing, a plain copy is made; if the
                        // destination exists and overwrite is off, nothing is copied but the
                        // method still returns true.
                        if ((File.Exists(destination)) & overwrite == true) { File.Copy(source, destination, overwrite); }
                        else
                        {
                            if (!File.Exists(destination)) File.Copy(source, destination);
                        }
                    }
                    else
                    {
                        // With overwrite the destination is deleted first, since File.Move cannot
                        // replace a file; File.Delete does nothing if the file is absent. Without
                        // overwrite, an existing destination makes Move throw, and the method
                        // returns false.
                        if (overwrite)
                        {
                            File.Delete(destination);
                        }

                        File.Move(source, destination);
                    }

                    //Nach dem Kopieren Dst-datei schreibgeschuetzt machen, falls src-datei bereits schreibgeschuetzt ist
                    FileInfo fi = new FileInfo(destination);
                    fi.IsReadOnly = srcReadOnly;
                }
                else
                {
                    setup.LogFile.Write("Error: " + source + " existiert nicht!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("Error: " + DFLog.GetExceptionString(ex));
                return false;
            }
            return true;
        }

        // -------------------------------------------------------------
        public static bool GetArchiveBit(string filename)
        {
            // True when the Archive attribute is set. A missing file makes GetAttributes throw.
            if ((File.GetAttributes(filename) & FileAttributes.Archive) == FileAttributes.Archive)
                return true;
            else
                return false;
        }

        // -------------------------------------------------------------
        public static string XmlReadString(string filename, string xPath)
        {
            // The text "0" is returned both for a missing file and for an XPath that matches
            // nothing, so callers cannot tell those cases from a stored value of 0.
            if (!File.Exists(filename)) return "0";
            else
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // refers to.
                xml.XmlResolver = null;
                // Parse errors from Load are not caught and reach the caller.
                xml.Load(filename);
                XPathNodeIterator nodes = xml.CreateNavigator().Select(xPath);

                // Returns the inner markup of the first match; for example, <v>1.2</v> gives
                // "1.2", and a node with child elements gives their markup as text.
                if (nodes.MoveNext()) return nodes.Current.InnerXml;
                else return "0";
            }
        }

        // -------------------------------------------------------------
        public static int GetDriveSpace(DFSetup setup, string path)
        {
            // Free space of the drive that holds the path, in MB.
            return (int)(new DriveInfo(Path.GetFullPath(path)).AvailableFreeSpace / (1024 * 1024));
        }

        // -------------------------------------------------------------
        public static void RemoveReadOnlyFlag(DFSetup setup, string path, string searchPattern, SearchOption searchOption)
        {
            // Logs a header, then the path of each file whose flag it actually clears. Files that
            // were already writable are not logged.
            setup.LogFile.Write("Schreibschutz entfernen...");
            // Errors while listing the files, such as a missing folder, are not caught.
            string[] arrFile = Directory.GetFiles(path, searchPattern, searchOption);

            //alle dateien einzeln betrachten...
            foreach (string filePath in arrFile)
            {
                // A file that fails is logged, and the loop carries on with the remaining files.
                try
                {
                    FileInfo fileInfo = new FileInfo(filePath);

                    if (fileInfo.IsReadOnly)
                    {
                        setup.LogFile.Write(filePath);
                        fileInfo.IsReadOnly = false;
                    }
                }
                catch (Exception ex)
                {
                    setup.LogFile.Write("ERROR: Schreibschutz von " + filePath + " konnte nicht entfernt werden." + Environment.NewLine + DFLog.GetExceptionString(ex));
                }
            }
        }

        // -------------------------------------------------------------
        //Verzeichnisrechte setzen
        public static int SetAcl(DFSetup setup, string sPath)
        {
            // Runs the bundled ACL tool from the Support\SetACL folder next to the installer
            // executable on the given path. It returns the result of DFProcess.Run, or -1 when an
            // exception is logged.
            try
            {
                string exeFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"Support\SetACL\SetACL32.exe");
                // Quotes the target path and passes it with object type file, the ace action and
                // the ACE specification string for the tool.
                string args = "-on \"" + sPath + "\" -ot file -actn ace -ace \"n:S-1-1-0;p:full;s:y;i:io,so;m:set;w:dacl\"";

                // The tool variant follows the machine's architecture (Os64Bit), not the bitness
                // of this process.
                if (Os64Bit())
                {
                    exeFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"Support\SetACL\SetACL64.exe");
                }

                return DFProcess.Run(exeFile, args);
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("ERROR: " + DFLog.GetExceptionString(ex));
                return -1;
            }
        }

        // -------------------------------------------------------------
        public static bool GetWindowsEdition()
        {
            // Returns true when EditionID contains "Home" or "Core". A missing value, or any other
            // edition, gives false.
            string edition = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", null) as string;
            if (edition != null) {
                if (edition.Contains("Home") || edition.Contains("Core"))
                {
                    return true;
                }
            }
            return false;
        }

        // -------------------------------------------------------------
        //Get DomainName
        public static bool GetDomainName(out String domainName)
        {
            try
            {
                // Reads the computer's DNS domain name. If reading it throws, domainName is null
                // and the method returns false.
                domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                return true;
            }
            catch
            {
                domainName = null;
                return false;
            }
        }

        // -------------------------------------------------------------
        //Copy Help Files
        public static int CopyHelpFiles(DFSetup setup)
        {
            // Runs DFCopyHelp.exe from the folder of the first command-line entry. It returns the
            // result of DFProcess.Run, or -1 when there is no command line or the executable is
            // missing.
            int ret = 0;
            if (setup.Settings.CmdLine.Length > 0)
            {
                setup.LogFile.Write("[CopyHelpFiles] CmdLine[0]=" + setup.Settings.CmdLine[0]);
                string parentFolder = Path.GetDirectoryName(setup.Settings.CmdLine[0]);
                // For example, CmdLine[0] = X:\Setup\Lizenz\setup.exe points to
                // X:\Setup\Lizenz\DFCopyHelp.exe.
                string exeFile = Path.Combine(parentFolder, "DFCopyHelp.exe");
                if (File.Exists(exeFile))
                {
                    ret = DFProcess.Run(exeFile);
                }
                else ret = -1;
            }
            else ret = -1;
            return ret;
        }

        // -------------------------------------------------------------
        //Copy Picture Files
        public static int CopyPictures(DFSetup setup)
        {
            // Starts DFCopyPic.exe with /AUTO from a Pflanzen folder that sits beside the folder
            // of the first command-line entry. It returns -1 when anything needed is missing.
            int ret = 0;
            if (setup.Settings.CmdLine.Length > 0)
            {
                setup.LogFile.Write("[CopyPictures] CmdLine[0]=" + setup.Settings.CmdLine[0]);
                DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(setup.Settings.CmdLine[0]));
                try
                {
                    // Goes up one level first; for example, X:\Setup\Lizenz\setup.exe leads to
                    // X:\Setup\Pflanzen. At a drive root Parent is null, the exception is logged,
                    // and -1 is returned.
                    dirInfo = dirInfo.Parent;
                    dirInfo = new DirectoryInfo(Path.Combine(dirInfo.FullName, "Pflanzen"));
                }
                catch (Exception ex)
                {
                    setup.LogFile.Write("[CopyPictures]: " + DFLog.GetExceptionString(ex));
                    return -1;
                }
                string exeFile = Path.Combine(dirInfo.FullName, "DFCopyPic.exe");
                string pictureSrcDir = Path.Combine(dirInfo.FullName, "MMPic");

                // Runs only when both the tool and its MMPic source folder exist.
                if (File.Exists(exeFile) && Directory.Exists(pictureSrcDir))
                {
                    ret = DFProcess.Run(exeFile, "/AUTO");
                }
                else ret = -1;
            }
            else ret = -1;
            return ret;
        }

        // -------------------------------------------------------------
        //Überprüft, ob das Archiv-Bit für diese Datei gesetzt ist.
        public static bool CheckArchiveBit(string filename)
        {
            // Same test as GetArchiveBit: true when the Archive attribute is set, and it throws
            // for a missing file.
            if ((File.GetAttributes(filename) & FileAttributes.Archive) == FileAttributes.Archive)
                return true;
            else
                return false;
        }

        // -------------------------------------------------------------
        //Holt die Anzahl der Uebergebenen Mandanten
        public static int GetAnzahlMandanten(string sasa800_cfg)
        {
            // Counts lines that do not start with # and contain ".db", then divides by two using
            // integer division; for example, 5 matching lines give 2.
            int nCount = 0;
            // Splits on Environment.NewLine (CRLF on Windows) and drops empty lines. A # only
            // marks a comment at the very start of a line.
            string[] lines = File.ReadAllText(sasa800_cfg).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                if (!line.StartsWith("#"))
                {
                    if (line.Contains(".db"))
                    {
                        nCount = nCount + 1;
                    }
                }
            }
            return nCount / 2;
        }

        // -------------------------------------------------------------
        //Umlaute ersetzen
        public static string ReplaceUmlaute(string input)
        {
            // Only lowercase ä, ö and ü are replaced, so "Müller Öl" becomes "Mueller Öl";
            // uppercase umlauts and ß stay as they are.
            return input.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue");
        }

        // -------------------------------------------------------------
        //Buchstaben oder Zahlen pruefen
        public static string GetLetterOrDigit(string input)
        {
            string output = String.Empty;
            // Replaces every character that is not a letter or digit with an underscore; for
            // example, "Haus 2-a" gives "Haus_2_a". Non-ASCII letters such as ä count as letters
            // and are kept.
            foreach (char c in input) if (!Char.IsLetterOrDigit(c)) output = output + "_"; else output = output + c;
            return output;
        }

        //Unicode in ASCII Format Konvertiert
        public static string ConvertUnicodeToAscii(string unicodeString)
        {
            // Re-encodes UTF-16 text as ASCII. With the ASCII encoding's default fallback, every
            // character above 127 becomes "?", so "Gärten" gives "G?rten" unless ReplaceUmlaute
            // ran first.
            Encoding ascii = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;
            byte[] unicodeBytes = unicode.GetBytes(unicodeString);
            // Convert the string into a byte array.
            byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);
            // Convert the new byte[] into a char[] and then into a string.
            char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
            ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
            string asciiString = new string(asciiChars);
            return asciiString;
        }

        // -------------------------------------------------------------
        public static bool IsSbs2008()
        {
            // True only when CurrentVersion is exactly "6.0" and ProductName contains the server
            // product name checked below. Missing values default to an empty string, which gives
            // false.
            String regKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            String CurrentVersion = Registry.GetValue(regKey, "CurrentVersion", String.Empty) as String;
            String ProductName = Registry.GetValue(regKey, "ProductName", String.Empty) as String;
            if (CurrentVersion == "6.0" && ProductName.Contains("Small Business Server 2008")) return true;
            else return false;
        }

        // -------------------------------------------------------------
        public static bool CreateUpdateManagerEventLog(DFSetup setup)
        {
            // Runs the update manager from the program files folder with -CreateLog. It returns
            // true whenever starting the process does not throw; the process result is not
            // checked.
            string sExeFile = System.IO.Path.Combine(setup.Settings.DfProgramFiles, @"Update-Manager_2\UpdateManager.exe");
            string sArgs = "-CreateLog";
            try
            {
                DFProcess.Run(sExeFile, sArgs);
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("ERROR: " + DFLog.GetExceptionString(ex));
                return false;
            }
            return true;
        }

        // -------------------------------------------------------------
        public static bool DisableUpdateManagerV1(DFSetup setup)
        {
            // Same pattern as CreateUpdateManagerEventLog, with -DisableUpdateManagerV1. Only an
            // exception while starting leads to false.
            string sExeFile = System.IO.Path.Combine(setup.Settings.DfProgramFiles, @"Update-Manager_2\UpdateManager.exe");
            string sArgs = "-DisableUpdateManagerV1";
            try
            {
                DFProcess.Run(sExeFile, sArgs);
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("ERROR: " + DFLog.GetExceptionString(ex));
                return false;
            }
            return true;
        }

        // -------------------------------------------------------------
        public static bool IsWindowsServer(DFSetup setup) => new OS(setup).IsServer;

        // -------------------------------------------------------------
        public static uint GetRandomNumber()
        {
            // Seeds from the current tick count truncated to int. Random.Next never returns a
            // negative number, so the result lies between 0 and int.MaxValue - 1.
            Random aRandom = new Random((int)DateTime.Now.Ticks);
            return Convert.ToUInt32(aRandom.Next());
        }

        /// <summary>
        /// Umbenennen einer Datei oder eines Ordners.
        /// Parameter sollen unterschiedliche Werte mit selber Schreibweise sein.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns>DirectoryInfo</returns>
        public static DirectoryInfo RenameFileOrDirectory(string oldValue, string newValue)
        {
            // Renames in two steps through oldValue + "_tmp", so a rename that only changes letter
            // case, such as Data to data, also works. If the temporary name already exists, the
            // first move throws and nothing is renamed. If the second move fails, the item is left
            // under the _tmp name.
            DirectoryInfo dinfo = new DirectoryInfo(oldValue);

            //Step 1 - Rename file/folder to a temporary file/folder name
            string tempName = oldValue + "_tmp";

            //Performing rename
            dinfo.MoveTo(tempName);

            //Check Details: In this example we want to rename "SourceDirectory" to "SourceDirectory"
            //Perhaps the user just wanted to rename S to s
            //One can't rename a file or folder having different text but same case

            DirectoryInfo dinfoNew = new DirectoryInfo(tempName);

            //Step 2 - Rename folder/file to new name
            dinfoNew.MoveTo(newValue);

            //Step 3 - The new name file/folder is returned back as output
            return new DirectoryInfo(newValue);
        }

        // -------------------------------------------------------------
        public static string GetSystemDrive(DFSetup setup)
        {
            //Environment.GetFolderPath(Environment.SpecialFolder.System), because 'SYSTEMDRIVE' could change after 'Umziehen'
            string systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Keeps the text up to and including the first colon, in uppercase; for example,
            // c:\Windows\System32 gives "C:".
            return systemDrive.Substring(0, systemDrive.IndexOf(":") + 1).ToUpper();
        }

        /// <summary>
        /// Same rule for any path: "d:\x" gives "D:". A path without a colon, such as a UNC path,
        /// makes IndexOf return -1, and the result is an empty string.
        /// </summary>
        public static string GetDrive(string path) => path.Substring(0, path.IndexOf(":") + 1).ToUpper();

        /// <summary>
        /// Drive letter of a special folder, for example "C:" for a folder on drive C.
        /// </summary>
        public static string GetDrive(Environment.SpecialFolder specialFolder) => DFInstSupport.GetDrive(Environment.GetFolderPath(specialFolder));

        /// <summary>
        /// Drive letter of the current user's temp folder.
        /// </summary>
        public static string GetTempDrive() => DFInstSupport.GetDrive(Path.GetTempPath());

        // -------------------------------------------------------------
        public static bool IsLocalHDD(DFSetup setup, string path)
        {
            try
            {
                // A null path gives false. A path without a colon, such as a UNC path, also gives
                // false without creating a DriveInfo.
                if (path == null) return false;
                // Only fixed drives count; removable, network and optical drives give false.
                // Exceptions are logged, and the result is false.
                if (path.Contains(":") && (new DriveInfo(path).DriveType == DriveType.Fixed)) return true;
            }
            catch (Exception ex)
            {
                setup.LogFile.WriteExceptionError(ex);
            }
            return false;
        }

        public static void UnregisterOutlookAddIn2003(DFSetup setup)
        {
            // Helper results -1 (key missing) and -2 (file missing) never pass the check below.
            int major = DFInstSupport.GetOutlookMajorVersion(setup);
            setup.LogFile.Write("Outlook-Version: " + major.ToString());

            // For example, a file version of 16.0.x has major 16 and leads to unregistering;
            // versions up to 12 are left untouched.
            if (major > 12)
            {
                string addInDLL = Path.Combine(setup.Settings.DfProgramFiles, @"Business\DFOutlookAddIn.dll");
                string exeFile = "regsvr32.exe";
                // regsvr32 /u unregisters the DLL and /s suppresses its message boxes; the DLL
                // path is quoted because it may contain spaces.
                string param = "/u /s \"" + addInDLL + "\"";

                setup.LogFile.Write("Unregister Outlook-AddIn: " + exeFile + " " + param);
                try
                {
                    DFProcess.Run(exeFile, param);
                }
                catch (Exception ex)
                {
                    setup.LogFile.Write("ERROR: " + DFLog.GetExceptionString(ex));
                }
            }
        }

        private static int GetOutlookMajorVersion(DFSetup setup)
        {
            // Reads the default value of the App Paths key for the executable. It returns -1 when
            // the key is missing, -2 when the registered file does not exist (a null value also
            // gives -2), and the file's major version otherwise.
            RegistryKey key = Registry.LocalMachine;
            key = key.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE");
            if (key != null)
            {
                string outlookExe = key.GetValue(null) as string;
                setup.LogFile.Write("Outlook.exe=" + outlookExe);
                if (File.Exists(outlookExe))
                {
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(outlookExe);
                    setup.LogFile.Write("Version=" + fileVersion.FileVersion);
                    return fileVersion.FileMajorPart;
                }
                else
                {
                    setup.LogFile.Write("ERROR: " + outlookExe + " Datei nicht gefunden!");
                    return -2;
                }
            }
            else
            {
                setup.LogFile.Write("Outlook-Addin: Registrierungsschlüssel konnte nicht geöffnet werden.");
                return -1;
            }
        }

        public static bool IsServerInstalled(DFSetup setup)
        {
            try
            {
                // Reads IsServer under the product key. Convert.ToBoolean turns a missing value
                // (null) into false, a nonzero number into true, and parses "True" or "False". Any
                // other value throws, is logged, and gives false.
                RegistryKey key = Registry.LocalMachine;
                key = key.OpenSubKey(@"SOFTWARE\WeldaDor\GaLaBau 6.0");
                if (key == null) return false;

                return Convert.ToBoolean(key.GetValue("IsServer"));
            }
            catch (Exception e)
            {
                setup.LogFile.WriteExceptionError(e);
                return false;
            }
        }

        public static void RunWeldaDorSupportAnfrage(DFSetup setup)
        {
            setup.LogFile.Write("WeldaDor.SupportAnfrage starten...");

            // Checks by process name, so an instance that is already running is not started a
            // second time.
            if (!DFProcess.IsRunning(setup, "WeldaDor.SupportAnfrage"))
            {
                // The executable sits in SYS under the 32-bit Common Files folder from the
                // settings and is started with /Tray.
                string exeFile = Path.Combine(setup.Settings.DfCommonFiles_x86, @"SYS\WeldaDor.SupportAnfrage.exe");
                string args = "/Tray";
                setup.LogFile.Write(exeFile + " " + args);
                DFProcess.Run(exeFile, args, 0, true);
            }
            else setup.LogFile.Write("WeldaDor.SupportAnfrage läuft bereits...");
        }

        public static void StopWeldaDorSupportAnfrage(DFSetup setup)
        {
            setup.LogFile.Write("WeldaDor.SupportAnfrage.exe beenden...");
            // The closing itself is left to DFProcess.TrySaveShutdown, which receives the process
            // name and the close window message.
            DFProcess.TrySaveShutdown(setup, "WeldaDor.SupportAnfrage", DFProcess.WeldaDorWindowMessage.WM_DFST_CLOSE);
        }

        public static void UpdateIcons(DFSetup setup)
        {
            // Finds the folder that holds all user profiles as the parent of the current profile,
            // then deletes IconCache.db for every profile folder in it.
            string profilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            List<string> usernameList = new List<string>();

            DirectoryInfo dirInfoProfile = new DirectoryInfo(profilePath);

            setup.LogFile.Write("UserProfile: " + dirInfoProfile.FullName);

            try
            {
                dirInfoProfile = dirInfoProfile.Parent;

                setup.LogFile.Write("Users-Folder: " + dirInfoProfile.FullName);
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("ERROR: Parent-Dir. nicht vorhanden: " + dirInfoProfile.FullName);
                setup.LogFile.Write(DFLog.GetExceptionString(ex));
                return;
            }

            // Collects the names of all profile folders in lowercase, including ones that do not
            // belong to a real user. Those simply produce a path that does not exist.
            foreach (var dir in Directory.GetDirectories(dirInfoProfile.FullName)) usernameList.Add(new DirectoryInfo(dir).Name.ToLower());

            string currentIconCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IconCache.db").ToLower();
            string currentUsername = Environment.UserName.ToLower();

            setup.LogFile.Write(currentUsername + ": " + currentIconCachePath);

            foreach (var username in usernameList)
            {
                string iconCachePath = currentIconCachePath.Replace(currentUsername, username);
                setup.LogFile.Write(username + ": " + iconCachePath);

                if (File.Exists(iconCachePath))
                {
                    try
                    {
                        // Clears read-only before deleting. A failure for one profile is logged,
                        // and the other profiles are still processed.
                        new FileInfo(iconCachePath).IsReadOnly = false;
                        File.Delete(iconCachePath);

                        setup.LogFile.Write(iconCachePath + " wurde gelöscht.");
                    }
                    catch (Exception ex)
                    {
                        setup.LogFile.Write("ERROR: " + iconCachePath + " konnten nicht gelöscht werden!");
                        setup.LogFile.Write(DFLog.GetExceptionString(ex));
                    }
                }
                else
                {
                    setup.LogFile.Write(iconCachePath + " wurde nicht gefunden!");
                }
            }
        }

        public static string GetSoftwareRegString32bit(string subKey)
        {
            // Inserts Wow6432Node only when this process is 64-bit (Is64Bit); for example, "X\Y"
            // gives SOFTWARE\Wow6432Node\X\Y there, and SOFTWARE\X\Y in a 32-bit process.
            string wow6432Node = DFInstSupport.Is64Bit() ? "Wow6432Node\\" : string.Empty;
            return @"SOFTWARE\" + wow6432Node + subKey;
        }

        /// <summary>
        /// Path.Combine only joins the strings with a backslash, giving SOFTWARE\subKey.
        /// </summary>
        public static string GetSoftwareRegString(string subKey) => Path.Combine(@"SOFTWARE\", subKey);

        public static void RefreshDesktop()
        {
            // Passes no item pointers, so the notification does not name a particular file or
            // folder.
            SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Sets InstallationType as a side effect and returns true only when it ends as Update. It
        /// also sets InstalledVersion whenever the product's registry key is found.
        /// </summary>
        public static bool GetInstallState(DFSetup setup)
        {
            setup.Settings.InstallationType = DFSetupSettings.InstType.Install;

            // A nonzero result from ReadRegistryEntries is treated as the product key being
            // present; without the key, the result stays Install and false.
            if (setup.DF_Registry.RegKey_Lizenzen.ReadRegistryEntries() != 0)
            {
                setup.LogFile.Write("Registrypfad gefunden: " + setup.DF_Registry.RegKey_Lizenzen.ToString());
                string destSys = setup.Settings.DfSYSFiles;
                // A missing or empty Version value is recorded as 0.0.0.0.
                string version = (string)setup.DF_Registry.RegKey_Lizenzen.GetValue("Version");
                if (!string.IsNullOrEmpty(version))
                {
                    setup.LogFile.Write("Version in Registry gefunden: " + version);
                    setup.Settings.InstalledVersion = new Version(version);
                }
                else setup.Settings.InstalledVersion = new Version("0.0.0.0");

                // Without a SYS folder in the settings, the method returns false even though
                // InstalledVersion has already been set.
                if (destSys != null)
                {
                    string libClient = Path.Combine(destSys, "DFLicenseCli.dll");
                    // An installed client library makes this an update.
                    if (File.Exists(libClient))
                    {
                        setup.LogFile.Write(libClient + " gefunden.");
                        setup.Settings.InstallationType = DFSetupSettings.InstType.Update;
                    }

                    // Feststellen ob es sich um einen Lizenzservers handelt
                    string libServer = Path.Combine(destSys, "DFLicenseSrv.exe");
                    if (File.Exists(libServer))
                    {
                        // An installed server binary upgrades a Local selection to Server, so the
                        // update keeps the server role.
                        if (setup.Settings.FeatureType == DFSetupSettings.Features.Local) setup.Settings.FeatureType = DFSetupSettings.Features.Server;
                        setup.LogFile.Write(libServer + " gefunden.");
                        setup.Settings.InstallationType = DFSetupSettings.InstType.Update;
                    }
                    else if (setup.Settings.FeatureType == DFSetupSettings.Features.Server)
                    {
                        setup.Settings.InstallationType = DFSetupSettings.InstType.Install;
                    }

                    return setup.Settings.InstallationType == DFSetupSettings.InstType.Update;
                }
            }
            return false;
        }

        /// <summary>
        /// Folder of the running installer assembly; CreateUninstallEntry stores it as
        /// InstallSource.
        /// </summary>
        public static string GetAssemblyStartupPath() => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        #region OS-Checks
        /// <summary>
        /// These four properties only return what the last CheckSystemRequirements call stored;
        /// before that call they hold null, the enum default, an empty string and 0.0.
        /// </summary>
        public static OS OS_Current { get { return os_Current; } }
        public static DFSetup.Light OS_Light { get { return os_Light; } }
        public static string MinOsName_Required { get { return minOsName_Required; } }
        public static Version OS_Required { get { return os_Required; } }

        /// <summary>
        /// Returns Green when current &gt;= required and Red otherwise. Version compares component
        /// by component, and an undefined build or revision (-1) ranks below 0, so 6.1 is less than
        /// 6.1.0.0.
        /// </summary>
        public static DFSetup.Light Compare(Version required, Version current)
        {
            if (current.CompareTo(required) >= 0)
            {
                return DFSetup.Light.Green;
            }
            else
            {
                return DFSetup.Light.Red;
            }
        }

        /// <summary>
        /// Same comparison with an inclusive upper bound: Green only when required &lt;= current
        /// &lt;= max.
        /// </summary>
        public static DFSetup.Light Compare(Version required, Version current, Version max)
        {
            if (current.CompareTo(required) >= 0 && current.CompareTo(max) <= 0)
            {
                return DFSetup.Light.Green;
            }
            else
            {
                return DFSetup.Light.Red;
            }
        }

        public static void CheckSystemRequirements(DFSetup setup)
        {
            os_Current = new OS(setup);

            //Ist es ein Serversystem...
            if (DFInstSupport.IsWindowsServer(setup))
            {
                minOsName_Required = "Microsoft Windows Server 2008 R2";
                os_Required = new Version("6.1.0.0");
            }
            else
            {
                minOsName_Required = "Microsoft Windows 7";
                os_Required = new Version("6.1.0.0");
            }

            // If the OS could not be determined, the light is Yellow and installation is still
            // allowed. The minimum name and version stay at the values set above.
            if (os_Current.Error)
            {
                os_Light = DFSetup.Light.Yellow;
                setup.LogFile.Write("Betriebsystem konnte nicht ermittelt werden. Installation möglich, aber ohne Gewähr.");
            }
            else
            {
                setup.LogFile.Write(string.Format("OS : Required={0}  Current={1}", os_Required, os_Current.Version));

                if (DFInstSupport.Compare(os_Required, os_Current.Version) != DFSetup.Light.Red)
                {
                    os_Light = DFSetup.Light.Green;
                    // After a passing check, MinOsName_Required shows the current OS name instead
                    // of the minimum.
                    minOsName_Required = os_Current.Name;
                    setup.LogFile.Write("Betriebsystem wird unterstützt.");
                }
                else
                {
                    os_Light = DFSetup.Light.Red;
                    setup.LogFile.Write("Betriebsystem wird nicht unterstützt. Keine Installation möglich.");
                }
            }
        }
        #endregion

        #region PATCH_ Directory

        /// <summary>
        /// Reads the PatchPath value from the product's registry key and turns a UNC path to a
        /// share on this machine into a local folder. A missing value stays null, because
        /// GetLocalPathFromUnc returns its input when it fails.
        /// </summary>
        public static string GetPatchPath(DFSetup setup)
        {
            string productPath = setup.DF_Registry.RegKey_Product.GetValue(DFRegistry.Product.PatchPath) as string;
            return DFInstSupport.GetLocalPathFromUnc(productPath);
        }

        /// <summary>
        /// Deletes subfolders of the patch folder whose names start with PATCH_ (ignoring case)
        /// unless the name ends with the current license version. A null, empty or missing folder
        /// is skipped.
        /// </summary>
        private static void DeletePatchDirectories(DFSetup setup, string folder)
        {
            setup.LogFile.Write("Alte Patch-Verzeichnisse löschen");

            if (!string.IsNullOrEmpty(folder))
            {
                if (Directory.Exists(folder))
                {
                    DirectoryInfo subFolderList = new DirectoryInfo(folder);
                    foreach (DirectoryInfo subFolder in subFolderList.GetDirectories())
                    {
                        if (subFolder.Name.ToUpper().StartsWith("PATCH_") && !subFolder.Name.EndsWith(setup.Settings.Version_Lizenzen.ToString()))
                        {
                            try
                            {
                                setup.LogFile.Write("Lösche altes Patch-Verzeichnis: " + subFolder.FullName);
                                // Read-only files would make the recursive Directory.Delete fail,
                                // so their flags are cleared first.
                                DFInstSupport.RemoveReadOnlyFlag(setup, subFolder.FullName, "*.*", SearchOption.AllDirectories);
                                Directory.Delete(subFolder.FullName, true);
                            }
                            catch (Exception ex)
                            {
                                // A failure is logged with the parent folder's name, and the loop
                                // moves on to the next subfolder.
                                setup.LogFile.WriteExceptionError("Fehler beim Löschen von '" + folder + "'", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Old patch folders are removed first, then the folder for the current version is created
        /// if it is missing. Deletion errors are logged and do not stop the creation step.
        /// </summary>
        public static void PreparePatchDirectories(DFSetup setup)
        {
            string patchPath = DFInstSupport.GetPatchPath(setup);

            try
            {
                DFInstSupport.DeletePatchDirectories(setup, patchPath);
            }
            catch (Exception ex)
            {
                setup.LogFile.WriteExceptionError("Fehler beim Löschen der alten Hotfix Verzeichnisse", ex);
            }

            // Without a patch path in the registry there is no patch folder to prepare.
            if (string.IsNullOrEmpty(patchPath))
            {
                return;
            }

            string patchDir = setup.Settings.Version_Lizenzen.ToString();
            string patchPathVersion = patchPath;

            if (!patchPathVersion.Contains(patchDir))
            {
                patchPathVersion = Path.Combine(patchPathVersion, "Patch_" + patchDir);
            }

            // An existing folder is left as it is, so calling this again does nothing further.
            if (!Directory.Exists(patchPathVersion))
            {
                setup.LogFile.Write("[PrepareHotfixDirectories] NewHotfixDir: " + patchPathVersion);
                Directory.CreateDirectory(patchPathVersion);
            }
        }

        public static void StartPatchInstaller(DFSetup setup)
        {
            setup.LogFile.Write("Start Patch-Installer...");

            // On a 64-bit OS, the 64-bit registry view is opened explicitly, so the key is read
            // from the native hive even when this process runs as 32-bit.
            RegistryKey key = (Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine);
            key = key.OpenSubKey(@"SOFTWARE\WeldaDor\Produkte\UPDATE_MANAGER");
            if (key == null)
            {
                setup.LogFile.WriteError("Patch-Installer RegistryKey nicht gefunden!");
                return;
            }

            string programPath = key.GetValue("ProgramPath") as string;
            if (programPath == null)
            {
                setup.LogFile.WriteError("Patch-Installer ProgramPath Value nicht gefunden!");
                return;
            }

            if (programPath != null)
            {
                string updateManagerInstallerFile = Path.Combine(programPath, "WeldaDor.Installer.exe");
                // A missing installer executable is only logged as an error; nothing is started.
                if (File.Exists(updateManagerInstallerFile))
                {
                    try
                    {
                        string args = "/CHECKPATCHES";
                        setup.LogFile.Write("Start: " + updateManagerInstallerFile + " " + args);
                        // Starts the installer with /CHECKPATCHES, then waits until no process
                        // with that name is running, so the caller only continues after the patch
                        // check has finished. Exceptions from either step are logged.
                        DFProcess.Run(updateManagerInstallerFile, args);
                        DFProcess.WaitForProcessNameToExit(setup, "WeldaDor.Installer");
                    }
                    catch (Exception ex)
                    {
                        setup.LogFile.WriteExceptionError(ex);
                    }
                }
                else setup.LogFile.WriteError(updateManagerInstallerFile + " nicht gefunden!");
            }
        }

        #endregion
    }

}
