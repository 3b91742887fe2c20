/*
 * Runs ComClass against the portal process that PortalFixture starts once for the whole class.
 * Each test uploads license files from its own temporary folder, then checks the status text,
 * downloaded bytes and delivered marking. Failures are checked as return values: false from upload
 * or marking, an empty string from download. Unknown numbers and refused uploads are covered, and
 * so is a target folder that already holds the file.
 */
using System;
using System.IO;
using Xunit;

namespace WeldaDor.OnPremLicenseInterop.Tests
{
    public class ComClassTests : IClassFixture<PortalFixture>
    {
        private readonly ComClass comClass = new ComClass();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, named by a
        /// GUID in its 32-hex-digit "N" form.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Asking for the fixture makes xUnit construct PortalFixture first, and PortalFixture sets
        /// ONPREM_LICENSE_PORTAL_URL. The ComClass calls in the tests depend on that variable.
        /// </summary>
        public ComClassTests(PortalFixture portal)
        {
            Directory.CreateDirectory(this.folder);
        }

        /// <summary>
        /// Writes the content to &lt;folder&gt;/&lt;licenseNumber&gt;.lic and uploads it with
        /// license id "17" and debtor "D-4711". The assertion stops the test right there if the
        /// portal refuses the upload.
        /// </summary>
        private string UploadNew(string licenseNumber, string content)
        {
            string file = Path.Combine(this.folder, licenseNumber + ".lic");
            File.WriteAllText(file, content);
            Assert.True(this.comClass.UploadLicenseFile(file, licenseNumber, "17", "D-4711"));
            return file;
        }

        [Fact]
        public void UploadedFileIsNotDeliveredAndDownloadsWithItsBytes()
        {
            this.UploadNew("L-100", "Lizenzdaten 100");
            // A freshly uploaded license gives the same "not yet delivered" text that an unknown
            // number gives in the test further down.
            Assert.Equal("License not yet delivered.", this.comClass.GetStatusFromLicense("L-100"));

            string target = Path.Combine(this.folder, "download");
            Directory.CreateDirectory(target);
            string saved = this.comClass.GetDownloadLicenseFile("L-100", target);

            // The file is saved under the license number plus ".lic" in the target folder, and its
            // full path is returned.
            Assert.Equal(Path.Combine(target, "L-100.lic"), saved);
            Assert.Equal("Lizenzdaten 100", File.ReadAllText(saved));
        }

        [Fact]
        public void MarkedDeliveredStatusGivesTheDate()
        {
            this.UploadNew("L-200", "Lizenzdaten 200");

            Assert.True(this.comClass.UpdateDeliveredStatus("L-200"));

            string status = this.comClass.GetStatusFromLicense("L-200");
            Assert.True(DateTime.TryParse(status, out DateTime delivered), status);
            // Duration makes the difference positive, so the delivered time may lie up to an hour
            // before or after now.
            Assert.True((DateTime.UtcNow - delivered).Duration() < TimeSpan.FromHours(1), status);
        }

        [Fact]
        public void UnknownLicenseDownloadsNothingAndCannotBeMarked()
        {
            // For an unknown number, download gives an empty string instead of a path, marking
            // gives false, and status falls back to the not-delivered text.
            Assert.Equal(string.Empty, this.comClass.GetDownloadLicenseFile("L-unbekannt", this.folder));
            Assert.False(this.comClass.UpdateDeliveredStatus("L-unbekannt"));
            Assert.Equal("License not yet delivered.", this.comClass.GetStatusFromLicense("L-unbekannt"));
        }

        [Fact]
        public void ComSeesTheMethodsThroughAPublicInterface()
        {
            // With ClassInterfaceType.None a COM program reaches the methods only through the
            // class's interface, and only a public one is exported.
            Assert.True(Assert.Single(typeof(ComClass).GetInterfaces()).IsPublic);
        }

        [Fact]
        public void RefusedUploadGivesFalse()
        {
            string file = Path.Combine(this.folder, "ohne-nummer.lic");
            File.WriteAllText(file, "x");

            // An upload with an empty license number is refused with false, not an exception.
            Assert.False(this.comClass.UploadLicenseFile(file, string.Empty, "17", "D-4711"));
        }

        [Fact]
        public void DownloadIntoAFolderThatHoldsTheFileGivesNothing()
        {
            this.UploadNew("L-300", "Lizenzdaten 300");
            // Writes an older file with the same name into the download folder before downloading.
            File.WriteAllText(Path.Combine(this.folder, "L-300.lic"), "alt");

            // Download returns an empty string and leaves the existing file's content "alt" in
            // place.
            Assert.Equal(string.Empty, this.comClass.GetDownloadLicenseFile("L-300", this.folder));
            Assert.Equal("alt", File.ReadAllText(Path.Combine(this.folder, "L-300.lic")));
        }
    }
}
