/*
 * Reads the updateSection from the program's own config, with six required string attributes:
 * whether to update automatically, the installed software version, the download folder, the server
 * URL, the manifest file name and the install path. Every value comes back as a string, so the
 * automatic update flag and the version are left for callers to parse.
 */
using System.Configuration;

namespace Maestro.CashRegister.Configuration
{
    /// <summary>
    /// Where updates are looked for (DownloadUrl + DownloadFile, the manifest), where they are
    /// downloaded to, and where the installed program lies.
    /// </summary>
    public class UpdateSection : ConfigurationSection
    {
        public static UpdateSection GetConfig()
        {
            // Unlike the other sections, this one has no named-file reader and no setters, so it
            // is only ever read.
            return (UpdateSection)ConfigurationManager.GetSection("updateSection");
        }

        [ConfigurationProperty("automaticUpdate", IsRequired = true)]
        public string AutomaticUpdate
        {
            get { return (string)this["automaticUpdate"]; }
        }

        [ConfigurationProperty("softwareVersion", IsRequired = true)]
        public string SoftwareVersion
        {
            get { return (string)this["softwareVersion"]; }
        }

        [ConfigurationProperty("downloadPath", IsRequired = true)]
        public string DownloadPath
        {
            get { return (string)this["downloadPath"]; }
        }

        [ConfigurationProperty("downloadUrl", IsRequired = true)]
        public string DownloadUrl
        {
            get { return (string)this["downloadUrl"]; }
        }

        [ConfigurationProperty("downloadFile", IsRequired = true)]
        public string DownloadFile
        {
            get { return (string)this["downloadFile"]; }
        }

        [ConfigurationProperty("installPath", IsRequired = true)]
        public string InstallPath
        {
            get { return (string)this["installPath"]; }
        }
    }
}
