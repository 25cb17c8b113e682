/*
 * Merges settings from an existing configuration into a pending update configuration at startup,
 * then makes the merged file the live configuration. CheckConfig acts only when the update file
 * exists and is non-empty. It prefers the config in the working directory and falls back to the
 * older bitness-specific path; if neither exists, it just copies the update file into place.
 * Values from the old file's event handler, EMV Lumo and Point sections are written into the
 * update file before it replaces the old config. An empty update file is then recreated so the
 * next start finds nothing pending.
 */
using System;
using System.IO;

using Maestro.CashRegister;
using Maestro.CashRegister.Configuration;

using Maestro.CashRegister.EMVLumoProtocol;
using Maestro.CashRegister.EMVLumoProtocol.Configuration;

using Maestro.CashRegister.PointProtocol;
using Maestro.CashRegister.PointProtocol.Configuration;


namespace Maestro.CashRegister.EmvLumoProtocol
{
    public class ConfigUpdateCheck
    {
        /// <summary>
        /// Relative name, so it is resolved against the current working directory, as is the update
        /// file name below.
        /// </summary>
        public static string ConfigFileName = "Maestro.CashRegister.App.exe.config";
        /// <summary>
        /// Absolute path built from the process bitness: in a 64-bit process it is
        /// C:\EMVLUMO\Maestro Emv Poller 64-bit\Maestro.CashRegister.App.exe.config, and in a
        /// 32-bit process the folder name ends in 32-bit.
        /// </summary>
        public static string OldConfigFileName = "C:" + System.IO.Path.DirectorySeparatorChar + "EMVLUMO" + System.IO.Path.DirectorySeparatorChar + (Environment.Is64BitProcess ? "Maestro Emv Poller 64-bit" : "Maestro Emv Poller 32-bit") + System.IO.Path.DirectorySeparatorChar + "Maestro.CashRegister.App.exe.config";
        public static string ConfigUpdateFileName = "Maestro.CashRegister.App.exe.update";

        private string assembly;
        private string typeName;

        /// <summary>
        /// The code below treats a null section as absent and skips saving it.
        /// </summary>
        EventHandlerSection ehSection = null;
        EMVLumoSection emvLumoSection = null;
        PointSection pointSection = null;

        public void CheckConfig()
        {
            try
            {
                // FileInfo is created before the existence checks, but Length is read only after
                // File.Exists succeeds, because each && chain short-circuits and Length throws for
                // a missing file. A zero-length update file counts as nothing pending.
                FileInfo fiInfo = new FileInfo(ConfigUpdateFileName);

                // First branch: the config in the working directory exists, so its values are
                // carried into the update file.
                if (File.Exists(ConfigFileName) && File.Exists(ConfigUpdateFileName) && fiInfo.Length > 0)
                {
                    ProtocolSection psSection = ProtocolSection.GetDefinedConfig(ConfigFileName);
                    string sCurrent = psSection.Current;
                    ProtocolCollection pcProtocols = psSection.Protocols;

					// If several elements match Current, the last match's assembly and type are
					// kept; if none matches, both fields keep their previous values.
					foreach (ProtocolElement pElement in pcProtocols)
                    {
                        if (sCurrent == pElement.Name)
                        {
                            assembly = pElement.AssemblyFile;
                            typeName = pElement.TypeName;
                        }
                    }

                    ehSection = EventHandlerSection.GetDefinedConfig(ConfigFileName);
                    emvLumoSection = EMVLumoSection.GetDefinedConfig(ConfigFileName);
                    pointSection = PointSection.GetDefinedConfig(ConfigFileName);

                    // Nothing is written unless the event handler section exists, because both
                    // protocol saves take its MaestroFilePath; without it the update file is
                    // copied in unchanged.
                    if (ehSection != null ) { 
                        if (emvLumoSection != null)
                            EMVLumoSection.SaveDefinedConfigSection(ConfigUpdateFileName, ehSection.MaestroFilePath, emvLumoSection.EMVLumoDevice, emvLumoSection.WaitingTime, emvLumoSection.LogLevel, emvLumoSection.ComPort);
                        if (pointSection != null)
                            PointSection.SaveDefinedConfigSection(ConfigUpdateFileName, ehSection.MaestroFilePath, pointSection.CashRegisterNumber, pointSection.MerchantIdNumber,
                            pointSection.SerialPortName, pointSection.SerialPortBaudRate, pointSection.SerialPortDataBits, pointSection.SerialPortParity, pointSection.SerialPortStopBits,
                            pointSection.SerialPortReadTimeout, pointSection.SerialPortWriteTimeout, pointSection.WaitingTime, pointSection.LogLevel);

                        EventHandlerSection.SaveDefinedConfigSection(ConfigUpdateFileName, ehSection.MaestroFilePath);
                    }

                    // The old file is deleted first because File.Copy without an overwrite flag
                    // fails when the target exists; the update file is then removed and recreated
                    // empty.
                    File.Delete(ConfigFileName);
                    File.Copy(ConfigUpdateFileName, ConfigFileName);
                    File.Delete(ConfigUpdateFileName);
                    // File.Create leaves an empty update file as the "nothing pending" marker; its
                    // stream is closed at once so that the marker is not held open.
                    File.Create(ConfigUpdateFileName).Close();
                }
                else if (File.Exists(OldConfigFileName) && File.Exists(ConfigUpdateFileName) && fiInfo.Length > 0)
                {
                    ProtocolSection psSection = ProtocolSection.GetDefinedConfig(OldConfigFileName);
                    string sCurrent = psSection.Current;
                    ProtocolCollection pcProtocols = psSection.Protocols;

                    foreach (ProtocolElement pElement in pcProtocols)
                    {
                        if (sCurrent == pElement.Name)
                        {
                            assembly = pElement.AssemblyFile;
                            typeName = pElement.TypeName;
                        }
                    }

                    ehSection = EventHandlerSection.GetDefinedConfig(OldConfigFileName);
                    emvLumoSection = EMVLumoSection.GetDefinedConfig(OldConfigFileName);
                    pointSection = PointSection.GetDefinedConfig(OldConfigFileName);

                    if (ehSection != null)
                    {
                        if (emvLumoSection != null)
                            EMVLumoSection.SaveDefinedConfigSection(ConfigUpdateFileName, ehSection.MaestroFilePath, emvLumoSection.EMVLumoDevice, emvLumoSection.WaitingTime, emvLumoSection.LogLevel, emvLumoSection.ComPort);
                        if (pointSection != null)
                            PointSection.SaveDefinedConfigSection(ConfigUpdateFileName, ehSection.MaestroFilePath, pointSection.CashRegisterNumber, pointSection.MerchantIdNumber,
                            pointSection.SerialPortName, pointSection.SerialPortBaudRate, pointSection.SerialPortDataBits, pointSection.SerialPortParity, pointSection.SerialPortStopBits,
                            pointSection.SerialPortReadTimeout, pointSection.SerialPortWriteTimeout, pointSection.WaitingTime, pointSection.LogLevel);
                        EventHandlerSection.SaveDefinedConfigSection(ConfigUpdateFileName, ehSection.MaestroFilePath);
                    }

                    File.Delete(OldConfigFileName);
                    File.Copy(ConfigUpdateFileName, ConfigFileName);
                    File.Delete(ConfigUpdateFileName);
                    File.Create(ConfigUpdateFileName).Close();
                }
                else if (System.IO.File.Exists(ConfigUpdateFileName) && fiInfo.Length > 0)
                {
                    File.Copy(ConfigUpdateFileName, ConfigFileName);
                    File.Create(ConfigUpdateFileName).Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure above lands here. The config file is deleted, which the message
                // shown to the user describes as a reset to default settings.
                LogWriter.Instance.WriteToLog("Config -tiedoston päivitys epäonnistui! Poikkeus:" + ex.ToString(), LogWriter.LogLevelType.ERROR, true);
                System.IO.File.Delete(ConfigFileName);
                NotificationMessageService.Instance.ShowMessageBox(NotificationMessageIcon.Error, "Virhe asetusten haussa!", "Vanhojen asetusten haussa tapahtui virhe!\n\n"+
                    "Asetukset on nollattu nyt oletusasetuksiin. Käynnistä asetusohjelma uudestaan ja tarkista asetukset huolellisesti.\n\n" + ex.ToString());

                // Telemetry is flushed at once rather than left in the buffer.
                Telemetry.Instance.TrackException(ex);
                Telemetry.Instance.Flush();
            }
        }
    }
}
