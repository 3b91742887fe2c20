/*
 * Carries the installer's run settings as plain get/set properties filled and read by other code:
 * command line, install or update mode, Features choice, target folder paths, language and two
 * versions. The only logic is IsMajorUpdate, which reads InstallationType, InstalledVersion and
 * Version_Lizenzen, so those must be set before it is called or it returns false.
 */
using System;

namespace WeldaDor.Lizenz.Installer
{
    public class DFSetupSettings
    {
        /// <summary>
        /// Unknown lets callers mark a mode or feature choice that has not been determined;
        /// IsMajorUpdate treats it like Install.
        /// </summary>
        public enum InstType { Install, Update, Unknown }
        public enum Features { Local, Server, Unknown }

        private string[] cmdLine;
        private InstType installationType;
        private Features featureType;

        private string dfProgramFiles;
        private string dfSYSFiles;
        private string dfSYSFiles_x64;
        private string dfCommonFiles_x86;
        private string dfCommonFiles_x64;
        private string dfCommonAppDataFiles;

        private string language;
        private uint dfLanguageId;

        /// <summary>
        /// Compared against installedVersion in IsMajorUpdate; both stay null until assigned.
        /// </summary>
        private Version version_Lizenzen;
        private Version installedVersion;

        public string[] CmdLine
        {
            get { return this.cmdLine; }
            set { this.cmdLine = value; }
        }

        public InstType InstallationType
        {
            get { return this.installationType; }
            set { this.installationType = value; }
        }

        public Features FeatureType
        {
            get { return this.featureType; }
            set { this.featureType = value; }
        }

        public string DfProgramFiles
        {
            get { return this.dfProgramFiles; }
            set { this.dfProgramFiles = value; }
        }

        public string DfSYSFiles
        {
            get { return this.dfSYSFiles; }
            set { this.dfSYSFiles = value; }
        }

        public string DfSYSFiles_x64
        {
            get { return this.dfSYSFiles_x64; }
            set { this.dfSYSFiles_x64 = value; }
        }

        public string DfCommonFiles_x86
        {
            get { return this.dfCommonFiles_x86; }
            set { this.dfCommonFiles_x86 = value; }
        }

        public string DfCommonFiles_x64
        {
            get { return this.dfCommonFiles_x64; }
            set { this.dfCommonFiles_x64 = value; }
        }

        public string DfCommonAppDataFiles
        {
            get { return this.dfCommonAppDataFiles; }
            set { this.dfCommonAppDataFiles = value; }
        }

        public string Language
        {
            get { return this.language; }
            set { this.language = value; }
        }

        public uint DfLanguageId
        {
            get { return this.dfLanguageId; }
            set { this.dfLanguageId = value; }
        }

        public Version Version_Lizenzen
        {
            get { return this.version_Lizenzen; }
            set { this.version_Lizenzen = value; }
        }

        public Version InstalledVersion
        {
            get { return this.installedVersion; }
            set { this.installedVersion = value; }
        }

        /// <summary>
        /// The internal setter means only code in this assembly can change Silent, while any caller
        /// can read it.
        /// </summary>
        public bool Silent { get; internal set; }
        public bool Standalone { get; set; }

        /// <summary>
        /// True only in Update mode with both versions set and the installed major number below
        /// Version_Lizenzen's: installed 3.5 against 4.0 gives true, 4.2 against 4.9 gives false
        /// because minor numbers are ignored. A null version, or an Install or Unknown type, always
        /// gives false.
        /// </summary>
        public bool IsMajorUpdate()
        {
            if (this.version_Lizenzen != null && this.installedVersion != null && this.installationType == InstType.Update)
            {
                if (this.installedVersion.Major < this.version_Lizenzen.Major)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
