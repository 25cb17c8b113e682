using System;
using System.Globalization;
using System.IO;
using System.Threading;

using Maestro.CashRegister.Configuration;

namespace Maestro.CashRegister.EventHandler
{
    /// <summary>
    /// Runs the cash register's sale files on the terminal. The register writes one sale per file
    /// &lt;id&gt;.req into MaestroFilePath, its first line the amount in cents; the answer goes into
    /// &lt;id&gt;.res beside it, its first line OK or FAIL, then the receipt or the reason, and the
    /// request is removed. Talks to the terminal only through Configurate.Instance and to the user
    /// only through NotificationMessageService.
    /// </summary>
    public class MaestroFilePoller
    {
        private const string RequestExtension = ".req";
        private const string RequestPattern = "*" + RequestExtension;
        private const string ResponseExtension = ".res";

        private readonly string folder;
        private readonly object saleLock = new object();
        private FileSystemWatcher watcher;

        /// <summary>
        /// Throws ApplicationException when the terminal does not answer.
        /// </summary>
        public MaestroFilePoller()
        {
            folder = EventHandlerSection.GetConfig().MaestroFilePath;
            Directory.CreateDirectory(folder);
            Configurate.Instance.OpenConnection();
        }

        /// <summary>
        /// The requests already waiting, left from an earlier run.
        /// </summary>
        public string[] PollTransactionFiles()
        {
            return Directory.GetFiles(folder, RequestPattern);
        }

        /// <summary>
        /// Runs one request on the terminal, writes its answer, removes the request and shows a
        /// tooltip; one sale at a time.
        /// </summary>
        public void HandleExistingFile(string path)
        {
            lock (saleLock)
            {
                try
                {
                    string amountLine = ReadFirstLine(path);
                    long amount;
                    string text;
                    bool approved;

                    if (long.TryParse(amountLine, NumberStyles.None, CultureInfo.InvariantCulture, out amount) && amount > 0)
                        approved = Configurate.Instance.Sale(amount, out text);
                    else
                    {
                        approved = false;
                        text = "Virheellinen summa: " + amountLine;
                    }

                    File.WriteAllText(Path.ChangeExtension(path, ResponseExtension), (approved ? "OK" : "FAIL") + Environment.NewLine + text);
                    File.Delete(path);

                    LogWriter.Instance.WriteToLog("Myyntitapahtuma " + Path.GetFileName(path) + ": " + (approved ? "OK" : "FAIL"), LogWriter.LogLevelType.INFO, false);
                    if (approved)
                        NotificationMessageService.Instance.ShowToolTip(NotificationMessageIcon.Info, "Maksu hyväksytty", text);
                    else
                        NotificationMessageService.Instance.ShowToolTip(NotificationMessageIcon.Warning, "Maksu hylätty", text);
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog("Myyntitapahtuman " + path + " käsittely epäonnistui! Poikkeus: " + ex.ToString(), LogWriter.LogLevelType.ERROR, true);
                    NotificationMessageService.Instance.ShowToolTip(NotificationMessageIcon.Error, "Virhe myyntitapahtumassa", ex.Message);
                }
            }
        }

        /// <summary>
        /// Handles each new request, written or renamed into place, as HandleExistingFile does.
        /// </summary>
        public void StartFileWatcher()
        {
            watcher = new FileSystemWatcher(folder, RequestPattern);
            watcher.Created += (sender, e) => HandleExistingFile(e.FullPath);
            watcher.Renamed += (sender, e) =>
            {
                if (Path.GetExtension(e.FullPath) == RequestExtension)
                    HandleExistingFile(e.FullPath);
            };
            watcher.EnableRaisingEvents = true;
        }

        public void CloseConnection()
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
                watcher = null;
            }
            Configurate.Instance.CloseConnection();
        }

        public void GetTransactionReceipt()
        {
            NotificationMessageService.Instance.ShowMessageBox(NotificationMessageIcon.Info, "Viimeisin tapahtuma", Configurate.Instance.GetLastReceipt());
        }

        /// <summary>
        /// Asks first; closes the batch and shows its totals only on yes.
        /// </summary>
        public void SendTransactionBatch()
        {
            if (NotificationMessageService.Instance.ShowQuestionMessageBox("Lukitse erät", "Lukitaanko avoimet erät?"))
                NotificationMessageService.Instance.ShowMessageBox(NotificationMessageIcon.Info, "Erät lukittu", Configurate.Instance.CloseBatch());
        }

        public void GetTransactionBatchReport()
        {
            NotificationMessageService.Instance.ShowMessageBox(NotificationMessageIcon.Info, "Eräraportti", Configurate.Instance.GetBatchReport());
        }

        public void TestConnection()
        {
            NotificationMessageService.Instance.ShowToolTip(NotificationMessageIcon.Info, "Yhteystesti", Configurate.Instance.TestConnection());
        }

        /// <summary>
        /// The register may still be writing a new file: it is read once nobody else has it open.
        /// </summary>
        private static string ReadFirstLine(string path)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None)))
                        return (reader.ReadLine() ?? string.Empty).Trim();
                }
                catch (IOException) when (attempt < 50 && File.Exists(path))
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
