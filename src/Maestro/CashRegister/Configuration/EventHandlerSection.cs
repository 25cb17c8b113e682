/*
 * Reads and writes the eventHandlerSection, whose one required value is maestroFilePath. GetConfig
 * reads it from the program's own config, GetDefinedConfig from a named file (null when the file
 * lacks it), and SaveDefinedConfigSection writes the path into a named file through DefinedConfig.
 */
using System.Configuration;

namespace Maestro.CashRegister.Configuration
{
    /// <summary>
    /// The folder where the cash register writes its sale files and the poller answers them.
    /// </summary>
    public class EventHandlerSection : ConfigurationSection
    {
        private const string SectionName = "eventHandlerSection";

        /// <summary>
        /// A null from ConfigurationManager stays null through the cast, so callers get null when
        /// no such section is declared.
        /// </summary>
        public static EventHandlerSection GetConfig()
        {
            return (EventHandlerSection)ConfigurationManager.GetSection(SectionName);
        }

        public static EventHandlerSection GetDefinedConfig(string fileName)
        {
            return DefinedConfig.GetSection<EventHandlerSection>(fileName, SectionName);
        }

        public static void SaveDefinedConfigSection(string fileName, string maestroFilePath)
        {
            DefinedConfig.SaveSection<EventHandlerSection>(fileName, SectionName, section => section.MaestroFilePath = maestroFilePath);
        }

        [ConfigurationProperty("maestroFilePath", IsRequired = true)]
        public string MaestroFilePath
        {
            get { return (string)this["maestroFilePath"]; }
            set { this["maestroFilePath"] = value; }
        }
    }
}
