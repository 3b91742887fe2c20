/*
 * Tests helper functions of the installer: text conversion, version checks as traffic lights,
 * major update detection, 64-bit detection through the processor identifier, the system check when
 * the OS can't be read, the log format, the SetupInfo XML round trip and the choice of service
 * pack by OS version. The tests touch the registry and the installer's log, which is why test
 * parallelization is turned off for the assembly.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace WeldaDor.Lizenz.Installer.Tests
{
    public class SupportTests
    {
        [Fact]
        public void TextHelpersReplaceUmlauteSymbolsAndNonAscii()
        {
            // Only the lower-case ü and ö become "ue" and "oe" here; "Ä" and "ß" stay as they are.
            Assert.Equal("Gruesse aus Koeln, Äpfel und Soße", DFInstSupport.ReplaceUmlaute("Grüsse aus Köln, Äpfel und Soße"));
            // Each character that is not a letter or digit becomes "_": " & " gives "___" and the
            // final "." one more "_", while "ü" stays as a letter.
            Assert.Equal("Müller___Co_", DFInstSupport.GetLetterOrDigit("Müller & Co."));
            // A character outside ASCII becomes "?": "Grün" gives "Gr?n"; digits and spaces are
            // kept.
            Assert.Equal("Gr?n 2024", DFInstSupport.ConvertUnicodeToAscii("Grün 2024"));
        }

        [Fact]
        public void CompareIsGreenFromTheRequiredVersionUpToTheMaximum()
        {
            Version required = new Version(6, 1), max = new Version(6, 3);

            // Equal to the required version is green; 6.0.6002 lies below 6.1 and is red.
            Assert.Equal(DFSetup.Light.Green, DFInstSupport.Compare(required, new Version(6, 1)));
            Assert.Equal(DFSetup.Light.Red, DFInstSupport.Compare(required, new Version(6, 0, 6002)));
            // With a maximum, 6.3 is still green, so the upper bound is inclusive; 10.0 above it
            // and 6.0 below the required version are red.
            Assert.Equal(DFSetup.Light.Green, DFInstSupport.Compare(required, new Version(6, 3), max));
            Assert.Equal(DFSetup.Light.Red, DFInstSupport.Compare(required, new Version(10, 0), max));
            Assert.Equal(DFSetup.Light.Red, DFInstSupport.Compare(required, new Version(6, 0), max));
        }

        [Theory]
        [InlineData("3.9", "4.0", DFSetupSettings.InstType.Update, true)]
        [InlineData("3.1", "3.9", DFSetupSettings.InstType.Update, false)]
        [InlineData("3.9", "4.0", DFSetupSettings.InstType.Install, false)]
        [InlineData(null, "4.0", DFSetupSettings.InstType.Update, false)]
        public void IsMajorUpdateOnlyForAnUpdateToAHigherMajor(string installed, string version, DFSetupSettings.InstType type, bool major)
        {
            // Rows: 3.9 to 4.0 as update is major; 3.1 to 3.9 keeps major 3; an install is never a
            // major update; no installed version gives false.
            DFSetupSettings settings = new DFSetupSettings
            {
                InstalledVersion = installed == null ? null : new Version(installed),
                Version_Lizenzen = new Version(version),
                InstallationType = type
            };

            Assert.Equal(major, settings.IsMajorUpdate());
        }

        [Fact]
        public void Os64BitReadsTheProcessorIdentifier()
        {
            const string key = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0";
            // Keeps the seeded identifier, for which Os64Bit is expected to give true, so the
            // finally block can restore it.
            string seeded = (string)Registry.GetValue(key, "Identifier", null);
            try
            {
                Assert.True(DFInstSupport.Os64Bit());
                // An identifier beginning "x86" must make Os64Bit give false.
                Registry.SetValue(key, "Identifier", "x86 Family 6 Model 15 Stepping 13");
                Assert.False(DFInstSupport.Os64Bit());
            }
            finally
            {
                // Restores the value even when an assert fails, since later tests read the same
                // key.
                Registry.SetValue(key, "Identifier", seeded);
            }
        }

        [Fact]
        public void CheckSystemRequirementsGivesYellowWhenTheOsCanNotBeRead()
        {
            DFSetup setup = TestEnvironment.NewSetup();

            // Under the test environment the OS can't be read, so the check reports an unknown OS
            // and yellow, not red, and logs that installing is possible without guarantee.
            DFInstSupport.CheckSystemRequirements(setup);

            Assert.True(DFInstSupport.OS_Current.Error);
            Assert.Equal("Unknown", DFInstSupport.OS_Current.Name);
            Assert.Equal(DFSetup.Light.Yellow, DFInstSupport.OS_Light);
            Assert.Equal("Microsoft Windows 7", DFInstSupport.MinOsName_Required);
            Assert.Contains("Installation möglich, aber ohne Gewähr.", TestEnvironment.ReadLog(setup));
        }

        [Fact]
        public void LogWritesTimestampedLinesAndTheExceptionChain()
        {
            // A fresh folder keeps this log apart from the installer's shared log.
            DFLog log = new DFLog(Path.Combine(TestEnvironment.NewFolder(), "setup.log"));
            Exception caught = null;
            // Builds a chain of two exceptions, the outer "außen" wrapping the inner "innen", so
            // the log must show both.
            try
            {
                try
                {
                    throw new InvalidOperationException("innen");
                }
                catch (Exception inner)
                {
                    throw new ApplicationException("außen", inner);
                }
            }
            catch (Exception ex)
            {
                caught = ex;
            }

            log.Write("Start");
            log.WriteExceptionError("Fehler beim Kopieren", caught);

            string[] lines = File.ReadAllLines(log.Filename);
            // Each line starts with a timestamp of year, month and day with slashes, then time
            // with milliseconds, then the text.
            Assert.Matches(new Regex(@"^\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}\.\d{3} Start$"), lines[0]);
            // WriteExceptionError writes the given message as an ERROR line and then the outer
            // exception's message as another.
            Assert.EndsWith(" ERROR: Fehler beim Kopieren", lines[1]);
            Assert.EndsWith(" ERROR: außen", lines[2]);
            string text = DFLog.GetExceptionString(caught);
            // The outer message comes before the inner one, and the stack trace is included, since
            // it names this test method.
            Assert.True(text.IndexOf("außen") < text.IndexOf("innen"));
            Assert.Contains("LogWritesTimestampedLinesAndTheExceptionChain", text);
        }

        [Fact]
        public void SetupInfoXmlRoundTrips()
        {
            string file = Path.Combine(TestEnvironment.NewFolder(), "SetupInfo.xml");
            DFSetupInfoXml info = new DFSetupInfoXml();
            info.SetupInfo.version = "24.1.0.0";
            info.SetupInfo.isBeta = true;
            info.Requirements.minOsVersion = "6.1";
            info.Requirements.hddSizeMB = 500;
            info.Requirements.sp61 = 1;
            info.Recommendations.osVersion = "10.0";

            info.Serialize(file);
            DFSetupInfoXml read = DFSetupInfoXml.Deserialize(file);

            Assert.Equal("24.1.0.0", read.SetupInfo.version);
            Assert.True(read.SetupInfo.isBeta);
            // productName is never set above, so it is read back with its default value.
            Assert.Equal("WeldaDor BUSINESS", read.SetupInfo.productName);
            Assert.Equal(500u, read.Requirements.hddSizeMB);
            Assert.Equal(1u, read.Requirements.sp61);
            Assert.Equal("10.0", read.Recommendations.osVersion);
            // A missing file throws instead of giving null or an empty object.
            Assert.Throws<FileNotFoundException>(() => DFSetupInfoXml.Deserialize(file + ".fehlt"));
        }

        [Theory]
        [InlineData("5.1.2600", 1u)]
        [InlineData("6.1.7601", 4u)]
        [InlineData("6.3.9600", 6u)]
        [InlineData("10.0.19045", 7u)]
        [InlineData("11.0", 7u)]
        [InlineData("6.4", 7u)]
        public void RequiredServicePackIsPickedByOsVersion(string osVersion, uint servicePack)
        {
            // Each field gets a different number, so the result shows which one was picked: 6.1
            // gives sp61 (4); 10.0, 11.0 and the unknown 6.4 all give sp100 (7).
            Requirements requirements = new Requirements { sp51 = 1, sp52 = 2, sp60 = 3, sp61 = 4, sp62 = 5, sp63 = 6, sp100 = 7 };

            Assert.Equal(servicePack, requirements.GetRequiredServicePackNumber(osVersion));
        }
    }
}
