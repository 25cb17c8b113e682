/*
 * Runs MaestroFilePoller end to end. A sale request is a file <id>.req under Tapahtumat that holds
 * an amount in cents, and the answer is <id>.res, whose first line is OK or FAIL. StartPoller
 * builds the configured protocol's terminal through Activator into Configurate.Instance before
 * each poller, so each start gets a new terminal instance with empty batch totals. Handlers on the
 * NotificationMessageService singleton, added in the constructor and removed in Dispose, record
 * tool tips, message boxes and questions; the question handler answers with the answer field.
 * Tests either start the file watcher or hand request files to HandleExistingFile directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Maestro.CashRegister.Configuration;
using Maestro.CashRegister.EventHandler;
using Maestro.CashRegister.Stubs;
using Xunit;

namespace Maestro.CashRegister.App.Tests
{
    /// <summary>
    /// Sales and the tray menu's terminal calls, through the poller as MainWindow's StartPoller
    /// joins it, with handlers on NotificationMessageService as MainWindow has them.
    /// </summary>
    public sealed class MaestroFilePollerTests : IDisposable
    {
        private readonly WorkingFolder folder = new WorkingFolder();
        /// <summary>
        /// Locked because the watcher may handle a sale, and raise its tool tip, on another thread
        /// while the test reads the list.
        /// </summary>
        private readonly List<NotificationMessageEventArgs> toolTips = new List<NotificationMessageEventArgs>();
        private readonly List<NotificationMessageEventArgs> messageBoxes = new List<NotificationMessageEventArgs>();
        private readonly List<NotificationMessageEventArgs> questions = new List<NotificationMessageEventArgs>();
        /// <summary>
        /// The result the question handler passes back. It is false unless a test sets it.
        /// </summary>
        private bool answer;
        private MaestroFilePoller poller;

        public MaestroFilePollerTests()
        {
            NotificationMessageService.Instance.ShowToolTipEvent += ShowToolTip;
            NotificationMessageService.Instance.ShowMessageBoxEvent += ShowMessageBox;
            NotificationMessageService.Instance.ShowQuestionMessageBoxEvent += ShowQuestion;
        }

        public void Dispose()
        {
            // Closed before the folder is deleted, so the watcher and the terminal connection end
            // first.
            if (poller != null)
                poller.CloseConnection();
            NotificationMessageService.Instance.ShowToolTipEvent -= ShowToolTip;
            NotificationMessageService.Instance.ShowMessageBoxEvent -= ShowMessageBox;
            NotificationMessageService.Instance.ShowQuestionMessageBoxEvent -= ShowQuestion;
            folder.Dispose();
        }

        [Fact]
        public void SaleFileWrittenWhileWatching_IsAnsweredWithReceipt()
        {
            poller = StartPoller();
            poller.StartFileWatcher();

            // The terminal formats 1250 cents with the fi-FI culture as "12,50 EUR".
            File.WriteAllText(RequestPath("1001"), "1250" + Environment.NewLine);
            // Waits for the .req file to disappear before reading the .res.
            string[] response = WaitForResponse("1001");

            Assert.Equal("OK", response[0]);
            // The receipt spans lines, so the amount is looked for in the second and third lines
            // together.
            Assert.Contains("12,50 EUR", response[1] + response[2]);
            Assert.False(File.Exists(RequestPath("1001")));
            lock (toolTips)
                Assert.Contains(toolTips, t => t.Icon == NotificationMessageIcon.Info && t.Message.Contains("12,50 EUR"));
        }

        [Fact]
        public void AmountThatIsNotPositiveWholeNumber_IsFailedWithoutReachingTerminal()
        {
            poller = StartPoller();

            // "12,50" is not a whole number and "0" is not positive. Both are answered FAIL, and
            // the request file is still removed.
            Assert.Equal("FAIL", Sell("1002", "12,50")[0]);
            Assert.Equal("FAIL", Sell("1003", "0")[0]);
            Assert.False(File.Exists(RequestPath("1003")));

            poller.GetTransactionBatchReport();
            // The terminal counts every Sale call, so an empty open batch shows that neither
            // amount reached it.
            Assert.Contains("Tapahtumia 0, yhteensä 0,00 EUR", messageBoxes.Last().Message);
        }

        [Fact]
        public void RequestsLeftFromEarlierRun_ArePolledAndAnswered()
        {
            // Created before the poller, so the requests already exist when it starts.
            Directory.CreateDirectory("Tapahtumat");
            File.WriteAllText(RequestPath("2001"), "100");
            File.WriteAllText(RequestPath("2002"), "200");
            poller = StartPoller();

            // Both leftovers are found by polling and handled one by one, without the watcher.
            string[] leftovers = poller.PollTransactionFiles();
            Assert.Equal(2, leftovers.Length);
            foreach (string leftover in leftovers)
                poller.HandleExistingFile(leftover);

            Assert.Equal("OK", File.ReadAllLines(Path.Combine("Tapahtumat", "2001.res"))[0]);
            Assert.Equal("OK", File.ReadAllLines(Path.Combine("Tapahtumat", "2002.res"))[0]);
            Assert.Empty(poller.PollTransactionFiles());
        }

        [Fact]
        public void LastReceipt_ShowsLastSaleInMessageBox()
        {
            poller = StartPoller();
            Sell("3001", "990");

            // Reads the terminal's last receipt, which the 990-cent sale built as 9,90 EUR.
            poller.GetTransactionReceipt();

            Assert.Equal("Viimeisin tapahtuma", messageBoxes.Single().Title);
            Assert.Contains("9,90 EUR", messageBoxes.Single().Message);
        }

        [Fact]
        public void LockBatches_AsksFirstAndClosesOnlyOnYes()
        {
            poller = StartPoller();
            Sell("4001", "500");

            answer = false;
            // Answering no: the question is asked, but no batch is closed and no message box
            // appears.
            poller.SendTransactionBatch();
            Assert.Single(questions);
            Assert.Empty(messageBoxes);

            answer = true;
            // Answering yes closes the batch. One sale of 500 cents gives 1 transaction and 5,00
            // EUR, and the next batch starts empty.
            poller.SendTransactionBatch();
            Assert.Equal(2, questions.Count);
            Assert.Contains("Tapahtumia 1, yhteensä 5,00 EUR", messageBoxes.Single().Message);

            poller.GetTransactionBatchReport();
            Assert.Contains("Tapahtumia 0, yhteensä 0,00 EUR", messageBoxes.Last().Message);
        }

        [Fact]
        public void BatchReport_ShowsOpenBatchWithoutClosingIt()
        {
            poller = StartPoller();
            Sell("5001", "500");
            Sell("5002", "250");

            // Two reports in a row both show 500 + 250 = 750 cents as 7,50 EUR over two
            // transactions. Reporting neither closes the batch nor asks a question.
            poller.GetTransactionBatchReport();
            poller.GetTransactionBatchReport();

            Assert.All(messageBoxes, m => Assert.Contains("Tapahtumia 2, yhteensä 7,50 EUR", m.Message));
            Assert.Empty(questions);
        }

        [Fact]
        public void ConnectionTest_ShowsTerminalAnswerAsToolTip()
        {
            poller = StartPoller();

            // The poller's constructor opened the terminal, which is why the constructor throws
            // when the terminal does not answer. The answer to the test comes back as a tool tip.
            poller.TestConnection();

            Assert.Equal("Yhteys maksupäätteeseen kunnossa", toolTips.Single().Message);
        }

        [Fact]
        public void Close_StopsWatcherAndClosesTerminal()
        {
            poller = StartPoller();
            poller.StartFileWatcher();

            poller.CloseConnection();
            File.WriteAllText(RequestPath("6001"), "100");
            // Gives a still-running watcher a second to act. The file staying unhandled shows that
            // the watcher stopped.
            Thread.Sleep(1000);

            Assert.True(File.Exists(RequestPath("6001")));
            Assert.False(File.Exists(Path.Combine("Tapahtumat", "6001.res")));
            poller.TestConnection();
            // CloseConnection also closed the terminal, so its test reports no connection.
            Assert.Equal("Ei yhteyttä maksupäätteeseen", toolTips.Single().Message);
        }

        [Fact]
        public void TerminalOff_ConstructorThrowsApplicationException_AndNextStartConnects()
        {
            PaymentTerminalStandIn.Answers = false;
            try
            {
                Assert.Throws<ApplicationException>(() => StartPoller());
            }
            finally
            {
                // Answers is static, so it is reset even when the assert fails. This keeps the
                // terminals of later tests answering.
                PaymentTerminalStandIn.Answers = true;
            }

            poller = StartPoller();
            poller.TestConnection();
            Assert.Equal("Yhteys maksupäätteeseen kunnossa", toolTips.Single().Message);
        }

        /// <summary>
        /// As StartPoller: the config's current protocol through Activator into Configurate.Instance.
        /// </summary>
        private static MaestroFilePoller StartPoller()
        {
            ProtocolSection psSection = ProtocolSection.GetConfig();
            foreach (ProtocolElement pElement in psSection.Protocols)
            {
                // If no protocol's name matches Current, Configurate.Instance keeps whatever an
                // earlier test set.
                if (psSection.Current == pElement.Name)
                    Configurate.Instance = (Configurate)Activator.CreateInstance(pElement.AssemblyFile, pElement.TypeName).Unwrap();
            }
            return new MaestroFilePoller();
        }

        private static string RequestPath(string id)
        {
            return Path.Combine("Tapahtumat", id + ".req");
        }

        private string[] Sell(string id, string amount)
        {
            File.WriteAllText(RequestPath(id), amount + Environment.NewLine);
            // The test reads the .res right after this call, so it relies on HandleExistingFile
            // finishing the sale before returning.
            poller.HandleExistingFile(Path.GetFullPath(RequestPath(id)));
            return File.ReadAllLines(Path.Combine("Tapahtumat", id + ".res"));
        }

        private static string[] WaitForResponse(string id)
        {
            // Waits at most 100 × 100 ms, about ten seconds. If the .res is still missing after
            // that, ReadAllLines throws and the test fails.
            for (int i = 0; i < 100 && File.Exists(RequestPath(id)); i++)
                Thread.Sleep(100);
            return File.ReadAllLines(Path.Combine("Tapahtumat", id + ".res"));
        }

        private void ShowToolTip(object sender, NotificationMessageEventArgs e)
        {
            lock (toolTips)
                toolTips.Add(e);
        }

        private void ShowMessageBox(object sender, NotificationMessageEventArgs e)
        {
            messageBoxes.Add(e);
        }

        private void ShowQuestion(object sender, NotificationMessageEventArgs e)
        {
            questions.Add(e);
            // The result is set inside the handler, before the raising call returns to the poller.
            NotificationMessageService.Instance.SetQuestionResult(answer);
        }
    }
}
