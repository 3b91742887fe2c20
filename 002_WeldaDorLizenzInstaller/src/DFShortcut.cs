/*
 * Creates, reads, renames and deletes Windows .lnk shortcuts through the Windows Script Host COM
 * objects. It also gets and sets a per-file id through two native functions and clears the shell
 * icon cache. Every method takes the DFSetup whose LogFile receives progress and errors. Most
 * failures are caught, logged and turned into a false or null result. Renaming loads the old
 * shortcut into an instance, changes its path and fields, saves it and only then deletes the old
 * file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;

namespace WeldaDor.Lizenz.Installer
{
    public class DFShortcut
    {
        /// <summary>
        /// Both native entry points are treated as returning 0 on success; a missing DLL or entry
        /// point surfaces as an exception that the wrappers below catch.
        /// </summary>
        [DllImport("AppUserModelId.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetAppUserModelId([In, MarshalAs(UnmanagedType.LPWStr)] string filename,
                                                    [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder appUserModelId);

        [DllImport("AppUserModelId.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetAppUserModelId([In, MarshalAs(UnmanagedType.LPWStr)] string filename,
                                                    [In, MarshalAs(UnmanagedType.LPWStr)] string appUserModelId);


        /// <summary>
        /// Returns the id read into a 256-character buffer, or null when the native call returns
        /// non-zero or throws; the exception is logged, not rethrown.
        /// </summary>
        public static string GetId(DFSetup setup, string filename)
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(256);
            bool success = false;

            try
            {
                success = GetAppUserModelId(filename, buffer) == 0;
            }
            catch (Exception e)
            {
                setup.LogFile.WriteExceptionError("GetAppUserModel.Id fehlgeschlagen!", e);
            }

            if (success)
            {
                return buffer.ToString();
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the native call returns 0; a thrown exception is logged and gives
        /// false.
        /// </summary>
        public static bool SetId(DFSetup setup, string filename, string appUserModelId)
        {
            bool success = false;

            try
            {
                success = SetAppUserModelId(filename, appUserModelId) == 0;
            }
            catch (Exception e)
            {
                setup.LogFile.WriteExceptionError("SetAppUserModel.Id fehlgeschlagen!", e);
            }

            return success;
        }


        public string FullName
        { get { return this.fullName; } set { this.fullName = value; } }
        public string Target
        { get { return this.target; } set { this.target = value; } }
        public string Arguments
        { get { return this.arguments; } set { this.arguments = value; } }
        public string Description
        { get { return this.description; } set { this.description = value; } }
        public string Icon
        { get { return this.icon; } set { this.icon = value; } }


        /// <summary>
        /// Fields default to empty strings, so a constructor that sets only some of them leaves the
        /// rest empty rather than null.
        /// </summary>
        private string fullName = string.Empty;
        private string target = string.Empty;
        private string arguments = string.Empty;
        private string description = string.Empty;
        private string icon = string.Empty;


        public DFShortcut() { }

        /// <summary>
        /// The constructors chain 5-argument to 4-argument to 2-argument, each adding its own
        /// fields after the shorter one has run.
        /// </summary>
        public DFShortcut(string fullName, string target, string arguments, string description, string icon)
            : this(fullName, target, description, icon)
        {
            this.arguments = arguments;
        }

        public DFShortcut(string fullName, string target, string description, string icon)
            : this(fullName, target)
        {
            this.description = description;
            this.icon = icon;
        }

        public DFShortcut(string fullName, string target)
        {
            this.fullName = fullName;
            this.target = target;
        }

        /// <summary>
        /// CreateShortcut only builds an in-memory object: for an existing .lnk its fields come
        /// from that file, otherwise they are empty. Nothing is written to disk here.
        /// </summary>
        public DFShortcut(string shortcut)
        {
            WshShell shell = new WshShell();
            IWshShortcut iWshShortcut = (IWshShortcut)shell.CreateShortcut(shortcut);

            this.fullName = iWshShortcut.FullName;
            this.target = iWshShortcut.TargetPath;
            this.arguments = iWshShortcut.Arguments;
            this.description = iWshShortcut.Description;
            this.icon = iWshShortcut.IconLocation;
        }

        public DFShortcut(DFShortcut shortcut)
        {
            this.fullName = shortcut.FullName;
            this.target = shortcut.Target;
            this.arguments = shortcut.Arguments;
            this.description = shortcut.Description;
            this.icon = shortcut.Icon;
        }

        /// <summary>
        /// Creates the parent folder if needed, writes all five fields to the .lnk at fullName and
        /// returns true. Any exception, including one for a path with no directory part, is logged
        /// with every field and gives false.
        /// </summary>
        public bool Save(DFSetup setup)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(this.fullName));

                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }

                WshShell shell = new WshShell();
                IWshShortcut iWshShortcut = (IWshShortcut)shell.CreateShortcut(this.fullName);

                iWshShortcut.TargetPath = this.target;
                iWshShortcut.Arguments = this.arguments;
                iWshShortcut.Description = this.description;
                iWshShortcut.IconLocation = this.icon;
                iWshShortcut.Save();
            }
            catch (Exception e)
            {
                // Index 0 is the line break and indices 1 to 5 are the five fields, so each field
                // is logged on its own line.
                setup.LogFile.WriteExceptionError(string.Format("FullName: {1}{0}TargetPath: {2}{0}Arguments: {3}{0}Description: {4}{0}Icon: {5}", Environment.NewLine, this.FullName, this.Target, this.Arguments, this.Description, this.Icon), e);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Each file has its own try, so one file that cannot be deleted is logged and the rest are
        /// still processed.
        /// </summary>
        static void DeleteOldShortcuts(DFSetup setup, string[] shortcuts)
        {
            foreach (string shortcut in shortcuts)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(shortcut);

                    if (fileInfo.Exists)
                    {
                        setup.LogFile.Write("Delete Shortcut: " + shortcut);
                        // FileInfo.Delete throws for a read-only file, so the flag is cleared
                        // first.
                        fileInfo.IsReadOnly = false;
                        fileInfo.Delete();
                    }
                    else
                    {
                        setup.LogFile.Write("Datei nicht vorhanden: " + shortcut);
                    }
                }
                catch (Exception e)
                {
                    setup.LogFile.WriteExceptionError(e);
                }
            }
        }

        /// <summary>
        /// A null target or arguments keeps the old shortcut's values, because the single-shortcut
        /// overload only replaces non-empty ones.
        /// </summary>
        public static bool UpdateShortcutName(DFSetup setup, string[] shortcuts, string newFullName)
        {
            return UpdateShortcutName(setup, shortcuts, newFullName, null, null);
        }

        public static bool UpdateShortcutName(DFSetup setup, string[] shortcuts, string newFullName, string target)
        {
            return UpdateShortcutName(setup, shortcuts, newFullName, target, null);
        }

        /// <summary>
        /// If newFullName already exists, its icon is refreshed, every listed shortcut is deleted
        /// and the result is always true. Otherwise the first existing entry whose rename succeeds
        /// becomes the new shortcut, and existing entries after it are deleted. With {A missing, B,
        /// C}, A is logged, B is renamed and C is deleted, giving true. With no existing entry, or
        /// no successful rename, the result is false.
        /// </summary>
        public static bool UpdateShortcutName(DFSetup setup, string[] shortcuts, string newFullName, string target, string arguments)
        {
            if (File.Exists(newFullName))
            {
                setup.LogFile.Write(newFullName + " existiert bereits.");
                UpdateShortcutIcon(setup, newFullName);
                setup.LogFile.Write("Alte Shortcuts löschen.");
                DFShortcut.DeleteOldShortcuts(setup, shortcuts);

                return true;
            }

            bool success = false;

            foreach (string shortcut in shortcuts)
            {
                if (File.Exists(shortcut))
                {
                    if (!success)
                    {
                        setup.LogFile.Write("Update Shortcut: " + shortcut);
                        success = UpdateShortcutName(setup, shortcut, newFullName, target, arguments);
                    }
                    else
                    {
                        setup.LogFile.Write("Delete Shortcut: " + shortcut);
                        // Unlike DeleteOldShortcuts, this delete has no try, so an exception here
                        // reaches the caller.
                        File.Delete(shortcut);
                    }
                }
                else
                {
                    setup.LogFile.Write("Shortcut nicht gefunden: " + shortcut);
                }
            }

            return success;
        }

        /// <summary>
        /// Points the shortcut's icon at a .ico beside its target with the same base name. When
        /// that file is absent, nothing is saved and the result is still true. An exception gives
        /// false.
        /// </summary>
        public static bool UpdateShortcutIcon(DFSetup setup, string shortcut)
        {
            IWshShortcut lastShortcut = null;

            try
            {
                WshShell shell = new WshShell();
                IWshShortcut iShortcut = (IWshShortcut)shell.CreateShortcut(shortcut);

                lastShortcut = iShortcut;

                // For a target of C:\App\prog.exe this looks for C:\App\prog.ico; an empty target
                // path makes the path calls throw into the catch.
                string icon = Path.Combine(Path.GetDirectoryName(iShortcut.TargetPath), Path.GetFileNameWithoutExtension(iShortcut.TargetPath) + ".ico");

                if (File.Exists(icon))
                {
                    iShortcut.IconLocation = icon;
                    iShortcut.Save();
                }
            }
            catch (Exception e)
            {
                // lastShortcut is set only after the shortcut loads, so the detailed log is
                // possible only when the failure came later.
                if (lastShortcut != null)
                {
                    setup.LogFile.WriteExceptionError(string.Format("FullName: {1}{0}TargetPath: {2}{0}Arguments: {3}{0}Description: {4}{0}Icon: {5}", Environment.NewLine, lastShortcut.FullName, lastShortcut.TargetPath, lastShortcut.Arguments, lastShortcut.Description, lastShortcut.IconLocation), e);
                }
                else
                {
                    setup.LogFile.WriteExceptionError(e);
                }
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs ie4uinit.exe from the system directory twice, first with -ClearIconCache and then
        /// with -show, and only if that file exists. Errors are logged with type, message and stack
        /// trace and not rethrown.
        /// </summary>
        public static void ClearIconCache(DFSetup setup)
        {
            try
            {
                string ie4uinit = Path.Combine(Environment.SystemDirectory, "ie4uinit.exe");

                if (File.Exists(ie4uinit))
                {
                    DFProcess.Run(ie4uinit, "-ClearIconCache", 0, false);
                    DFProcess.Run(ie4uinit, "-show", 0, false);
                }
            }
            catch (Exception e)
            {
                setup.LogFile.Write("ERROR: Fehler beim Löschen des Windows IconCache");
                setup.LogFile.Write(string.Format("{1}:{2}{0}{3}", Environment.NewLine, e.GetType().ToString(), e.Message, e.StackTrace));
            }
        }

        public static bool UpdateShortcutName(DFSetup setup, string shortcut, string newFullName)
        {
            return UpdateShortcutName(setup, shortcut, newFullName, null, null);
        }

        public static bool UpdateShortcutName(DFSetup setup, string shortcut, string newFullName, string target)
        {
            return UpdateShortcutName(setup, shortcut, newFullName, target, null);
        }

        /// <summary>
        /// Three outcomes: if newFullName already exists, only its icon is refreshed, the old file
        /// is left in place and the result is true. If only the old shortcut exists, it is rebuilt
        /// at the new path and deleted afterwards. If neither exists, the result is false.
        /// </summary>
        public static bool UpdateShortcutName(DFSetup setup, string shortcut, string newFullName, string target, string arguments)
        {
            if (File.Exists(newFullName))
            {
                setup.LogFile.Write(newFullName + " existiert bereits.");
                UpdateShortcutIcon(setup, newFullName);
            }
            else if (File.Exists(shortcut))
            {
                setup.LogFile.Write("Rename: " + shortcut + " >> " + newFullName);

                DFShortcut newShortcut = new DFShortcut(shortcut);

                // The description becomes the full new path, not a display name.
                newShortcut.Description = newFullName;
                newShortcut.fullName = newFullName;

                // Null or empty target and arguments keep the values loaded from the old shortcut.
                if (!string.IsNullOrEmpty(target))
                {
                    newShortcut.target = target;
                }

                if (!string.IsNullOrEmpty(arguments))
                {
                    newShortcut.arguments = arguments;
                }

                setup.LogFile.Write("Save: " + newFullName);

                // Save would create the folder as well; doing it here logs the step and returns
                // false on failure before anything is written.
                DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(newFullName));

                if (!directoryInfo.Exists)
                {
                    try
                    {
                        setup.LogFile.Write("Create Directory: " + directoryInfo.FullName);
                        directoryInfo.Create();
                    }
                    catch (Exception e)
                    {
                        setup.LogFile.Write(DFLog.GetExceptionString(e));
                        return false;
                    }
                }

                // The old file is deleted only after the new one is saved and exists on disk, so a
                // failed save never leaves the user with neither shortcut.
                if (newShortcut.Save(setup) && File.Exists(newFullName))
                {
                    setup.LogFile.Write("Delete: " + shortcut);
                    File.Delete(shortcut);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                setup.LogFile.Write(shortcut + " existiert nicht!");
                return false;
            }

            return true;
        }
    }
}
