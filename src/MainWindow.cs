/*
 * Entry point and tray-icon host for a background poller of transaction files. Main configures
 * telemetry and runs the config migration, then makes sure only one copy from the same executable
 * path runs, offering to kill the other; after that it builds the WPF App, creates the tray
 * context and runs the dispatcher. The context reads the protocol configuration and picks the
 * current protocol. StartPoller then creates the configured type by reflection, optionally checks
 * for updates, resumes leftover transaction files and starts the file watcher. Menu items and
 * notification events then route user actions and poller messages to the poller and to message
 * boxes or balloon tips.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using System.Threading.Tasks;
using System.Diagnostics;

using System.IO;

using Maestro.CashRegister;
using Maestro.CashRegister.Configuration;
using Maestro.CashRegister.EventHandler;

using Maestro.CashRegister.EmvLumoProtocol;
using System.Drawing;

using Hardcodet.Wpf.TaskbarNotification;

using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Maestro.CashRegister.App
{
    /// <summary>
    /// Holds the static entry point, the single-instance check and the update flag; the tray
    /// behaviour lives in the nested context class.
    /// </summary>
    public class MainWindow : Window
    {
        /// <summary>
        /// Set true just before the process exits to install an update. Main builds the App only
        /// while it is false, and each new context resets it.
        /// </summary>
        static bool bUpdateStarted = false;

        /// <summary>
        /// Owns the tray icon, its context menu and, once StartPoller gets that far, the poller;
        /// every menu handler works through these fields.
        /// </summary>
        public class EmvPollerApplicationContext
        {
            private TaskbarIcon tbIcon;
            private System.Windows.Controls.ContextMenu contextMenu;
            private string assembly;
            private string typeName;

            private MaestroFilePoller poller;

            /// <summary>
            /// The fixed items Exit (index 0) and Check updates (index 1) are added first, so items
            /// added later by StartPoller start at index 2.
            /// </summary>
            public EmvPollerApplicationContext()
            {
                try
                {
                    bUpdateStarted = false;

                    tbIcon = new TaskbarIcon();
                    tbIcon.ToolTipText = "Maestro EMV rajapinta";

                    tbIcon.Icon = Cashregister.Maestro_16x16_1;
                    
                    contextMenu = new System.Windows.Controls.ContextMenu();
                    System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
                    menuItem.Header = "Lopetus";
                    menuItem.Click += new RoutedEventHandler(exitItem_click);
                    contextMenu.Items.Add(menuItem);

                    menuItem = new System.Windows.Controls.MenuItem();
                    menuItem.Header = "Tarkista päivitykset";
                    menuItem.Click += new RoutedEventHandler(updateItem_click);
                    contextMenu.Items.Add(menuItem);

                    tbIcon.ContextMenu = contextMenu;
                    tbIcon.Visibility = Visibility.Visible;

                    ProtocolSection psSection = ProtocolSection.GetConfig();
                    string sCurrent = psSection.Current;
                    ProtocolCollection pcProtocols = psSection.Protocols;

                    LogWriter.Instance.maxLogLevel = 1;
                    // StartPoller runs from inside the loop for the element whose name equals
                    // Current. If none matches, no poller starts and the icon keeps only the two
                    // fixed items.
                    foreach (ProtocolElement pElement in pcProtocols)
                    {
                        if (sCurrent == pElement.Name)
                        {
                            assembly = pElement.AssemblyFile;
                            typeName = pElement.TypeName;

                            // Any name other than exactly "Point" selects the EMV Lumo protocol
                            // type.
                            if (sCurrent == "Point")
                                GlobalVariables.ProtocolType = ProtocolTypes.POINT;
                            else
                                GlobalVariables.ProtocolType = ProtocolTypes.EMVLUMO;

                            StartPoller();
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Only failures outside StartPoller reach here, since StartPoller catches its
                    // own exceptions.
                    MessageBox.Show("Ohjelman suorituksessa tapahtui virhe!\nOle hyvä ja toimita alla näkyvä tieto virheestä Maestron ohjelmistotukeen virheen selvittämiseksi.\n\n" + ex.Message + "\n\n"
                        + ex.GetBaseException().ToString() + "\n\n" + ex.StackTrace);
                    LogWriter.Instance.WriteToLog("Ohjelman suorituksessa tapahtui virhe! EmvPollerApplicationContext() - Exception: " + ex.ToString() + ", InnerException: "
                        + ex.GetBaseException().ToString(), LogWriter.LogLevelType.ERROR, true);

                    Telemetry.Instance.TrackException(ex);
                    Telemetry.Instance.Flush();
                }
            }


            /// <summary>
            /// Hides the icon and closes the poller's connection if a poller was created. It then
            /// logs and flushes telemetry before shutting down the WPF application, so queued
            /// telemetry is sent first.
            /// </summary>
            void exitItem_click(object sender, EventArgs e)
            {
                tbIcon.Visibility = Visibility.Hidden;
                if (poller != null)
                    poller.CloseConnection();

                LogWriter.Instance.WriteToLog("Maestro Emv Poller suljettu", LogWriter.LogLevelType.INFO, true);
                Telemetry.Instance.TrackEvent("Polleri suljettu");
                Telemetry.Instance.Flush();
                Application.Current.Shutdown();
            }


            /// <summary>
            /// Any DialogResult from UpdateForm(true) other than OK is treated as an update being
            /// available.
            /// </summary>
            void updateItem_click(object sender, EventArgs e)
            {
                LogWriter.Instance.WriteToLog("Tarkistetaan löytyykö päivityksiä", LogWriter.LogLevelType.INFO, true);
                Maestro.CashRegister.App.Updater.UpdateForm uForm = new Updater.UpdateForm(true);

                // The two-second helper window is created before the result is checked, so it
                // appears in either case.
                TimeSpan timeout = new TimeSpan(0, 0, 2);
                Window closeWin = CreateAutoCloseWindow(timeout);
                if (uForm.DialogResult != System.Windows.Forms.DialogResult.OK)
                {
                    // closeWin is passed as the owner of this notice.
                    MessageBox.Show(closeWin, "Tarkistetaan löytyykö päivityksiä...", "Päivitystarkistus");
                    LogWriter.Instance.WriteToLog("Uusi päivitys löytyi", LogWriter.LogLevelType.INFO, false);
                    // Only a Yes from the update form stops the poller, marks the update as
                    // started and exits. Environment.Exit ends the process at once, so the
                    // telemetry flush must come before it.
                    if (uForm.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                    {
                        if (poller != null)
                            poller.CloseConnection();

                        uForm.Close();
                        MainWindow.bUpdateStarted = true;

                        LogWriter.Instance.WriteToLog("Maestro Emv Poller suljetaan päivityksen asentamiseksi", LogWriter.LogLevelType.INFO, true);
                        Telemetry.Instance.TrackTrace("Päätetty asentaa päivitys manuaalitarkistuksen kautta", SeverityLevel.Information);
                        Telemetry.Instance.Flush();

                        Environment.Exit(0);
                    }
                }
                else
                    LogWriter.Instance.WriteToLog("Ei löytynyt uusia päivityksiä", LogWriter.LogLevelType.INFO, true);
            }


            /// <summary>
            /// Retry handler for the connect item added when StartPoller failed with an
            /// ApplicationException. With the fixed items at indexes 0 and 1, that item is at index
            /// 2 when the failure came before any protocol items were added. It is removed before
            /// StartPoller runs again.
            /// </summary>
            void connection_click(object sender, EventArgs e)
            {
                contextMenu.Items.RemoveAt(2);

                tbIcon.ContextMenu = contextMenu;

                StartPoller();
            }


            /// <summary>
            /// Menu items that call the poller are added only after StartPoller has assigned it, so
            /// poller is set whenever they fire.
            /// </summary>
            void receiptItem_click(object sender, EventArgs e)
            {
                poller.GetTransactionReceipt();
            }

            /// <summary>
            /// Order matters here. The configured type is created first, and the optional update
            /// check may end the process before anything else starts. Configurate.Instance is set
            /// before the poller is built, and leftover files are handled before the watcher
            /// starts. Menu items and notification handlers come last, only on success.
            /// </summary>
            private void StartPoller()
            {
                // Created up front so it can serve either as the first protocol item on success or
                // as the connect item in the ApplicationException handler.
                System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();

                try
                {
                    // Creates the type named in the protocol element from the given assembly name
                    // and unwraps the returned handle; the cast to Configurate happens later,
                    // after the update check.
                    object oType = Activator.CreateInstance(assembly, typeName).Unwrap();

                    UpdateSection updateSection = UpdateSection.GetConfig();

                    // Exact, case-sensitive match on the Finnish word for automatic; any other
                    // value means updates are checked only from the menu.
                    if (updateSection.AutomaticUpdate.Equals("Automaattinen"))
                    {
                        LogWriter.Instance.WriteToLog("Tarkistetaan löytyykö päivityksiä", LogWriter.LogLevelType.DEBUG, false);
                        Maestro.CashRegister.App.Updater.UpdateForm uForm = new Updater.UpdateForm(false);
                        // Same convention as the menu check: a result other than OK means an
                        // update is available. The user is asked first, and then the update form
                        // itself must return Yes.
                        if (uForm.DialogResult != System.Windows.Forms.DialogResult.OK)
                        {
                            LogWriter.Instance.WriteToLog("Uusi päivitys löytyi", LogWriter.LogLevelType.INFO, false);
                            Telemetry.Instance.TrackTrace("Päivitys saatavilla", SeverityLevel.Information);
                            if (MessageBox.Show("Maestron EMV poller -ohjelmaan on uusi päivitys saatavilla!\n\n" + uForm.infoText + "\nPäivitetäänkö nyt?", "Päivitys saatavilla", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                if (uForm.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                                {
                                    // On the first start poller is still null here, since it is
                                    // assigned further down; on a retry it may hold the earlier
                                    // instance.
                                    if (poller != null)
                                        poller.CloseConnection();

                                    uForm.Close();
                                    MainWindow.bUpdateStarted = true;

                                    LogWriter.Instance.WriteToLog("Maestro Emv Poller suljetaan päivityksen asentamiseksi", LogWriter.LogLevelType.INFO, true);
                                    Telemetry.Instance.TrackTrace("Päätetty asentaa päivitys", SeverityLevel.Information);
                                    Telemetry.Instance.Flush();

                                    Environment.Exit(0);
                                }
                            }
                        }
                        else
                            LogWriter.Instance.WriteToLog("Ei löytynyt päivityksiä", LogWriter.LogLevelType.DEBUG, false);
                    }
                    else
                        LogWriter.Instance.WriteToLog("Päivitykset asetettu tarkistettavaksi manuaalisesti", LogWriter.LogLevelType.DEBUG, false);

                    LogWriter.Instance.WriteToLog("StartPoller() - Alku", LogWriter.LogLevelType.DEBUG, false);

                    Configurate.Instance = (Configurate)oType;

                    poller = new MaestroFilePoller();
                    // Returns paths of transaction files left from an earlier run. Each is shown
                    // to the user with its age and handled in order, before the watcher starts.
                    string[] errorFiles = poller.PollTransactionFiles();

                    if (errorFiles.Length > 0)
                    {
                        foreach (string errFile in errorFiles)
                        {
                            // Age is now minus the last write time. A file written 1 day, 2 hours,
                            // 3 minutes and 4 seconds ago is reported as 1, 2, 3 and 4: the
                            // TimeSpan's components, not its totals.
                            DateTime dateTime = System.IO.File.GetLastWriteTime(errFile);
                            TimeSpan diffDateTime = DateTime.Now - dateTime;

                            MessageBox.Show("Jatketaan " + diffDateTime.Days + " päivää " + diffDateTime.Hours + " tuntia " + diffDateTime.Minutes +
                                " minuuttia ja " + diffDateTime.Seconds + " sekuntia sitten muodostunutta myyntitapahtumaa.\n\n" +
                                "Mikäli myyntitapahtumaa ei haluta jatkaa, sen voi peruuttaa avautuvasta maksuikkunasta.",
                                "Maestro EMV poller", MessageBoxButton.OK);
                            LogWriter.Instance.WriteToLog("Otetaan käsittelyyn levyltä löytynyt " + diffDateTime.Days + " päivää " + diffDateTime.Hours + " tuntia " +
                                diffDateTime.Minutes + " minuuttia ja " + diffDateTime.Seconds + " sekuntia vanha tiedosto.", LogWriter.LogLevelType.WARN, false);

                            // Files are handed over one at a time, each only after its modal
                            // notice has been closed.
                            poller.HandleExistingFile(errFile);
                        }
                    }

                    poller.StartFileWatcher();

                    LogWriter.Instance.WriteToLog("StartPoller() - Loppu", LogWriter.LogLevelType.DEBUG, false);

                    // EMV Lumo gets last-transaction, batch-locking and batch-report items; Point
                    // gets last-transaction and connection-test items.
                    if (GlobalVariables.ProtocolType == ProtocolTypes.EMVLUMO)
                    {
                        LogWriter.Instance.WriteToLog("Käynnistetty EmvLumo-rajapinta " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), LogWriter.LogLevelType.INFO, false);
                        menuItem.Header = "Viimeisin tapahtuma";
                        menuItem.Click += new RoutedEventHandler(receiptItem_click);
                        contextMenu.Items.Add(menuItem);

                        menuItem = new System.Windows.Controls.MenuItem();
                        menuItem.Header = "Lukitse erät";
                        menuItem.Click += new RoutedEventHandler(locking_click);
                        contextMenu.Items.Add(menuItem);

                        menuItem = new System.Windows.Controls.MenuItem();
                        menuItem.Header = "Hae eräraportti";
                        menuItem.Click += new RoutedEventHandler(report_click);
                        contextMenu.Items.Add(menuItem);
                    }
                    else if (GlobalVariables.ProtocolType == ProtocolTypes.POINT)
                    {
                        LogWriter.Instance.WriteToLog("Käynnistetty Point-rajapinta " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), LogWriter.LogLevelType.INFO, false);
                        menuItem.Header = "Viimeisin tapahtuma";
                        menuItem.Click += new RoutedEventHandler(receiptItem_click);
                        contextMenu.Items.Add(menuItem);

                        menuItem = new System.Windows.Controls.MenuItem();
                        menuItem.Header = "Yhteystesti";
                        menuItem.Click += new RoutedEventHandler(connectionItem_Click);
                        contextMenu.Items.Add(menuItem);
                    }

                    tbIcon.ToolTipText = "Maestro EMV rajapinta " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // These handlers are attached only after a successful start; from then on,
                    // notification requests are shown through this tray context.
                    NotificationMessageService.Instance.ShowToolTipEvent += new System.EventHandler<NotificationMessageEventArgs>(Instance_ShowToolTipEvent);
                    NotificationMessageService.Instance.ShowMessageBoxEvent += new System.EventHandler<NotificationMessageEventArgs>(Instance_ShowMessageBoxEvent);
                    NotificationMessageService.Instance.ShowQuestionMessageBoxEvent += new System.EventHandler<NotificationMessageEventArgs>(Instance_ShowQuestionMessageBoxEvent);
                }
                catch (ApplicationException ex)
                {
                    tbIcon.ShowBalloonTip("Virhe ohjelmaa käynnistettäessä", ex.GetBaseException().Message + "\n\n" +
                        "Päätelaitteen käynnistyttyä, muodosta valikosta yhteys uudelleen.", BalloonIcon.Error);
                    menuItem.Header = "Muodosta yhteys";
                    menuItem.Click += new RoutedEventHandler(connection_click);
                    contextMenu.Items.Add(menuItem);

                    tbIcon.ToolTipText = "Maestro EMV rajapinta " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " - Ei yhteyttä";

                    LogWriter.Instance.WriteToLog("Ohjelman käynnistyksessä tapahtui virhe! StartPoller() - Exception: " + ex.ToString() + ", InnerException: " + ex.GetBaseException().ToString(), LogWriter.LogLevelType.INFO, false);

                    Telemetry.Instance.TrackException(ex);
                    Telemetry.Instance.Flush();
                }
                catch (Exception ex)
                {
                    tbIcon.ShowBalloonTip("Virhe ohjelmaa käynnistettäessä", ex.GetBaseException().Message + "\n\n" +
                        "Korjaa virhe ja käynnistä ohjelma uudelleen!", BalloonIcon.Error);
                    tbIcon.ToolTipText = "Maestro EMV rajapinta " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " - Virhe ohjelmaa käynnistettäessä";

                    LogWriter.Instance.WriteToLog("Ohjelman käynnistyksessä tapahtui virhe! StartPoller() - Exception: " + ex.ToString() + ", InnerException: " + ex.GetBaseException().ToString(), LogWriter.LogLevelType.ERROR, true);

                    Telemetry.Instance.TrackException(ex);
                    Telemetry.Instance.Flush();
                }

            }


            void connectionItem_Click(object sender, RoutedEventArgs e)
            {
                poller.TestConnection();
            }


            /// <summary>
            /// The answer goes back through SetQuestionResult, and any result other than Yes counts
            /// as false. DefaultDesktopOnly shows the box on the default desktop without an owner
            /// window.
            /// </summary>
            void Instance_ShowQuestionMessageBoxEvent(object sender, NotificationMessageEventArgs e)
            {
                MessageBoxResult result = MessageBox.Show(e.Message, e.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);

                if (result == MessageBoxResult.Yes)
                    NotificationMessageService.Instance.SetQuestionResult(true);
                else
                    NotificationMessageService.Instance.SetQuestionResult(false);
            }


            void locking_click(object sender, EventArgs e)
            {
                poller.SendTransactionBatch();
            }


            void report_click(object sender, EventArgs e)
            {
                poller.GetTransactionBatchReport();
            }


            /// <summary>
            /// e.Icon is cast by value to BalloonIcon, so the notification icon values must keep
            /// matching BalloonIcon's numeric values.
            /// </summary>
            void Instance_ShowToolTipEvent(object sender, NotificationMessageEventArgs e)
            {
                tbIcon.ShowBalloonTip(e.Title, e.Message, (BalloonIcon)e.Icon);
            }


            void Instance_ShowMessageBoxEvent(object sender, NotificationMessageEventArgs e)
            {
                MessageBox.Show(e.Message, e.Title, MessageBoxButton.OK, MessageBoxImage.None);
            }


            static class NativeMethods
            {
                /// <summary>
                /// Direct user32 call used by CreateAutoCloseWindow. SendMessage blocks the calling
                /// thread until the target window has processed the message.
                /// </summary>
                [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
                public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
            }

            private Window CreateAutoCloseWindow(TimeSpan timeout)
            {
                Window win = new Window();
                win.WindowStyle = WindowStyle.None;
                win.WindowState = WindowState.Maximized;
                win.Background = System.Windows.Media.Brushes.Transparent;
                win.AllowsTransparency = true;
                win.ShowInTaskbar = false;
                win.ShowActivated = true;
                win.Topmost = true;

                // The window must be shown before its handle is read, because
                // WindowInteropHelper.Handle is zero until the native window exists.
                win.Show();

                var windowHandle = new System.Windows.Interop.WindowInteropHelper(win).Handle;
                // Only the handle, not the Window object, is captured for the continuation, which
                // runs on a thread-pool thread where WPF objects must not be touched.
                Task.Delay(timeout).ContinueWith(_ => NativeMethods.SendMessage(windowHandle, 0x10, IntPtr.Zero, IntPtr.Zero));

                return win;
            }
        }


        /// <summary>
        /// WPF requires the entry thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            try
            {
                Telemetry.Instance.InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";
                Telemetry.Instance.Context.User.Id = "Tuntematon";
                // A new GUID on each start gives each run its own telemetry session.
                Telemetry.Instance.Context.Session.Id = Guid.NewGuid().ToString();
                Telemetry.Instance.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
                // May be null when no network is available or the host lists no IPv4 address.
                Telemetry.Instance.Context.Location.Ip = LocalIPAddress();

                UpdateSection us = UpdateSection.GetConfig();
                // Type carries the configured software version and Version the assembly version;
                // Component.Version joins both with a space.
                Telemetry.Instance.Context.Properties["Type"] = us.SoftwareVersion;
                Telemetry.Instance.Context.Properties["Version"] = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Telemetry.Instance.Context.Component.Version = us.SoftwareVersion + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // Config migration runs before the single-instance check and before the tray
                // context reads its protocol and update settings.
                new EmvLumoProtocol.ConfigUpdateCheck().CheckConfig();

                // PriorProcess is called again below to get the Id, and once more after the kill
                // to see whether the other process is gone.
                if (MainWindow.PriorProcess() != null)
                {
                    if (MessageBox.Show("Maestro Emv Poller on jo käynnissä!\n\n" +
                                                                "Lopetetaanko jo käynnissä oleva prosessi?", "Maestro EMV rajapinta", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {

                        LogWriter.Instance.WriteToLog("Maestro Emv Poller on jo käynnissä, käynnistäminen ei onnistunut!", LogWriter.LogLevelType.INFO, false);
                        return;
                    }

                    LogWriter.Instance.WriteToLog("Maestro Emv Poller on jo käynnissä, käynnistäminen ei onnistunut!. Yritetään pysäyttää käynnissä oleva polleri.", LogWriter.LogLevelType.INFO, false);

                    // taskkill /F /T forcibly ends the other process and its child processes by
                    // id.
                    ProcessStartInfo psiExit = new ProcessStartInfo("taskkill", "/F /T /PID " + MainWindow.PriorProcess().Id)
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory,
                        RedirectStandardOutput = true, // we need this to hide the console window
                        RedirectStandardError = true   // we need this to hide the console window
                    };
                    Process.Start(psiExit);

                    // Busy wait of about 800 ms to give taskkill time to finish. The stopwatch is
                    // checked every 100000 iterations, and the loop breaks once more than 800 ms
                    // have elapsed; it is not tied to taskkill's completion.
                    Stopwatch sw1 = new Stopwatch();
                    sw1.Start();
                    for (int i = 0; ; i++)
                    {
                        if (i % 100000 == 0)
                        {
                            sw1.Stop();
                            if (sw1.ElapsedMilliseconds > 800)
                            {
                                break;
                            }
                            sw1.Start();
                        }
                    }
                    if (MainWindow.PriorProcess() != null)
                    {
                        MessageBox.Show("Toisen Maestro Emv Poller -prosessin pysäyttäminen ei onnistunut. Ohjelma täytyy pysäyttää Windowsin tehtävienhallinnan kautta.\n\n" +
                                        "Tehtävienhallinnasta mennään Prosessit -välilehdelle, sieltä valitaan Maestro.CashRegister.App.exe ja sen jälkeen Lopeta prosessi.", "Maestro EMV rajapinta");

                        LogWriter.Instance.WriteToLog("Toisen Maestro Emv Poller -prosessin lopettaminen ei onnistunut. Ohjelma lopetetaan.", LogWriter.LogLevelType.INFO, false);
                        return;
                    }
                    LogWriter.Instance.WriteToLog("Toinen Maestro Emv Poller prosessi onnistuneesti lopetettu. Käynnistymistä jatketaan.", LogWriter.LogLevelType.INFO, false);
                }
                else
                {
                    LogWriter.Instance.WriteToLog("Maestro Emv Poller käynnistetty", LogWriter.LogLevelType.INFO, false);
                    Telemetry.Instance.TrackEvent("Polleri käynnistetty");
                }

                // The App is created, its XAML resources are loaded and the tray context is built
                // before Run starts the dispatcher loop, which blocks until
                // Application.Current.Shutdown.
                if (!MainWindow.bUpdateStarted)
                {
                    App app = new App();
                    app.InitializeComponent();
                    new MainWindow.EmvPollerApplicationContext();
                    app.Run();
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show("Ohjelman suorituksessa tapahtui virhe!\nOle hyvä ja toimita alla näkyvä tieto virheestä Maestron ohjelmistotukeen virheen selvittämiseksi.\n\n" + ex.Message + "\n\n"
                    + ex.GetBaseException().ToString() + "\n\n" + ex.StackTrace);
                LogWriter.Instance.WriteToLog("Ohjelman suorituksessa tapahtui virhe! Main() - Exception: " + ex.ToString() + ", InnerException: "
                    + ex.GetBaseException().ToString(), LogWriter.LogLevelType.ERROR, true);

                Telemetry.Instance.TrackException(ex);
                Telemetry.Instance.Flush();
            }
        }


        /// <summary>
        /// Looks for another running process with the same process name and the same executable
        /// path, excluding the current process by id. Returns the first one found, or null.
        /// </summary>
        public static Process PriorProcess()
        {
            Process curr = Process.GetCurrentProcess();
            Process[] procs = Process.GetProcessesByName(curr.ProcessName);
            foreach (Process p in procs)
            {
                if ((p.Id != curr.Id) && (p.MainModule.FileName == curr.MainModule.FileName))
                {

                    return p;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the first IPv4 address in the DNS entry for the local host name. Returns null
        /// when no network is available or no IPv4 address is listed.
        /// </summary>
        public static string LocalIPAddress()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return null;
            }

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress address = host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            return address != null ? address.ToString() : null;
        }
    }
}
