/*
 * Holds the state shared across the installer: the bitness flag, the log, the settings, the
 * DFRegistry instance and the offered setup types, plus the display text for each setup type.
 * Other classes reach this state through the properties. The DFRegistry constructor reads
 * Settings, DeletePatchKeys reads DF_Registry, and DFRegKey.WriteRegistryEntries reads LogFile, so
 * each must be assigned before those calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using IWshRuntimeLibrary;

namespace WeldaDor.Lizenz.Installer
{
    public class DFSetup
    {
        public enum Light
        {
            Grey,
            Red,
            Yellow,
            Green
        }

        public enum SetupTypes
        {
            Local,
            Local_Update,
            Local_Repair,
            Local_Newer,
            Server,
            Server_Update,
            Server_Repair,
            Server_Newer
        }

        /// <summary>
        /// Maps each member to its localized resource text. A value outside the enum, such as
        /// (SetupTypes)8, gets the fixed English text.
        /// </summary>
        static public string GetSetupTypeString(SetupTypes setupType)
        {
            switch (setupType)
            {
                case SetupTypes.Local:
                    return Properties.Resources.Lokaler_Arbeitsplatz;
                case SetupTypes.Local_Update:
                    return Properties.Resources.Lokaler_Arbeitsplatz_Update;
                case SetupTypes.Local_Repair:
                    return Properties.Resources.Lokaler_Arbeitsplatz_Reparatur;
                case SetupTypes.Local_Newer:
                    return Properties.Resources.Lokaler_Arbeitsplatz_Newer;
                case SetupTypes.Server:
                    return Properties.Resources.Server;
                case SetupTypes.Server_Update:
                    return Properties.Resources.Server_Update;
                case SetupTypes.Server_Repair:
                    return Properties.Resources.Server_Reparatur;
                case SetupTypes.Server_Newer:
                    return Properties.Resources.Server_Newer;
                default:
                    return "Unknown Setup Type!";
            }
        }
        #region formkit-Fields
        bool is64Bit;
        DFLog logFile;
        DFSetupSettings settings;
        DFRegistry df_Registry;
        /// <summary>
        /// Only is64Bit is set by the constructor; the other fields stay null until assigned.
        /// </summary>
        List<SetupTypes> availableSetupTypes;
        #endregion formkit-Fields

        #region formkit-Properties
        public bool Is64Bit
        {
            get { return is64Bit; }
            set { is64Bit = value; }
        }

        public DFLog LogFile
        {
            get { return logFile; }
            set { logFile = value; }
        }

        public DFSetupSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public DFRegistry DF_Registry
        {
            get { return df_Registry; }
            set { df_Registry = value; }
        }

        public List<SetupTypes> AvailableSetupTypes
        {
            get { return availableSetupTypes; }
            set { availableSetupTypes = value; }
        }
        #endregion formkit-Properties

        #region Konstruktors

        public DFSetup()
        {
            // A pointer size of 8 means the running process is 64-bit, so a 32-bit process on
            // 64-bit Windows gets false.
            this.is64Bit = IntPtr.Size == 8;
        }


        #endregion Konstruktors

    }
}
