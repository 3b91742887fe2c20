using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class ProcessTests
    {
        private readonly DFSetup setup = TestEnvironment.NewSetup();
        private readonly string folder = TestEnvironment.NewFolder();
        private readonly string name = "dfsl" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// A sleep under a name of its own, so that only this test's process matches by name.
        /// </summary>
        private Process StartNamedSleep(int seconds)
        {
            string exe = Path.Combine(this.folder, this.name);
            File.Copy("/bin/sleep", exe, true);
            DFProcess.Run("chmod", "+x \"" + exe + "\"");
            return Process.Start(new ProcessStartInfo(exe, seconds.ToString()) { UseShellExecute = false });
        }

        [Fact]
        public void RunGivesTheExitCodeOrZeroWhenItDoesNotWait()
        {
            Assert.Equal(3, DFProcess.Run("sh", "-c \"exit 3\""));
            Assert.Equal(4, DFProcess.Run("sh", "-c \"exit 4\"", 5000));

            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal(0, DFProcess.Run("sh", "-c \"sleep 3; exit 5\"", 0, false));
            Assert.Equal(0, DFProcess.Run("sh", "-c \"sleep 3; exit 5\"", 200));
            Assert.True(watch.ElapsedMilliseconds < 2500);
        }

        [Fact]
        public void TrySaveShutdownEndsTheProcessThatIsRunning()
        {
            Process process = this.StartNamedSleep(60);
            Assert.True(DFProcess.IsRunning(this.setup, this.name));
            Assert.True(DFProcess.IsRunning(this.setup, this.name.ToUpper(), this.folder));
            Assert.False(DFProcess.IsRunning(this.setup, this.name, "/opt/anderswo"));

            DFProcess.TrySaveShutdown(this.setup, this.name, DFProcess.WeldaDorWindowMessage.WM_DFST_CLOSE);

            Assert.True(process.WaitForExit(5000));
            Assert.False(DFProcess.IsRunning(this.setup, this.name));
        }

        [Fact]
        public void WaitForProcessNameToExitReturnsWhenTheProcessEnds()
        {
            Process process = this.StartNamedSleep(2);

            DFProcess.WaitForProcessNameToExit(this.setup, this.name);

            Assert.True(process.HasExited);
        }
    }
}
