/*
 * Maps the pointSection with eleven required values: cash register and merchant numbers, serial
 * port name, baud rate, data bits, parity, stop bits, read and write timeouts, waiting time and
 * log level. GetDefinedConfig reads it from a named config file, returning null when the file
 * lacks it; SaveDefinedConfigSection sets all eleven on the section of that file and saves once.
 * Parity and stop bits are kept as text, so turning them into serial port settings is left to
 * whoever reads the section.
 */
using System.Configuration;
using Maestro.CashRegister.Configuration;

namespace Maestro.CashRegister.PointProtocol.Configuration
{
    /// <summary>
    /// The Point terminal's settings: the cash register's and merchant's numbers and the serial
    /// port.
    /// </summary>
    public class PointSection : ConfigurationSection
    {
        private const string SectionName = "pointSection";

        /// <summary>
        /// Null when the named file has no pointSection element, so callers must check before
        /// reading properties.
        /// </summary>
        public static PointSection GetDefinedConfig(string fileName)
        {
            return DefinedConfig.GetSection<PointSection>(fileName, SectionName);
        }

        /// <summary>
        /// maestroFilePath is saved by EventHandlerSection.SaveDefinedConfigSection.
        /// </summary>
        public static void SaveDefinedConfigSection(string fileName, string maestroFilePath, string cashRegisterNumber, string merchantIdNumber,
            string serialPortName, int serialPortBaudRate, int serialPortDataBits, string serialPortParity, string serialPortStopBits,
            int serialPortReadTimeout, int serialPortWriteTimeout, int waitingTime, int logLevel)
        {
            // Every setter runs before the single save, so a failure in any one leaves the file as
            // it was.
            DefinedConfig.SaveSection<PointSection>(fileName, SectionName, section =>
            {
                section.CashRegisterNumber = cashRegisterNumber;
                section.MerchantIdNumber = merchantIdNumber;
                section.SerialPortName = serialPortName;
                section.SerialPortBaudRate = serialPortBaudRate;
                section.SerialPortDataBits = serialPortDataBits;
                section.SerialPortParity = serialPortParity;
                section.SerialPortStopBits = serialPortStopBits;
                section.SerialPortReadTimeout = serialPortReadTimeout;
                section.SerialPortWriteTimeout = serialPortWriteTimeout;
                section.WaitingTime = waitingTime;
                section.LogLevel = logLevel;
            });
        }

        /// <summary>
        /// Kept as a string, so leading zeros or other characters survive unchanged.
        /// </summary>
        [ConfigurationProperty("cashRegisterNumber", IsRequired = true)]
        public string CashRegisterNumber
        {
            get { return (string)this["cashRegisterNumber"]; }
            set { this["cashRegisterNumber"] = value; }
        }

        [ConfigurationProperty("merchantIdNumber", IsRequired = true)]
        public string MerchantIdNumber
        {
            get { return (string)this["merchantIdNumber"]; }
            set { this["merchantIdNumber"] = value; }
        }

        [ConfigurationProperty("serialPortName", IsRequired = true)]
        public string SerialPortName
        {
            get { return (string)this["serialPortName"]; }
            set { this["serialPortName"] = value; }
        }

        /// <summary>
        /// Stored as given; the values a serial port accepts are not checked here.
        /// </summary>
        [ConfigurationProperty("serialPortBaudRate", IsRequired = true)]
        public int SerialPortBaudRate
        {
            get { return (int)this["serialPortBaudRate"]; }
            set { this["serialPortBaudRate"] = value; }
        }

        [ConfigurationProperty("serialPortDataBits", IsRequired = true)]
        public int SerialPortDataBits
        {
            get { return (int)this["serialPortDataBits"]; }
            set { this["serialPortDataBits"] = value; }
        }

        /// <summary>
        /// Text rather than an enum, so any string is stored and read back as is.
        /// </summary>
        [ConfigurationProperty("serialPortParity", IsRequired = true)]
        public string SerialPortParity
        {
            get { return (string)this["serialPortParity"]; }
            set { this["serialPortParity"] = value; }
        }

        [ConfigurationProperty("serialPortStopBits", IsRequired = true)]
        public string SerialPortStopBits
        {
            get { return (string)this["serialPortStopBits"]; }
            set { this["serialPortStopBits"] = value; }
        }

        /// <summary>
        /// The two timeouts are plain ints with no unit or range checked here.
        /// </summary>
        [ConfigurationProperty("serialPortReadTimeout", IsRequired = true)]
        public int SerialPortReadTimeout
        {
            get { return (int)this["serialPortReadTimeout"]; }
            set { this["serialPortReadTimeout"] = value; }
        }

        [ConfigurationProperty("serialPortWriteTimeout", IsRequired = true)]
        public int SerialPortWriteTimeout
        {
            get { return (int)this["serialPortWriteTimeout"]; }
            set { this["serialPortWriteTimeout"] = value; }
        }

        /// <summary>
        /// Same name and form as EMVLumoSection's waitingTime, but a separate attribute of this
        /// section.
        /// </summary>
        [ConfigurationProperty("waitingTime", IsRequired = true)]
        public int WaitingTime
        {
            get { return (int)this["waitingTime"]; }
            set { this["waitingTime"] = value; }
        }

        /// <summary>
        /// Kept as given with no range check.
        /// </summary>
        [ConfigurationProperty("logLevel", IsRequired = true)]
        public int LogLevel
        {
            get { return (int)this["logLevel"]; }
            set { this["logLevel"] = value; }
        }
    }
}
