/*
 * Prepares the registry values of the installed components for a fresh install (Create) or an
 * update (Update), reads existing values (Read), and writes the queued ones (Write). The
 * constructor builds a Lizenzen key, a second Lizenzen key when DFInstSupport.Is64Bit() is true, a
 * server key for the server feature, and a product key. Create and Update queue values in these
 * DFRegKey objects, and the values reach the registry only when Write is called afterwards. The
 * per-program subkeys under Programme are written directly during Create and Update.
 * DeletePatchKeys and SubKeyExists work on the live registry.
 */
using Microsoft.Win32;
using System;
using System.Security.Principal;

namespace WeldaDor.Lizenz.Installer
{
    public class DFRegistry
    {
        #region Static Registry Informations

        /// <summary>
        /// Registry-Keys for the Product / Patches
        /// </summary>
        public static class Product
        {
            /// <summary>
            /// Value names used under the product key. Name also starts the ProductName value.
            /// </summary>
            public const string Name = "WeldaDor Lizenz-Manager";
            public static String FtpPatchPath = "FtpPatchPath";
            public static String FtpSpPath = "FtpSpPath";
            public static String PatchPath = "PatchPath";
            public static String LockingProcess = "LockingProcess";
            public static String RegKey = "RegKey";
            public static String ProductName = "ProductName";
            public static String ProgramPath = "ProgramPath";
            public static String Version = "Version";
            public static String VersionServer = "VersionServer";
        }
        #endregion Static Registry Informations

        /// <summary>
        /// regKey_Lizenzen_x64 and regKey_Server may be null, and Create, Write, Read and Update
        /// check them before use.
        /// </summary>
        private DFRegKey regKey_Lizenzen;
        private DFRegKey regKey_Lizenzen_x64;
        private DFRegKey regKey_Server;
        private DFRegKey regKey_Product;

        public DFRegKey RegKey_Lizenzen
        {
            get { return regKey_Lizenzen; }
            set { regKey_Lizenzen = value; }
        }

        public DFRegKey RegKey_Lizenzen_x64
        {
            get { return regKey_Lizenzen_x64; }
            set { regKey_Lizenzen_x64 = value; }
        }

        public DFRegKey RegKey_Server
        {
            get { return regKey_Server; }
            set { regKey_Server = value; }
        }

        public DFRegKey RegKey_Product
        {
            get { return regKey_Product; }
            set { regKey_Product = value; }
        }


        public DFRegistry(DFSetup setup)
        {
            regKey_Lizenzen = new DFRegKey(Registry.LocalMachine, DFInstSupport.GetSoftwareRegString32bit("WeldaDor\\WeldaDor Lizenzen"));
            if (DFInstSupport.Is64Bit())
            {
                // Uses the same relative path as the first key, built through GetSoftwareRegString
                // instead of the 32bit variant.
                regKey_Lizenzen_x64 = new DFRegKey(Registry.LocalMachine, DFInstSupport.GetSoftwareRegString("WeldaDor\\WeldaDor Lizenzen"));
            }
            else
            {
                regKey_Lizenzen_x64 = null;
            }
            // Only the server feature assigns regKey_Server; otherwise it stays null and every
            // later step skips it.
            if (setup.Settings.FeatureType == DFSetupSettings.Features.Server)
            {
                regKey_Server = new DFRegKey(Registry.LocalMachine, DFInstSupport.GetSoftwareRegString32bit("WeldaDor\\WeldaDor Lizenzen\\Lizenzserver"));
            }
            // On a 64-bit OS the 64-bit registry view is opened explicitly, so the product key
            // lands in that view whatever the process bitness. Otherwise the default LocalMachine
            // key is used.
            RegistryKey rootProduct = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine;
            // The subkey path is SOFTWARE\...\Produkte\ followed by the enum member name in upper
            // case; Path.Combine inserts the backslash.
            regKey_Product = new DFRegKey(rootProduct, System.IO.Path.Combine(@"SOFTWARE\WeldaDor\Produkte", WeldaDor.SetupKernel.SetupReference.DestinationProgram.WeldaDor_Lizenz_Manager.ToString().ToUpper()));
        }


        /// <summary>
        /// Queues every value with AddChangeRegistryEntry, so Write sets them unconditionally and
        /// replaces any read values. The Programme subkeys, in contrast, are created and filled
        /// right here.
        /// </summary>
        public void Create(DFSetup setup)
        {
            regKey_Lizenzen.AddChangeRegistryEntry("AnforderungsEMail", "license@licensing.example");
            regKey_Lizenzen.AddChangeRegistryEntry("Language", setup.Settings.DfLanguageId);
            string Lizenzen = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\WeldaDor\Lizenzen";
            regKey_Lizenzen.AddChangeRegistryEntry("Lizenzen", Lizenzen);
            regKey_Lizenzen.AddChangeRegistryEntry("LogFile", System.IO.Path.Combine(Lizenzen, "License.LOG"));
            // LogLevel is queued as DWord 20. The other values go through the string overload and
            // are stored as the text of their ToString(), Version_Lizenzen included.
            regKey_Lizenzen.AddChangeRegistryEntry("LogLevel", 20, RegistryValueKind.DWord);
            regKey_Lizenzen.AddChangeRegistryEntry("Version", setup.Settings.Version_Lizenzen);
            regKey_Lizenzen.AddChangeRegistryEntry("UserInterface", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) + @"\WeldaDor\DFLizenzen\DFLicenseUser.exe");
            // The Programme subkey is written immediately. Its values belong to no DFRegKey, so
            // Write neither counts nor logs them.
            RegistryKey Programme = Registry.LocalMachine.CreateSubKey(DFInstSupport.GetSoftwareRegString32bit("WeldaDor\\WeldaDor Lizenzen\\Programme"));
            // The last argument picks the overload. With none, ProgramCode defaults to -1 and is
            // omitted; an int is stored as a DWord ProgramCode, and a string as a String one. For
            // example, "DFBV6" gets no ProgramCode and "LANDXPERT" gets the string "B".
            CreateProgramEntry(Programme, "DFBV6", "WeldaDor BUSINESS", 3);
            CreateProgramEntry(Programme, "DFBV6I", "WeldaDor BUSINESS intern", 3, 9);
            CreateProgramEntry(Programme, "DFBV6_Erweiterung", "WeldaDor BUSINESS Erweiterung", 3, 7);
            CreateProgramEntry(Programme, "DFCADV62004", "WeldaDor CADXPERT", 3);
            CreateProgramEntry(Programme, "DFGStudio", "WeldaDor GRÜNSTUDIO", 3);
            CreateProgramEntry(Programme, "greenXpert", "WeldaDor GREENXPERT", 3, 5);
            CreateProgramEntry(Programme, "LANDXPERT", "WeldaDor LANDXPERT", 3, "B");
            CreateProgramEntry(Programme, "BIMXPERT", "WeldaDor BIMXPERT", 3, "A");
            CreateProgramEntry(Programme, "EtbCad", "WeldaDor ETB-CAD", 3, 2);
            Programme.Close();

            // Same values and program list for the second key; only UserInterface is built with
            // Path.Combine from ProgramFilesX86.
            if (regKey_Lizenzen_x64 != null)
            {
                regKey_Lizenzen_x64.AddChangeRegistryEntry("AnforderungsEMail", "license@licensing.example");
                regKey_Lizenzen_x64.AddChangeRegistryEntry("Language", setup.Settings.DfLanguageId);
                regKey_Lizenzen_x64.AddChangeRegistryEntry("Lizenzen", Lizenzen);
                regKey_Lizenzen_x64.AddChangeRegistryEntry("LogFile", System.IO.Path.Combine(Lizenzen, "License.LOG"));
                regKey_Lizenzen_x64.AddChangeRegistryEntry("LogLevel", 20, RegistryValueKind.DWord);
                regKey_Lizenzen_x64.AddChangeRegistryEntry("Version", setup.Settings.Version_Lizenzen);
                regKey_Lizenzen_x64.AddChangeRegistryEntry("UserInterface", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Common Files\WeldaDor\DFLizenzen", "DFLicenseUser.exe"));
                Programme = Registry.LocalMachine.CreateSubKey(DFInstSupport.GetSoftwareRegString("WeldaDor\\WeldaDor Lizenzen\\Programme"));
                CreateProgramEntry(Programme, "DFBV6", "WeldaDor BUSINESS", 3);
                CreateProgramEntry(Programme, "DFBV6I", "WeldaDor BUSINESS intern", 3, 9);
                CreateProgramEntry(Programme, "DFBV6_Erweiterung", "WeldaDor BUSINESS Erweiterung", 3, 7);
                CreateProgramEntry(Programme, "DFCADV62004", "WeldaDor CADXPERT", 3);
                CreateProgramEntry(Programme, "DFGStudio", "WeldaDor GRÜNSTUDIO", 3);
                CreateProgramEntry(Programme, "greenXpert", "WeldaDor GREENXPERT", 3, 5);
                CreateProgramEntry(Programme, "LANDXPERT", "WeldaDor LANDXPERT", 3, "B");
                CreateProgramEntry(Programme, "BIMXPERT", "WeldaDor BIMXPERT", 3, "A");
                CreateProgramEntry(Programme, "EtbCad", "WeldaDor ETB-CAD", 3, 2);
                Programme.Close();
            }

            if (regKey_Server != null)
            {
                // Port and ClientWatchdog are queued as DWords, Status as a string.
                regKey_Server.AddChangeRegistryEntry("Port", 49300, RegistryValueKind.DWord);
                regKey_Server.AddChangeRegistryEntry("ClientWatchdog", 60000, RegistryValueKind.DWord);
                regKey_Server.AddChangeRegistryEntry("Status", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Common Files\WeldaDor\DFLizenzen");
            }

            // Example: with Version_Lizenzen.Major 24 the file name ends in "Updates2024.ini", and
            // ProductName below becomes Name plus " 2024".
            string cadUpdates = @"ftp://updates.licensing.example/Hotfix/Lizenz-Manager/Updates20" + setup.Settings.Version_Lizenzen.Major.ToString() + ".ini";
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.FtpPatchPath, cadUpdates);
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.FtpSpPath, @"ftp://updates.licensing.example/Service_Packs/CAD/updates.ini");
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.PatchPath, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\WeldaDor\Lizenz-Manager");
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.LockingProcess, "DFLicenseMgr.exe; DFLicenseUser.exe");
            // Stores the product key's own subkey path as a value inside it.
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.RegKey, regKey_Product.SubKey);
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.ProductName, DFRegistry.Product.Name + String.Format(" 20{0}", setup.Settings.Version_Lizenzen.Major));
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.ProgramPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Common Files\WeldaDor\DFLizenzen");
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.Version, setup.Settings.Version_Lizenzen);
        }


        /// <summary>
        /// Opens or creates the subkey and sets its values at once. A ProgramCode below 0,
        /// including the default -1, writes nothing, so an existing ProgramCode value stays as it
        /// was.
        /// </summary>
        private void CreateProgramEntry(RegistryKey keyProgramme, string Key, string Bezeichnung, int Modus, int ProgramCode = -1)
        {
            RegistryKey sk = keyProgramme.CreateSubKey(Key);
            sk.SetValue("Bezeichnung", Bezeichnung);
            sk.SetValue("Modus", Modus, RegistryValueKind.DWord);
            if (ProgramCode >= 0)
            {
                sk.SetValue("ProgramCode", ProgramCode, RegistryValueKind.DWord);
            }
            sk.Close();
        }

        /// <summary>
        /// String variant: ProgramCode is stored with the String kind, and null or empty skips it.
        /// </summary>
        private void CreateProgramEntry(RegistryKey keyProgramme, string Key, string Bezeichnung, int Modus, string ProgramCode)
        {
            RegistryKey sk = keyProgramme.CreateSubKey(Key);
            sk.SetValue("Bezeichnung", Bezeichnung);
            sk.SetValue("Modus", Modus, RegistryValueKind.DWord);
            if (!string.IsNullOrEmpty(ProgramCode))
            {
                sk.SetValue("ProgramCode", ProgramCode, RegistryValueKind.String);
            }
            sk.Close();
        }


        /// <summary>
        /// If a key is missing than create a the new key; if ProgramCode is a valid value - then set this value also for an existing key
        /// </summary>
        private void CreateMissingProgramEntry(RegistryKey keyProgramme, string Key, string Bezeichnung, int Modus, int ProgramCode = -1)
        {
            // A present Bezeichnung marks an existing entry, whose Bezeichnung and Modus are kept.
            // Example: for "greenXpert" with Modus 103 and code 5, a new entry gets both values,
            // while an existing one keeps its Modus and only gets ProgramCode 5.
            RegistryKey sk = keyProgramme.CreateSubKey(Key);
            if (sk.GetValue("Bezeichnung") == null)
            {
                sk.SetValue("Bezeichnung", Bezeichnung);
                sk.SetValue("Modus", Modus, RegistryValueKind.DWord);
                if (ProgramCode >= 0)
                {
                    sk.SetValue("ProgramCode", ProgramCode, RegistryValueKind.DWord);
                }
            }
            else
            {
                if (ProgramCode >= 0)
                {
                    sk.SetValue("ProgramCode", ProgramCode, RegistryValueKind.DWord);
                }
            }
            sk.Close();
        }

        /// <summary>
        /// If a key is missing than create a the new key; if ProgramCode is a valid value - then set this value also for an existing key
        /// </summary>
        private void CreateMissingProgramEntry(RegistryKey keyProgramme, string Key, string Bezeichnung, int Modus, string ProgramCode)
        {
            // Same test on Bezeichnung. A null or empty ProgramCode leaves that value untouched in
            // both branches.
            RegistryKey sk = keyProgramme.CreateSubKey(Key);
            if (sk.GetValue("Bezeichnung") == null)
            {
                sk.SetValue("Bezeichnung", Bezeichnung);
                sk.SetValue("Modus", Modus, RegistryValueKind.DWord);
                if (!string.IsNullOrEmpty(ProgramCode))
                {
                    sk.SetValue("ProgramCode", ProgramCode, RegistryValueKind.String);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(ProgramCode))
                {
                    sk.SetValue("ProgramCode", ProgramCode, RegistryValueKind.String);
                }
            }
            sk.Close();
        }


        /// <summary>
        /// Writes the keys in this order: Lizenzen, the second Lizenzen key, server, product. The
        /// returned counts are only logged.
        /// </summary>
        public void Write(DFSetup setup)
        {
            int entries = regKey_Lizenzen.WriteRegistryEntries(setup);
            setup.LogFile.Write("Registry-Entries (" + regKey_Lizenzen.ToString() + ")=" + entries.ToString());

            if (regKey_Lizenzen_x64 != null)
            {
                entries = regKey_Lizenzen_x64.WriteRegistryEntries(setup);
                setup.LogFile.Write("Registry-Entries (" + regKey_Lizenzen_x64.ToString() + ")=" + entries.ToString());
            }

            if (regKey_Server != null)
            {
                entries = regKey_Server.WriteRegistryEntries(setup);
                setup.LogFile.Write("Registry-Entries (" + regKey_Server.ToString() + ")=" + entries.ToString());
            }

            entries = regKey_Product.WriteRegistryEntries(setup);
            setup.LogFile.Write("Registry-Entries (" + regKey_Product.ToString() + ")=" + entries.ToString());
        }


        /// <summary>
        /// Fills each existing key's dictionaries from the registry and discards the counts. Any
        /// value queued before this call is overwritten by a read value of the same name, so Read
        /// belongs before Create or Update.
        /// </summary>
        public void Read(DFSetup setup)
        {
            regKey_Lizenzen.ReadRegistryEntries();

            if (regKey_Lizenzen_x64 != null)
            {
                regKey_Lizenzen_x64.ReadRegistryEntries();
            }

            if (regKey_Server != null)
            {
                regKey_Server.ReadRegistryEntries();
            }

            if (regKey_Product != null)
            {
                regKey_Product.ReadRegistryEntries();
            }
        }


        /// <summary>
        /// Non-destructive variant of Create. Settings go through CreateMissing and are written
        /// only if absent when Write runs, while Version, UserInterface and all product values are
        /// overwritten. The server key gets only Version.
        /// </summary>
        public void Update(DFSetup setup)
        {
            regKey_Lizenzen.CreateMissing("AnforderungsEMail", "license@licensing.example");
            regKey_Lizenzen.CreateMissing("Language", setup.Settings.DfLanguageId);
            string Lizenzen = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\WeldaDor\Lizenzen";
            regKey_Lizenzen.CreateMissing("Lizenzen", Lizenzen);
            regKey_Lizenzen.CreateMissing("LogFile", System.IO.Path.Combine(Lizenzen, "License.LOG"));
            regKey_Lizenzen.CreateMissing("LogLevel", 20, RegistryValueKind.DWord);

            // Clients Version immer updaten falls die Anwendung sich nicht im selbigen Basisverzeichnis befindet wie die Lizenzen
            regKey_Lizenzen.AddChangeRegistryEntry("Version", setup.Settings.Version_Lizenzen);
            if (regKey_Lizenzen_x64 != null)
            {
                regKey_Lizenzen_x64.AddChangeRegistryEntry("Version", setup.Settings.Version_Lizenzen);
            }

            if (regKey_Server != null)
            {
                regKey_Server.AddChangeRegistryEntry("Version", setup.Settings.Version_Lizenzen);
            }

            regKey_Lizenzen.AddChangeRegistryEntry("UserInterface", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) + @"\WeldaDor\DFLizenzen\DFLicenseUser.exe");
            // Same program list as in Create, but through CreateMissingProgramEntry, so existing
            // entries keep their Bezeichnung and Modus.
            RegistryKey Programme = Registry.LocalMachine.CreateSubKey(DFInstSupport.GetSoftwareRegString32bit("WeldaDor\\WeldaDor Lizenzen\\Programme"));
            CreateMissingProgramEntry(Programme, "DFBV6", "WeldaDor BUSINESS", 3);
            CreateMissingProgramEntry(Programme, "DFBV6I", "WeldaDor BUSINESS intern", 3, 9);
            CreateMissingProgramEntry(Programme, "DFBV6_Erweiterung", "WeldaDor BUSINESS Erweiterung", 3, 7);
            CreateMissingProgramEntry(Programme, "DFCADV62004", "WeldaDor CADXPERT", 3);
            CreateMissingProgramEntry(Programme, "DFGStudio", "WeldaDor GRÜNSTUDIO", 3);
            CreateMissingProgramEntry(Programme, "greenXpert", "WeldaDor GREENXPERT", 103, 5);
            CreateMissingProgramEntry(Programme, "LANDXPERT", "WeldaDor LANDXPERT", 3, "B");
            CreateMissingProgramEntry(Programme, "BIMXPERT", "WeldaDor BIMXPERT", 3, "A");
            CreateMissingProgramEntry(Programme, "EtbCad", "WeldaDor ETB-CAD", 3, 2);
            Programme.Close();

            if (regKey_Lizenzen_x64 != null)
            {
                regKey_Lizenzen_x64.CreateMissing("AnforderungsEMail", "license@licensing.example");
                regKey_Lizenzen_x64.CreateMissing("Language", setup.Settings.DfLanguageId);
                regKey_Lizenzen_x64.CreateMissing("Lizenzen", Lizenzen);
                regKey_Lizenzen_x64.CreateMissing("LogFile", System.IO.Path.Combine(Lizenzen, "License.LOG"));
                regKey_Lizenzen_x64.CreateMissing("LogLevel", 20, RegistryValueKind.DWord);
                // Version for this key is already queued above; here the remaining settings are
                // added, and UserInterface is overwritten.
                regKey_Lizenzen_x64.AddChangeRegistryEntry("UserInterface", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Common Files\WeldaDor\DFLizenzen", "DFLicenseUser.exe"));
                Programme = Registry.LocalMachine.CreateSubKey(DFInstSupport.GetSoftwareRegString("WeldaDor\\WeldaDor Lizenzen\\Programme"));
                CreateMissingProgramEntry(Programme, "DFBV6", "WeldaDor BUSINESS", 3);
                CreateMissingProgramEntry(Programme, "DFBV6I", "WeldaDor BUSINESS intern", 3, 9);
                CreateMissingProgramEntry(Programme, "DFBV6_Erweiterung", "WeldaDor BUSINESS Erweiterung", 3, 7);
                CreateMissingProgramEntry(Programme, "DFCADV62004", "WeldaDor CADXPERT", 3);
                CreateMissingProgramEntry(Programme, "DFGStudio", "WeldaDor GRÜNSTUDIO", 3);
                CreateMissingProgramEntry(Programme, "greenXpert", "WeldaDor GREENXPERT", 103, 5);
                CreateMissingProgramEntry(Programme, "LANDXPERT", "WeldaDor LANDXPERT", 3, "B");
                CreateMissingProgramEntry(Programme, "BIMXPERT", "WeldaDor BIMXPERT", 3, "A");
                CreateMissingProgramEntry(Programme, "EtbCad", "WeldaDor ETB-CAD", 3, 2);
                Programme.Close();
            }

            // Product values are built exactly as in Create and overwrite whatever Read loaded.
            string cadUpdates = @"ftp://updates.licensing.example/Hotfix/Lizenz-Manager/Updates20" + setup.Settings.Version_Lizenzen.Major.ToString() + ".ini";
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.FtpPatchPath, cadUpdates);
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.FtpSpPath, @"ftp://updates.licensing.example/Service_Packs/CAD/updates.ini");
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.PatchPath, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\WeldaDor\Lizenz-Manager");
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.LockingProcess, "DFLicenseMgr.exe; DFLicenseUser.exe");
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.RegKey, regKey_Product.SubKey);
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.ProductName, DFRegistry.Product.Name + String.Format(" 20{0}", setup.Settings.Version_Lizenzen.Major));
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.ProgramPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Common Files\WeldaDor\DFLizenzen");
            regKey_Product.AddChangeRegistryEntry(DFRegistry.Product.Version, setup.Settings.Version_Lizenzen);
        }


        /// <summary>
        /// Cleans the registry: deletes all DeletePatchKeys Patch_YYYYMMDDHHMM
        /// </summary>
        public static void DeletePatchKeys(DFSetup setup)
        {
            // Needs setup.DF_Registry to be assigned. Names are compared after ToUpper, so
            // "Patch_..." and "PATCH_..." both match. Each match is deleted with its whole
            // subtree, and an absent product key yields no names.
            foreach (string subKey in setup.DF_Registry.RegKey_Product.GetSubKeys())
            {
                if (subKey.ToUpper().StartsWith("PATCH_"))
                {
                    setup.DF_Registry.RegKey_Product.DeleteSubKey(subKey);
                }
            }
        }


        #region Static regestry support functions
        /// <summary>
        /// Checks if the registry key with the path keyPath exists in the inParentKey
        /// </summary>
        public static Boolean SubKeyExists(RegistryKey parentKey, String keyPath)
        {
            bool rc = false;

            // A null parent or a null or empty path returns false without touching the registry.
            // Otherwise the key is opened read-only and closed at once.
            if ((parentKey != null) && (!String.IsNullOrEmpty(keyPath)))
            {
                RegistryKey k = parentKey.OpenSubKey(keyPath, false);

                if (k != null)
                {
                    rc = true;
                    k.Close();
                }
            }

            return rc;
        }


        #endregion Static regestry support functions
    }
}
