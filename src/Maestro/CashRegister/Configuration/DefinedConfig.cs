using System;
using System.Configuration;

namespace Maestro.CashRegister.Configuration
{
    /// <summary>
    /// Opens a named config file (not the program's own) for the sections' GetDefinedConfig and
    /// SaveDefinedConfigSection.
    /// </summary>
    internal static class DefinedConfig
    {
        private static System.Configuration.Configuration Open(string fileName)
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

        /// <summary>
        /// Sets the section's values in the file; the rest of the file is kept.
        /// </summary>
        internal static void SaveSection<T>(string fileName, string sectionName, Action<T> setValues) where T : ConfigurationSection
        {
            System.Configuration.Configuration config = Open(fileName);
            setValues((T)config.GetSection(sectionName));
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
