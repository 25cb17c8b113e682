/*
 * Maps the emvLumoSection with four required values: device, waiting time, log level and COM port.
 * GetDefinedConfig reads it from a named config file, returning null when the file lacks it, and
 * SaveDefinedConfigSection writes all four into that file in one save.
 */
using System.Configuration;
using Maestro.CashRegister.Configuration;

namespace Maestro.CashRegister.EMVLumoProtocol.Configuration
{
    /// <summary>
    /// The EMV Lumo terminal's settings.
    /// </summary>
    public class EMVLumoSection : ConfigurationSection
    {
        private const string SectionName = "emvLumoSection";

        public static EMVLumoSection GetDefinedConfig(string fileName)
        {
            return DefinedConfig.GetSection<EMVLumoSection>(fileName, SectionName);
        }

        /// <summary>
        /// maestroFilePath is saved by EventHandlerSection.SaveDefinedConfigSection.
        /// </summary>
        public static void SaveDefinedConfigSection(string fileName, string maestroFilePath, string emvLumoDevice, int waitingTime, int logLevel, string comPort)
        {
            // All four setters run on the section of the freshly opened file before one save, so
            // the values land together, or none do if a setter throws.
            DefinedConfig.SaveSection<EMVLumoSection>(fileName, SectionName, section =>
            {
                section.EMVLumoDevice = emvLumoDevice;
                section.WaitingTime = waitingTime;
                section.LogLevel = logLevel;
                section.ComPort = comPort;
            });
        }

        [ConfigurationProperty("emvLumoDevice", IsRequired = true)]
        public string EMVLumoDevice
        {
            get { return (string)this["emvLumoDevice"]; }
            set { this["emvLumoDevice"] = value; }
        }

        /// <summary>
        /// Seconds to wait for the terminal.
        /// </summary>
        [ConfigurationProperty("waitingTime", IsRequired = true)]
        public int WaitingTime
        {
            // Whole seconds as an int; nothing in this section checks the range, so zero or a
            // negative value is stored as given.
            get { return (int)this["waitingTime"]; }
            set { this["waitingTime"] = value; }
        }

        [ConfigurationProperty("logLevel", IsRequired = true)]
        public int LogLevel
        {
            // Kept as a plain int with no range check here.
            get { return (int)this["logLevel"]; }
            set { this["logLevel"] = value; }
        }

        [ConfigurationProperty("comPort", IsRequired = true)]
        public string ComPort
        {
            get { return (string)this["comPort"]; }
            set { this["comPort"] = value; }
        }
    }
}
