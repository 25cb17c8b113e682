/*
 * Holds the details of an available software update and maps them to and from XML through
 * XmlSerializer. Typed properties are marked XmlIgnore, and string wrapper properties convert them
 * on get and set. The Order values fix the element sequence from SoftwareName through
 * SoftwareVersion. InstalledVersion and InstalledPath are never read from the XML and must be set
 * separately.
 */
using System;
using System.Xml.Serialization;
using Maestro.CashRegister.App.Updater.Download;


namespace Maestro.CashRegister.App.Update
{
    [Serializable]
    public class UpdateInfo : IDownloadResponse
    {
        /* - these mapped fields are filled based on the element naming
         * - these mapped fields have a reference to the element name, so on xml serialization, they use the same name
         */
        [XmlIgnore]
        public string SoftwareName { get; set; }
        [XmlIgnore]
        public string SoftwareVersion { get; set; }
        [XmlIgnore]
        public System.Version LatestVersion { get; set; }
        [XmlIgnore]
        public string Info { get; set; }

        //strings are used for serialization
        [XmlElement(DataType = "string", Order = 1, ElementName = "SoftwareName")]
        public string SoftwareNameString { get { return SoftwareName; } set { SoftwareName = value; } }

        [XmlElement(DataType = "string", Order = 2, ElementName = "LatestVersion")]
        public string LatestVersionString
        {
            get
            {
                // A missing version is written as an empty element rather than being omitted.
                if (LatestVersion != null)
                    return LatestVersion.ToString();
                return string.Empty;
            }
            set
            {
                try
                {
                    // Any text that Version cannot parse falls back to 0.0 instead of throwing.
                    // This includes an empty string, null or "abc", while "1.2.3" parses to 1.2.3.
                    LatestVersion = new System.Version(value);
                }
                catch
                {
                    LatestVersion = new System.Version();
                }
            }
        }
        /// <summary>
        /// The xsd date type keeps only the calendar date, so the time of day is lost on
        /// serialization.
        /// </summary>
        [XmlElement(DataType = "date", Order = 3, ElementName = "PublishedDate")]
        public DateTime PublishedDate { get; set; }
        [XmlElement(DataType = "string", Order = 4, ElementName = "DownloadUrl")]
        public string DownloadUrl { get; set; }
        [XmlElement(DataType = "string", Order = 5, ElementName = "FileName")]
        public string FileName { get; set; }
        [XmlElement(DataType = "string", Order = 6, ElementName = "InstallFolder")]
        public string InstallFolder { get; set; }
        [XmlElement(DataType = "long", Order = 7, ElementName = "FileSize")]
        public long FileSize { get; set; }
        [XmlElement(DataType = "string", Order = 8, ElementName = "Md5")]
        public string Md5 { get; set; }
        [XmlElement(DataType = "string", Order = 9, ElementName = "Info")]
        public string InfoString
        {
            get
            {
                return Info;
            }
            set { Info = value; }
        }

        /// <summary>
        /// Order 10 places this element last, after Info, even though it is declared near
        /// SoftwareName.
        /// </summary>
        [XmlElement(DataType = "string", Order = 10, ElementName = "SoftwareVersion")]
        public string SoftwareVersionString { get { return SoftwareVersion; } set { SoftwareVersion = value; } }

        [XmlIgnore]
        public System.Version InstalledVersion
        {
            get;
            set;
        }

        //This is not filled in with the other "mapped" fields
        [XmlIgnore]
        public string InstalledPath { get; set; }

        /// <summary>
        /// No separator is inserted, so DownloadUrl must end with one. For example, "files/" plus
        /// "setup.exe" gives "files/setup.exe".
        /// </summary>
        [XmlIgnore]
        public string FullDownloadPath { [System.Diagnostics.DebuggerStepThrough] get { return DownloadUrl + FileName; } }

        public override string ToString()
        {
            // Produces text such as "Register v1.2.3 (date)", with the date in the current
            // culture's short format.
            return SoftwareName.ToString() + " v" + LatestVersion + " (" + PublishedDate.ToShortDateString() + ")";
        }

        [XmlIgnore]
        public int Index { get; set; }
    }
}
