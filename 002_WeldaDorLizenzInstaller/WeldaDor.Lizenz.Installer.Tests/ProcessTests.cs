/*
 * Tests DFProcess: Run's exit code with and without waiting, IsRunning by name and folder or with
 * kill, TrySaveShutdown, and WaitForProcessNameToExit. Each test copies a system program into its
 * own temporary folder under a random name. Name lookups therefore match only the process that
 * test started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class ProcessTests
    {
        private readonly DFSetup setup = TestEnvironment.NewSetup();
        private readonly string folder = TestEnvironment.NewFolder();
        /// <summary>
        /// "dfsl" plus the first 8 hex digits of a GUID, so the name is unique per test instance.
        /// </summary>
        private readonly string name = "dfsl" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// A program under a name of its own, so that only this test's process matches by name.
        /// </summary>
        private Process StartNamed(string program, string arguments)
        {
            return Process.Start(new ProcessStartInfo(this.CopyNamed(program), arguments) { UseShellExecute = false });
        }

        private string CopyNamed(string program)
        {
            string exe = Path.Combine(this.folder, this.name);
            File.Copy(program, exe, true);
            // The copy is made executable through DFProcess.Run so it can be started under its new
            // name.
            DFProcess.Run("chmod", "+x \"" + exe + "\"");
            return exe;
        }

        [Fact]
        public void RunGivesTheExitCodeOrZeroWhenItDoesNotWait()
        {
            Assert.Equal(3, DFProcess.Run("sh", "-c \"exit 3\""));
            // The third argument is a wait in milliseconds; 5000 is long enough for the exit code
            // 4 to arrive.
            Assert.Equal(4, DFProcess.Run("sh", "-c \"exit 4\"", 5000));

            // A shell under this test's name, so that the test can wait for it to end: under Mono a
            // process that ends while a later test's IsRunning lists all processes makes it throw.
            string shell = this.CopyNamed("/bin/sh");
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal(0, DFProcess.Run(shell, "-c \"sleep 3; exit 5\"", 0, false));
            Assert.Equal(0, DFProcess.Run(shell, "-c \"sleep 3; exit 5\"", 200));
            // Without waiting, and with a 200 ms wait, Run returns 0 and not 5. Both calls
            // together finish well before either 3-second script ends.
            Assert.True(watch.ElapsedMilliseconds < 2500);
            DFProcess.WaitForProcessNameToExit(this.setup, this.name);
        }

        [Fact]
        public void TrySaveShutdownEndsTheProcessThatIsRunning()
        {
            Process process = this.StartNamed("/bin/sleep", "60");
            Assert.True(DFProcess.IsRunning(this.setup, this.name));
            // The name matches regardless of case, and a folder argument only matches a process
            // whose program lies in that folder.
            Assert.True(DFProcess.IsRunning(this.setup, this.name.ToUpper(), this.folder));
            Assert.False(DFProcess.IsRunning(this.setup, this.name, "/opt/anderswo"));

            DFProcess.TrySaveShutdown(this.setup, this.name, DFProcess.WeldaDorWindowMessage.WM_DFST_CLOSE);

            // sleep sets no handler, so the shutdown ends it within the 5 seconds.
            Assert.True(process.WaitForExit(5000));
            Assert.False(DFProcess.IsRunning(this.setup, this.name));
        }

        [Fact]
        public void TrySaveShutdownGivesTheProgramTimeToSaveOnTheCloseRequest()
        {
            // Mono turns CloseMainWindow into SIGTERM; this shell takes a second to save then.
            string saved = Path.Combine(this.folder, "gespeichert");
            Process process = this.StartNamed("/bin/sh", "-c \"trap 'sleep 1; echo x > " + saved + "; exit 0' TERM; while true; do sleep 0.1; done\"");
            // Half a second gives the shell time to install its TERM trap before the shutdown
            // request arrives.
            Thread.Sleep(500);

            DFProcess.TrySaveShutdown(this.setup, this.name, DFProcess.WeldaDorWindowMessage.WM_DFST_CLOSE);

            Assert.True(process.WaitForExit(5000));
            // The file exists only if the process was left the second its handler needs to save,
            // instead of being ended at once.
            Assert.True(File.Exists(saved));
        }

        [Fact]
        public void IsRunningWithKillGivesFalseOnceTheProcessIsKilled()
        {
            Process process = this.StartNamed("/bin/sleep", "60");

            // With kill set, IsRunning ends the matching process and reports false.
            Assert.False(DFProcess.IsRunning(this.setup, this.name, true));
            Assert.True(process.HasExited);
        }

        [Fact]
        public void WaitForProcessNameToExitReturnsWhenTheProcessEnds()
        {
            Process process = this.StartNamed("/bin/sleep", "2");

            // Returns only after the 2-second sleep has ended.
            DFProcess.WaitForProcessNameToExit(this.setup, this.name);

            Assert.True(process.HasExited);
        }
    }
}
