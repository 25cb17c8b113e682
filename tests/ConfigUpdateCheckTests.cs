/*
 * Runs ConfigUpdateCheck.CheckConfig on config files written into a fresh working folder, then
 * checks what is left on disk, in the log and through NotificationMessageService. The installed
 * and the delivered config both come from the test host's own config text, changed by string
 * replacement, so after a merge the user's values and the new layout can be told apart. Each test
 * writes the files CheckConfig looks for, calls it, and asserts the merged settings and that the
 * update file is left empty and closed. The static OldConfigFileName is saved on construction and
 * restored in Dispose, because one test points it elsewhere.
 */
using System;
using System.IO;
using Maestro.CashRegister.Configuration;
using Maestro.CashRegister.EMVLumoProtocol.Configuration;
using Maestro.CashRegister.EmvLumoProtocol;
using Maestro.CashRegister.PointProtocol.Configuration;
using Xunit;

namespace Maestro.CashRegister.App.Tests
{
    /// <summary>
    /// CheckConfig in a working folder of its own, as Main calls it at start.
    /// </summary>
    public sealed class ConfigUpdateCheckTests : IDisposable
    {
        /// <summary>
        /// Read once per test run. If the program config lacks any of the exact attribute strings
        /// the helpers replace, that replacement does nothing and the carried-over asserts fail.
        /// </summary>
        private static readonly string ProgramConfig = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
        private readonly string oldConfigFileName = ConfigUpdateCheck.OldConfigFileName;
        private readonly WorkingFolder folder = new WorkingFolder();

        public void Dispose()
        {
            ConfigUpdateCheck.OldConfigFileName = oldConfigFileName;
            folder.Dispose();
        }

        [Fact]
        public void CurrentConfigAndUpdate_NewLayoutKeepsOldSettings()
        {
            File.WriteAllText(ConfigUpdateCheck.ConfigFileName, InstalledConfig());
            File.WriteAllText(ConfigUpdateCheck.ConfigUpdateFileName, DeliveredConfig());

            new ConfigUpdateCheck().CheckConfig();

            AssertCarriedOver();
        }

        [Fact]
        public void OldInstallConfigAndUpdate_NewLayoutKeepsOldSettingsAndOldIsRemoved()
        {
            // Placed in Root, beside the work folder, so the old config lies outside the current
            // folder. Dispose puts the saved name back.
            ConfigUpdateCheck.OldConfigFileName = Path.Combine(folder.Root, "Maestro.CashRegister.App.exe.config");
            File.WriteAllText(ConfigUpdateCheck.OldConfigFileName, InstalledConfig());
            File.WriteAllText(ConfigUpdateCheck.ConfigUpdateFileName, DeliveredConfig());

            new ConfigUpdateCheck().CheckConfig();

            AssertCarriedOver();
            Assert.False(File.Exists(ConfigUpdateCheck.OldConfigFileName));
        }

        [Fact]
        public void OnlyUpdate_BecomesConfig()
        {
            File.WriteAllText(ConfigUpdateCheck.ConfigUpdateFileName, DeliveredConfig());

            new ConfigUpdateCheck().CheckConfig();

            // With no current config, the delivered text is expected word for word as the config,
            // and the update file is emptied rather than deleted.
            Assert.Equal(DeliveredConfig(), File.ReadAllText(ConfigUpdateCheck.ConfigFileName));
            AssertNothingPending();
        }

        [Fact]
        public void EmptyOrMissingUpdate_ChangesNothing()
        {
            File.WriteAllText(ConfigUpdateCheck.ConfigFileName, InstalledConfig());
            new ConfigUpdateCheck().CheckConfig();
            // CheckConfig does not create a missing update file. The second call covers an update
            // file that exists but is empty.
            Assert.False(File.Exists(ConfigUpdateCheck.ConfigUpdateFileName));

            File.WriteAllText(ConfigUpdateCheck.ConfigUpdateFileName, string.Empty);
            new ConfigUpdateCheck().CheckConfig();

            Assert.Equal(InstalledConfig(), File.ReadAllText(ConfigUpdateCheck.ConfigFileName));
            AssertNothingPending();
        }

        [Fact]
        public void BrokenUpdate_IsLoggedConfigRemovedAndUserTold()
        {
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Maestro.CashRegister.App.log");
            // Only text appended after this length is searched, so log entries from earlier tests
            // cannot satisfy the assert. The length is zero when no log exists yet.
            long logLength = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            NotificationMessageEventArgs shown = null;
            System.EventHandler<NotificationMessageEventArgs> handler = (sender, e) => shown = e;
            File.WriteAllText(ConfigUpdateCheck.ConfigFileName, InstalledConfig());
            // Unclosed XML that cannot be parsed.
            File.WriteAllText(ConfigUpdateCheck.ConfigUpdateFileName, "<configuration> rikki");

            NotificationMessageService.Instance.ShowMessageBoxEvent += handler;
            try
            {
                new ConfigUpdateCheck().CheckConfig();
            }
            finally
            {
                // The service is a shared singleton, so the handler is removed even when
                // CheckConfig throws. This keeps it from catching later tests' messages.
                NotificationMessageService.Instance.ShowMessageBoxEvent -= handler;
            }

            // If no message box was raised, shown is still null and this line fails with
            // NullReferenceException.
            Assert.Equal("Virhe asetusten haussa!", shown.Title);
            Assert.False(File.Exists(ConfigUpdateCheck.ConfigFileName));
            using (StreamReader log = new StreamReader(logFile))
            {
                log.BaseStream.Seek(logLength, SeekOrigin.Begin);
                Assert.Contains("Config -tiedoston päivitys epäonnistui!", log.ReadToEnd());
            }
        }

        /// <summary>
        /// A running install's config: the program's own, with the user's settings in it.
        /// </summary>
        private static string InstalledConfig()
        {
            return ProgramConfig.Replace("maestroFilePath=\"Tapahtumat\"", "maestroFilePath=\"Kassa\"")
                .Replace("comPort=\"COM1\"", "comPort=\"COM7\"")
                .Replace("cashRegisterNumber=\"1\"", "cashRegisterNumber=\"9\"");
        }

        /// <summary>
        /// A newly delivered config, its new layout shown by a new manifest name.
        /// </summary>
        private static string DeliveredConfig()
        {
            return ProgramConfig.Replace("downloadFile=\"manifest.xml\"", "downloadFile=\"manifest2.xml\"");
        }

        private static void AssertCarriedOver()
        {
            string config = ConfigUpdateCheck.ConfigFileName;
            // Each value is read back on the merged file through its own section's
            // GetDefinedConfig.
            Assert.Equal("Kassa", EventHandlerSection.GetDefinedConfig(config).MaestroFilePath);
            Assert.Equal("COM7", EMVLumoSection.GetDefinedConfig(config).ComPort);
            Assert.Equal("9", PointSection.GetDefinedConfig(config).CashRegisterNumber);
            // The manifest name comes only from the delivered config, so finding it shows that the
            // new layout replaced the installed one.
            Assert.Contains("downloadFile=\"manifest2.xml\"", File.ReadAllText(config));
            AssertNothingPending();
        }

        /// <summary>
        /// The update file is left empty, and closed.
        /// </summary>
        private static void AssertNothingPending()
        {
            // FileMode.Open throws if the file is missing, and FileShare.None throws while any
            // other handle is open. This passes only if the file exists, is closed and is empty.
            using (FileStream update = File.Open(ConfigUpdateCheck.ConfigUpdateFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal(0, update.Length);
        }
    }
}
