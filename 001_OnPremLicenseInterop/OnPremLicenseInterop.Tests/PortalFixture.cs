/*
 * Gets a free loopback port by opening a listener on port 0 and closing it again. Walks up from
 * the test output folder to the folder holding stubs/LicensePortal and starts the most recently
 * written LicensePortal.dll with dotnet on that port. Polls until a TCP connect succeeds, then
 * sets the portal URL variable. Dispose kills the process and waits for it to end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WeldaDor.OnPremLicenseInterop.Tests
{
    /// <summary>
    /// Starts the stand-in portal (stubs/LicensePortal, built with the solution) on a free loopback
    /// port and points Endpoints at it through ONPREM_LICENSE_PORTAL_URL.
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        private readonly Process portal;

        public PortalFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Port 0 lets the operating system choose a port; stopping the listener releases it so
            // the portal can bind to it.
            listener.Stop();

            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The loop only ends when an ancestor holds the folder; at the file system root
            // dir.Parent becomes null and the next check throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "LicensePortal")))
            {
                dir = dir.Parent;
            }
            // When several build configurations produced the DLL, the newest write time wins, so
            // the latest build is run.
            string dll = Directory.GetFiles(Path.Combine(dir.FullName, "stubs", "LicensePortal", "bin"), "LicensePortal.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            this.portal = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { UseShellExecute = false });
            // Up to 300 tries 100 ms apart, about 30 seconds in all. After the last try the
            // constructor carries on even without a connection.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) { break; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // The URL is set only after the wait, and it ends with the "/api/licensemanager/" base
            // path.
            Environment.SetEnvironmentVariable("ONPREM_LICENSE_PORTAL_URL", "http://127.0.0.1:" + port + "/api/licensemanager/");
        }

        public void Dispose()
        {
            this.portal.Kill();
            // Waiting for the exit makes sure the process is gone before the test run ends.
            this.portal.WaitForExit();
        }
    }
}
