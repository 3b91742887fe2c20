// Stand-in for the setup kernel's SetupReference and SetupLog: only the members that the installer
// calls. CopyReferenceToProgram copies a reference folder into the paths that its variable set names.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace WeldaDor.SetupKernel
{
    public class SetupLog
    {
        public enum LogMode { FullWithHeader }
    }

    public class SetupReference
    {
        public enum DestinationProgram { DFLicenseMgr, WeldaDor_Lizenz_Manager }
        public enum SetupMode { Silent }

        private readonly DestinationProgram program;
        private readonly string logFile;

        public SetupReference(DestinationProgram program, SetupMode mode, SetupLog.LogMode logMode, string logFile)
        {
            this.program = program;
            this.logFile = logFile;
        }

        /// <summary>
        /// set holds NAME="path" pairs, each followed by a space; every file below folder is copied
        /// into each path, keeping its relative path and overwriting. The last argument is passed as
        /// false by every caller and changes nothing here.
        /// </summary>
        public void CopyReferenceToProgram(string installationType, string folder, string set, bool flag)
        {
            this.Log(string.Format("SetupReference {0} ({1}): {2} {3}", this.program, installationType, folder, set));
            string source = Path.GetFullPath(folder);
            foreach (Match variable in Regex.Matches(set, "(\\w+)=\"([^\"]*)\" "))
            {
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(variable.Groups[2].Value, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                    string targetFolder = Path.GetDirectoryName(target);
                    if (targetFolder != string.Empty)
                    {
                        Directory.CreateDirectory(targetFolder);
                    }
                    File.Copy(file, target, true);
                    this.Log("Kopiert: " + file + " -> " + target);
                }
            }
        }

        private void Log(string line)
        {
            File.AppendAllText(this.logFile, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + line + Environment.NewLine);
        }
    }
}
