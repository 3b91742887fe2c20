/*
 * Deletes leftover files and folders listed in XML files that deserialize into FilesAndFolders.
 * Exceptions thrown inside the three public methods are written to the setup log and not rethrown.
 * Install paths are read from the registry once, when the class is initialized, and
 * ReplacePathVariable swaps a %Name% placeholder in a listed entry for one of those paths or for a
 * fixed start-menu or common-files folder. Delete reads delete.xml beside the executable and
 * resolves placeholders. DeletePreInstall treats each file entry as a folder, search pattern and
 * depth and deletes the matches. DeleteOnUpdateClientSetup joins each entry to a given client
 * folder, and all deleting goes through DFInstSupport.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using WeldaDor.SetupKernel;

namespace WeldaDor.Lizenz.Installer
{
    public class DFDeleteOldFilesAndFolders
    {
        /// <summary>
        /// XML shape read by the serializer: a Files array and a Folders array of path strings.
        /// </summary>
        public class FilesAndFolders
        {
            public string[] Files { get; set; }
            public string[] Folders { get; set; }
        }

        /// <summary>
        /// Resolved against the executable's folder during class initialization, so Delete reads
        /// delete.xml from next to the running program.
        /// </summary>
        private static string filename = Path.Combine(Application.StartupPath, "delete.xml");
        private static string regKey = @"HKEY_LOCAL_MACHINE\" + DFInstSupport.GetSoftwareRegString32bit(@"WeldaDor\GaLaBau 6.0");
        /// <summary>
        /// Each path is null when the key or value is missing; an entry with that placeholder then
        /// gives null and deletes nothing.
        /// </summary>
        private static string databasePath = Registry.GetValue(regKey, "DatabasePath", null) as string;
        private static string dataPath = Registry.GetValue(regKey, "DataPath", null) as string;
        private static string dataPathLocal = Registry.GetValue(regKey, "DataPathLocal", null) as string;
        private static string programPath = Registry.GetValue(regKey, "ProgramPath", null) as string;
        private static string regKeyIntern = @"HKEY_LOCAL_MACHINE\" + DFInstSupport.GetSoftwareRegString32bit(@"WeldaDor\DIS99");
        private static string databasePathIntern = Registry.GetValue(regKeyIntern, "DatabasePath", null) as string;
        private static string dataPathIntern = Registry.GetValue(regKeyIntern, "DataPath", null) as string;
        private static string dataPathLocalIntern = Registry.GetValue(regKeyIntern, "DataPathLocal", null) as string;
        private static string programPathIntern = Registry.GetValue(regKeyIntern, "ProgramPath", null) as string;

        private static void Serialize(object o, string filename)
        {
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(o.GetType());
            TextWriter writer = new StreamWriter(filename);
            x.Serialize(writer, o);
            writer.Close();
        }

        /// <summary>
        /// Opens the file directly, so a missing file throws FileNotFoundException and lands in the
        /// caller's catch block. The reader is disposed when the method returns.
        /// </summary>
        private static object Deserialize(Type type, string filename)
        {
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(type);
            using TextReader reader = new StreamReader(filename);
            return x.Deserialize(reader);
        }

        /// <summary>
        /// Only the first kind of placeholder found is replaced, tested in the order shown. For
        /// example, "%ProgramPath%\Bin" becomes the registry ProgramPath plus "\Bin", while a
        /// second, different placeholder in the same string stays as it is. The four registry
        /// placeholders yield null when their value was not found. The %DataPath% test does not
        /// match %DataPathLocal%, because the character after DataPath differs. Text without a
        /// placeholder comes back unchanged.
        /// </summary>
        private static string ReplacePathVariable(string s)
        {
            if (s.Contains("%DatabasePath%"))
            {
                return databasePath == null ? null : s.Replace("%DatabasePath%", databasePath);
            }
            if (s.Contains("%DataPath%"))
            {
                return dataPath == null ? null : s.Replace("%DataPath%", dataPath);
            }
            if (s.Contains("%DataPathLocal%"))
            {
                return dataPathLocal == null ? null : s.Replace("%DataPathLocal%", dataPathLocal);
            }
            if (s.Contains("%ProgramPath%"))
            {
                return programPath == null ? null : s.Replace("%ProgramPath%", programPath);
            }
            if (s.Contains("%StartMenu%"))
            {
                return s.Replace("%StartMenu%", Path.Combine(DFInstSupport.GetAllUsersFolder(System.Environment.SpecialFolder.Programs), "WeldaDor"));
            }
            if (s.Contains("%CommonFiles%"))
            {
                return s.Replace("%CommonFiles%", Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles), "WeldaDor"));
            }
            return s;
        }

        /// <summary>
        /// Files are handled before folders. One exception, such as a missing delete.xml, ends all
        /// remaining entries and is only logged.
        /// </summary>
        public static void Delete(DFSetup setup)
        {
            try
            {
                FilesAndFolders info = (FilesAndFolders)DFDeleteOldFilesAndFolders.Deserialize(typeof(FilesAndFolders), DFDeleteOldFilesAndFolders.filename);
                foreach (string f in info.Files)
                {
                    DFInstSupport.DeleteFile(setup, DFDeleteOldFilesAndFolders.ReplacePathVariable(f));
                }
                foreach (string p in info.Folders)
                {
                    DFInstSupport.DeleteFolder(setup, DFDeleteOldFilesAndFolders.ReplacePathVariable(p));
                }
            }
            catch (Exception ex)
            {
                setup.LogFile.Write(ex.ToString());
            }
        }

        public static void DeletePreInstall(DFSetup setup, string xmlFilename)
        {
            try
            {
                if (File.Exists(xmlFilename))
                {
                    FilesAndFolders info = (FilesAndFolders)DFDeleteOldFilesAndFolders.Deserialize(typeof(FilesAndFolders), xmlFilename);
                    foreach (string s in info.Files)
                    {
                        // Only entries shaped "folder|pattern|depth" are used. For example,
                        // "%DataPath%\Temp|*.tmp|AllDirectories" deletes every file matching *.tmp
                        // below that folder, including subfolders. Entries without '|' or with
                        // other than three parts are skipped, and the Folders array is not read
                        // here.
                        if (s.Contains("|"))
                        {
                            string[] split = s.Split('|');
                            if (split.Length == 3)
                            {
                                string path = ReplacePathVariable(split[0]);
                                string searchPattern = split[1];
                                SearchOption option = SearchOption.TopDirectoryOnly;
                                // Any third part other than exactly "AllDirectories" (compared
                                // case-sensitively) searches the top folder only.
                                if (split[2] == "AllDirectories")
                                {
                                    option = SearchOption.AllDirectories;
                                }
                                // A missing folder has nothing to delete; the next entry follows.
                                if (!Directory.Exists(path))
                                {
                                    // Directory.Exists also returns false for a null path, so an
                                    // entry whose placeholder had no registry value ends up here
                                    // too.
                                    continue;
                                }
                                // GetFiles collects every match before the first deletion, so
                                // deleting does not disturb the search.
                                string[] files = Directory.GetFiles(path, searchPattern, option);
                                foreach (string file in files)
                                {
                                    setup.LogFile.Write("Delete: " + file);
                                    // Lösche die Datei
                                    DFInstSupport.DeleteFile(setup, file);
                                }
                            }
                        }
                    }
                }
                else
                {
                    setup.LogFile.Write("ERROR: " + xmlFilename + " wurde nicht gefunden!");
                }
            }
            catch (Exception ex)
            {
                setup.LogFile.Write(ex.ToString());
            }
        }

        /// <summary>
        /// The filename parameter hides the static delete.xml field here. Entries are taken
        /// relative to clientFolder and get no placeholder resolution: "D:\Client" with
        /// "bin\old.dll" gives "D:\Client\bin\old.dll", while a rooted entry is returned by
        /// Path.Combine unchanged. Files go before folders, and the first exception ends the rest.
        /// </summary>
        public static void DeleteOnUpdateClientSetup(DFSetup setup, string clientFolder, string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    FilesAndFolders info = (FilesAndFolders)DFDeleteOldFilesAndFolders.Deserialize(typeof(FilesAndFolders), filename);
                    foreach (string s in info.Files)
                    {
                        DFInstSupport.DeleteFile(setup, Path.Combine(clientFolder, s));
                    }
                    foreach (string s in info.Folders)
                    {
                        DFInstSupport.DeleteFolder(setup, Path.Combine(clientFolder, s));
                    }
                }
                else
                {
                    setup.LogFile.Write("Datei nicht gefunden: " + filename);
                }
            }
            catch (Exception ex)
            {
                setup.LogFile.Write("ERROR: " + ex.ToString());
            }
        }
    }
}
