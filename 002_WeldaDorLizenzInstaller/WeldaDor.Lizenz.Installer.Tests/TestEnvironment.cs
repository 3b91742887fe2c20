using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

// The tests share the Mono registry folder, the working folder and the installer's log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldaDor.Lizenz.Installer.Tests
{
    /// <summary>
    /// Runs inside stubs/windows-env.sh: MONO_REGISTRY_PATH, MONO_IOMAP and stubs/bin on PATH.
    /// </summary>
    internal static class TestEnvironment
    {
        public static DFSetup NewSetup()
        {
            return Program.CreateSetup();
        }

        public static void ClearRegistry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WeldaDor", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\WeldaDor", false);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dftest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string ReadLog(DFSetup setup)
        {
            return File.Exists(setup.LogFile.Filename) ? File.ReadAllText(setup.LogFile.Filename) : string.Empty;
        }
    }
}
