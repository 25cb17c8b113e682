using System.Configuration;

namespace Maestro.CashRegister.Configuration
{
    /// <summary>
    /// Opens a named config file (not the program's own) for the sections' GetDefinedConfig and
    /// SaveDefinedConfigSection.
    /// </summary>
    internal static class DefinedConfig
    {
        internal static System.Configuration.Configuration Open(string fileName)
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = fileName;
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Returns null when the file lacks the section.
        /// </summary>
        internal static T GetSection<T>(string fileName, string sectionName) where T : ConfigurationSection
        {
            T section = Open(fileName).GetSection(sectionName) as T;
            return section != null && section.ElementInformation.IsPresent ? section : null;
        }
    }
}
