// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary): only the members that the
// installer calls. A shortcut is a small text file at its path, one "Name=Value" line per property.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        /// <summary>
        /// Reads the shortcut at PathLink when it exists; otherwise every value is empty.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            WshShortcut shortcut = new WshShortcut(Path.GetFullPath(PathLink));
            if (File.Exists(shortcut.FullName))
            {
                foreach (string line in File.ReadAllLines(shortcut.FullName))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        shortcut.Set(line.Substring(0, separator), line.Substring(separator + 1));
                    }
                }
            }
            return shortcut;
        }
    }

    public class WshShell : WshShellClass
    {
    }

    internal class WshShortcut : IWshShortcut
    {
        public string FullName { get; }
        public string TargetPath { get; set; } = string.Empty;
        public string Arguments { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string IconLocation { get; set; } = string.Empty;

        public WshShortcut(string fullName)
        {
            this.FullName = fullName;
        }

        internal void Set(string name, string value)
        {
            switch (name)
            {
                case "TargetPath": this.TargetPath = value; break;
                case "Arguments": this.Arguments = value; break;
                case "Description": this.Description = value; break;
                case "IconLocation": this.IconLocation = value; break;
            }
        }

        public void Save()
        {
            File.WriteAllLines(this.FullName, new[]
            {
                "TargetPath=" + this.TargetPath,
                "Arguments=" + this.Arguments,
                "Description=" + this.Description,
                "IconLocation=" + this.IconLocation
            });
        }
    }
}
