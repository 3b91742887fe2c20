/*
 * Holds setup metadata (product and version data, minimum system requirements and recommendations)
 * as one object graph that XmlSerializer writes to and reads back from an XML file. Serialize and
 * Deserialize are the only I/O. The three child objects are created by initializers, so a
 * deserialized file that omits one of them still yields a non-null object. Each field initializer
 * is the value kept for any element absent from the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace WeldaDor.Lizenz.Installer
{
    public class DFSetupInfoXml
    {
        public SetupInfo SetupInfo { get; set; } = new SetupInfo();
        public Requirements Requirements { get; set; } = new Requirements();
        public Recommendations Recommendations { get; set; } = new Recommendations();

        public void Serialize(string setupInfoXml)
        {
            // Uses the runtime type, so a derived class would be written with its own members and
            // root element name; StreamWriter creates the file or overwrites an existing one.
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            TextWriter textWriter = new StreamWriter(setupInfoXml);
            serializer.Serialize(textWriter, this);
            textWriter.Close();
        }

        public static DFSetupInfoXml Deserialize(string setupInfoXml)
        {
            // The file's root element must match this class; a malformed or mismatched document
            // makes Deserialize throw InvalidOperationException, which is not caught here.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DFSetupInfoXml));
            using TextReader textReader = new StreamReader(setupInfoXml);
            return (DFSetupInfoXml)xmlSerializer.Deserialize(textReader);
        }
    }

    public class SetupInfo
    {
        public string productName = "WeldaDor BUSINESS";
        public string version = "0";
        public uint dbVersion;
        public bool isBeta = false;

        public string minVersionForUpdate = "0";

        public string minVersionWithoutDbUpgrade = "0";
        public uint minBusinessDbVersionWithoutDbUpgrade = 0;
        public uint minMaterialDbVersionWithoutDbUpgrade = 0;

        public string minVersionForRepliUpdate = "0";
        public int minDbVersionForUpdate = 0;
        public bool updateOnly = false;

        public string minVersionForUpdateClient = "0";
        public string minSupportCadVersion = "0";
    }

    public class Requirements
    {
        public string minOsName = "0";
        public string minOsNameServer = "0";
        public string minOsVersion = "0";
        public string maxOsVersion = "0";

        public string msiVersion = "0";

        public uint cpuClock;
        public uint cpuCores;

        public uint ramSizeMB;
        public uint hddSizeMB;

        public uint sp51;
        public uint sp52;
        public uint sp60;
        public uint sp61;
        public uint sp62;
        public uint sp63;
        public uint sp100;

        /// <summary>
        /// Joins the major and minor numbers as text to pick a field: "6.1.7601" gives "61" and
        /// returns sp61, "10.0.19045" gives "100". Any other pair, such as "6.4" giving "64", falls
        /// to default and also returns sp100. A string that Version cannot parse, such as "10" with
        /// no minor part, throws.
        /// </summary>
        public uint GetRequiredServicePackNumber(string currentOsVersion)
        {
            Version version = new Version(currentOsVersion);

            switch (version.Major.ToString() + version.Minor.ToString())
            {
                case "51": return this.sp51;
                case "52": return this.sp52;
                case "60": return this.sp60;
                case "61": return this.sp61;
                case "62": return this.sp62;
                case "63": return this.sp63;
                case "100":
                default: return this.sp100;
            }
        }
    }

    public class Recommendations
    {
        public string osVersion;
        public uint ramSizeMB;
        public uint hddSizeMB;
    }
}
