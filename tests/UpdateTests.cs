/*
 * Tests the update check that UpdateForm runs when constructed and the download that
 * DownloadClient performs. Both run against a python3 http.server started on the host and port of
 * the configured DownloadUrl. Each check test copies this program's assembly into a bitness-named
 * install folder under the working folder's root, and serves either the bundled update folder or a
 * manifest written for the test. Dispose kills the server. Download tests collect DownloadClient's
 * ProcessChanged events and judge the outcome by the last one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Maestro.CashRegister.App.Update;
using Maestro.CashRegister.App.Updater;
using Maestro.CashRegister.App.Updater.Download;
using Maestro.CashRegister.App.Updater.Update;
using Maestro.CashRegister.Configuration;
using Xunit;

namespace Maestro.CashRegister.App.Tests
{
    /// <summary>
    /// The update check through UpdateForm and the download through DownloadClient, against the
    /// update-server stand-in (python3's http.server) on the address that config names.
    /// </summary>
    public sealed class UpdateTests : IDisposable
    {
        /// <summary>
        /// The update folder beside the test binaries, which holds a manifest and the files it
        /// lists.
        /// </summary>
        private static readonly string StandInFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update");
        private readonly UpdateSection config = UpdateSection.GetConfig();
        private readonly WorkingFolder folder = new WorkingFolder();
        /// <summary>
        /// Null in tests that start no server, such as the unreachable-server check.
        /// </summary>
        private Process server;

        public void Dispose()
        {
            if (server != null)
            {
                server.Kill();
                // Waiting for exit lets the next test's server bind the same port again.
                server.WaitForExit();
            }
            folder.Dispose();
        }

        [Fact]
        public void Check_ListsNewerVersionOfThisProgram()
        {
            InstallProgram();
            StartServer(StandInFolder);

            using (UpdateForm form = new UpdateForm(false))
            {
                // The result is None here, while the later tests that find nothing newer expect
                // OK. infoText carries the newer version's Info text.
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.Equal("Päivityksen v1.1.0 lisätiedot:\nMaksupäätteen yhteyden korjauksia.\n", form.infoText);
            }
        }

        [Fact]
        public void Check_LeavesOutOtherProgramsEditionsAndVersionsNotAboveInstalled()
        {
            InstallProgram();
            string serverFolder = Path.Combine(folder.Root, "server");
            Directory.CreateDirectory(serverFolder);
            // Matches the bitness of the running process, so only the 16-bit entry differs by
            // name.
            string name = Environment.Is64BitProcess ? "Maestro Emv Poller 64 bit" : "Maestro Emv Poller 32 bit";
            // Besides the other edition, the manifest holds an entry for another SoftwareVersion,
            // one whose version is not a number, and 1.0.0. The test expects none of them to be
            // listed.
            File.WriteAllText(Path.Combine(serverFolder, config.DownloadFile), "<UpdateInfoList>"
                + Entry("Maestro Emv Poller 16 bit", "9.0.0", config.SoftwareVersion)
                + Entry(name, "9.0.0", "Point")
                + Entry(name, "uusin", config.SoftwareVersion)
                + Entry(name, "1.0.0", config.SoftwareVersion)
                + "</UpdateInfoList>");
            StartServer(serverFolder);

            using (UpdateForm form = new UpdateForm(false))
            {
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Empty(form.infoText);
            }
        }

        [Fact]
        public void Check_ServerNotReachable_IsLoggedAndNothingNewer()
        {
            InstallProgram();
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Maestro.CashRegister.App.log");
            long logLength = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            // No server is started, so the check cannot connect. It logs the failure and still
            // closes as OK.
            using (UpdateForm form = new UpdateForm(false))
                Assert.Equal(DialogResult.OK, form.DialogResult);

            using (StreamReader log = new StreamReader(logFile))
            {
                log.BaseStream.Seek(logLength, SeekOrigin.Begin);
                Assert.Contains("Virhe tarkistettaessa päivitystä!", log.ReadToEnd());
            }
        }

        [Fact]
        public void Download_SavesFileIntoDownloadPathAndCompletesWhenMd5Matches()
        {
            StartServer(StandInFolder);
            UpdateInfo info = ServedUpdates().First();
            List<DownloadClientEventArgs> events = Download(info);

            // The file is expected under the configured DownloadPath, and the MD5 from the
            // client's own helper must match the manifest's value.
            string saved = Path.Combine(config.DownloadPath, info.FileName);
            Assert.Equal(info.Md5, DownloadClient.GetFileMD5(saved));
            // At least one Receiving event has counted the whole FileSize, and the last event
            // reports Completed.
            Assert.Contains(events, e => e.State == DownloadClientState.Receiving && e.ProcessedBytes == info.FileSize);
            Assert.Equal(DownloadClientState.Completed, events.Last().State);
        }

        [Fact]
        public void Download_OtherMd5OrMissingFile_EndsInError()
        {
            StartServer(StandInFolder);
            UpdateInfo info = ServedUpdates().First();

            info.Md5 = new string('0', 32);
            // With the Md5 replaced, the test expects the run to end in Error.
            Assert.Equal(DownloadClientState.Error, Download(info).Last().State);

            // The changed Md5 stays on info. The file name is now one the server does not have,
            // and the server's 404 status is expected in the error text.
            info.FileName = "puuttuu.cmd";
            DownloadClientEventArgs missing = Download(info).Last();
            Assert.Equal(DownloadClientState.Error, missing.State);
            Assert.Contains("404", missing.Error);
        }

        [Fact]
        public void Manifest_EntryWithoutNameInfoOrEdition_IsWrittenAndReadBack()
        {
            UpdateInfoList list = new UpdateInfoList();
            // Only LatestVersion is set, so Info and SoftwareVersion are null before serializing
            // and are expected to stay null after Load.
            list.UpdateInfos.Add(new UpdateInfo { LatestVersion = new Version(1, 2, 3) });
            StringWriter xml = new StringWriter();
            new XmlSerializer(typeof(UpdateInfoList)).Serialize(xml, list);

            UpdateInfo read = UpdateInfoList.Load(xml.ToString()).GetUpdateInfoList().Single();
            Assert.Equal(new Version(1, 2, 3), read.LatestVersion);
            Assert.Null(read.Info);
            Assert.Null(read.SoftwareVersion);
        }

        /// <summary>
        /// This program as the installed one, under InstallPath as UpdateForm looks for it.
        /// </summary>
        private void InstallProgram()
        {
            string installFolder = Path.Combine(folder.Root, Environment.Is64BitProcess ? "Maestro Emv Poller 64-bit" : "Maestro Emv Poller 32-bit");
            Directory.CreateDirectory(installFolder);
            // The assembly that holds UpdateForm is copied in as the installed exe.
            File.Copy(typeof(UpdateForm).Assembly.Location, Path.Combine(installFolder, "Maestro.CashRegister.App.exe"));
        }

        private void StartServer(string directory)
        {
            Uri url = new Uri(config.DownloadUrl);
            // The directory is quoted so that a path with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("python3", "-m http.server --bind " + url.Host + " " + url.Port + " --directory \"" + directory + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Both streams are redirected and read asynchronously, so the server's request log
            // cannot fill an unread pipe and stall the server.
            start.RedirectStandardError = true;
            server = Process.Start(start);
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();

            // Tries to connect up to 100 times, 100 ms apart, for about ten seconds. The filter
            // lets the 100th SocketException through, which fails the test if the server never
            // listens.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (new TcpClient(url.Host, url.Port))
                        return;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The manifest's entries, as UpdateForm reads them and hands them to its worker.
        /// </summary>
        private List<UpdateInfo> ServedUpdates()
        {
            string error;
            // Fetches the manifest into the temp folder through the overload with an out error. An
            // empty error means the manifest arrived.
            using (DownloadClient client = new DownloadClient(config.DownloadUrl, Path.GetTempPath()))
            {
                List<UpdateInfo> updates = UpdateInfoList.Load(client.DownloadFile(config.DownloadFile, out error)).GetUpdateInfoList();
                Assert.Empty(error);
                // Each entry's DownloadUrl is replaced by the configured one before any download.
                updates.ForEach(u => u.DownloadUrl = config.DownloadUrl);
                return updates;
            }
        }

        /// <summary>
        /// As UpdateForm's worker downloads.
        /// </summary>
        private List<DownloadClientEventArgs> Download(UpdateInfo info)
        {
            List<DownloadClientEventArgs> events = new List<DownloadClientEventArgs>();
            using (DownloadClient client = new DownloadClient(info.FullDownloadPath, config.DownloadPath))
            {
                // Events are collected while DownloadFile runs and read after the client is
                // disposed.
                client.ProcessChanged += (sender, e) => events.Add(e);
                client.DownloadFile(info);
            }
            return events;
        }

        private static string Entry(string name, string latestVersion, string softwareVersion)
        {
            // Info joins the name, version and software version, so each entry's text is distinct.
            // FileSize is 1 and Md5 is empty.
            return "<UpdateInfo><SoftwareName>" + name + "</SoftwareName><LatestVersion>" + latestVersion + "</LatestVersion>"
                + "<PublishedDate>2026-12-01</PublishedDate><DownloadUrl /><FileName>x.cmd</FileName><InstallFolder /><FileSize>1</FileSize><Md5 />"
                + "<Info>" + name + " " + latestVersion + " " + softwareVersion + "</Info><SoftwareVersion>" + softwareVersion + "</SoftwareVersion></UpdateInfo>";
        }
    }
}
