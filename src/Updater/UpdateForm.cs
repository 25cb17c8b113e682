/*
 * Shows which newer builds of the installed application the download server offers, downloads a
 * chosen one and launches its installer. The constructor reads the update configuration, gets the
 * filtered manifest through UpdatesFromServer and GetManifestList, and adds one list row per
 * update, marking rows whose local file already matches the manifest MD5. A download runs
 * DownloadClient on a worker thread, and its progress events reach client_ProcessChanged, which
 * marshals them to the UI thread through SetStatus and UpdateProgressBar. The Status column text
 * doubles as state: "Ok" means downloaded and turns the buttons to Install, while runThisInstaller
 * and previousState link a finished download to an automatic install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Maestro.CashRegister.App.Update;

namespace Maestro.CashRegister.App.Updater
{
    public class UpdateForm : Form
    {
        /// <summary>
        /// Update settings loaded once in the constructor: download URL and file, local download
        /// folder, install folder and the software version used to filter the manifest.
        /// </summary>
        private Maestro.CashRegister.Configuration.UpdateSection appconfig;
        /// <summary>
        /// Holds only the most recent download thread, which Cancel and Close abort if it is still
        /// running.
        /// </summary>
        private Thread workerThread = null;
        /// <summary>
        /// Set when the user agrees to install right after downloading a checked row. The worker
        /// reads it after the download, and every install attempt or cancel clears it.
        /// </summary>
        private bool runThisInstaller { get; set; } = false;
        /// <summary>
        /// Names of these values are written into the Status column and compared against it later,
        /// so renaming Ok changes which rows count as downloaded.
        /// </summary>
        private enum StatusTypes
        {
            Ok,
            Cancel,
            Error
        }
        private List<UpdateInfo> downloadUpdateInfos = new List<UpdateInfo>();
        /// <summary>
        /// Last download state seen by client_ProcessChanged. It suppresses repeated events, and
        /// the worker reads it after DownloadFile returns to learn whether the download ended in
        /// Completed.
        /// </summary>
        Download.DownloadClientState previousState = Download.DownloadClientState.Idle;
        /// <summary>
        /// Text placed in the first, checkbox column of every row.
        /// </summary>
        private static string CHECK_INSTALL = string.Empty;
        /// <summary>
        /// Accumulates, for every listed update that has extra info, a heading with its version
        /// followed by that info, built in the constructor.
        /// </summary>
        public string infoText = string.Empty;

        /// <summary>
        /// Sub-item positions in a row. They must match the column order in addHeadersToListView
        /// and the order in which addItemToListView adds sub-items.
        /// </summary>
        private enum ListviewIndex
        {
            Download = 0,
            Name = 1,
            Published = 2,
            Version = 3,
            Installed = 4,
            Status = 5,
            Duration = 6
        }

        /// <summary>
        /// NotifyBox decides whether an empty update list is reported to the user. Without it, the
        /// form closes silently with DialogResult OK.
        /// </summary>
        public UpdateForm( bool NotifyBox )
        {
            InitializeComponent();

            try
            {
                appconfig = Maestro.CashRegister.Configuration.UpdateSection.GetConfig();

                toolStripStatusLabel1.Text = string.Empty;
                this.Text = string.Format(Resources.Resource1.UpdateFormTitleDownloadFolder, appconfig.DownloadPath);
                // Network or manifest failures are handled inside UpdatesFromServer, which then
                // returns an empty or partial list, so an unreachable server follows the "latest
                // installed" path below.
                downloadUpdateInfos = UpdatesFromServer(appconfig.SoftwareVersion);

                addHeadersToListView();

                if (downloadUpdateInfos.Count == 0)
                {
                    if (NotifyBox)
                    {
                        // DialogResult and Close are set here, before the form has been shown, so
                        // the caller sees OK and the form does not stay open.
                        if (MessageBox.Show(new System.Windows.Forms.NativeWindow(), Resources.Resource1.UpdateMsgLatestInstalled, Resources.Resource1.UpdateMsgUpdateInfoTitle, MessageBoxButtons.OK) == DialogResult.OK) { this.DialogResult = DialogResult.OK; this.Close(); }
                    }
                    else { DialogResult = DialogResult.OK; this.Close(); }
                }
                else
                {
                    int idx = 0;
                    foreach (UpdateInfo info in downloadUpdateInfos)
                    {
                        // Index has to equal the row position because SetStatus later addresses
                        // listView.Items[index]. Rows are added in this same loop order, so update
                        // n becomes row n.
                        info.Index = idx;
                        string file = Path.Combine(appconfig.DownloadPath, info.FileName);

                        if (System.IO.File.Exists(file))
                        {
                            // A file left over from an earlier run counts as downloaded only when
                            // its MD5 matches the manifest. A stale or partial file gets an empty
                            // Status and must be downloaded again.
                            if (Maestro.CashRegister.App.Updater.Download.DownloadClient.GetFileMD5(file) == info.Md5)
                            {
                                addItemToListView(info, true);
                            }
                            else addItemToListView(info, false);
                        }
                        else addItemToListView(info, false);

                        idx++;

                        // Create a infoText from the updatefile settings
                        if (!string.IsNullOrEmpty(info.Info))
                        {
                            infoText += string.Format("Päivityksen v{0}.{1}.{2} lisätiedot:\n", info.LatestVersion.Major, info.LatestVersion.Minor, info.LatestVersion.Build);
                            infoText += info.Info;
                            infoText += "\n";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup, such as a non-numeric column width resource, is only
                // shown. The form still opens, possibly with partial rows.
                MessageBox.Show(ex.ToString(), Resources.Resource1.ErrorMsgInitTitle);
            }
        }

        private void addHeadersToListView()
        {
            // Column widths are stored as resource strings and parsed, so a non-numeric width
            // throws here.
            listView.Columns.Add(Resources.Resource1.UpdateHeaderInstall, int.Parse(Resources.Resource1.UpdateHeaderInstallW), HorizontalAlignment.Center);
            listView.Columns.Add(Resources.Resource1.UpdateHeaderName, int.Parse(Resources.Resource1.UpdateHeaderNameW), HorizontalAlignment.Left);
            listView.Columns.Add(Resources.Resource1.UpdateHeaderPublished, int.Parse(Resources.Resource1.UpdateHeaderPublishedW), HorizontalAlignment.Left);
            listView.Columns.Add(Resources.Resource1.UpdateHeaderVersion, int.Parse(Resources.Resource1.UpdateHeaderVersionW), HorizontalAlignment.Left);
            listView.Columns.Add(Resources.Resource1.UpdateHeaderInstalled, int.Parse(Resources.Resource1.UpdateHeaderInstalledW), HorizontalAlignment.Left);
            listView.Columns.Add(Resources.Resource1.UpdateHeaderStatus, int.Parse(Resources.Resource1.UpdateHeaderStatusW), HorizontalAlignment.Left);
            listView.Columns.Add(Resources.Resource1.UpdateHeaderDuration, int.Parse(Resources.Resource1.UpdateHeaderDurationW), HorizontalAlignment.Left);
        }

        private void addItemToListView(UpdateInfo obj, bool isdownloaded)
        {
            ListViewItem item = new ListViewItem();
            item.Tag = obj;
            item.Checked = false;
            item.Text = CHECK_INSTALL;
            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, obj.SoftwareName.ToString()));
            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, obj.PublishedDate.ToShortDateString()));

            if (obj.LatestVersion != null)
            {
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, string.Format("v{0}.{1}.{2}", obj.LatestVersion.Major, obj.LatestVersion.Minor, obj.LatestVersion.Build)));
            }
            else
            {
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "v?.?.?"));
            }

            if (obj.InstalledVersion != null)
            {
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, String.Format("v{0}.{1}.{2}", obj.InstalledVersion.Major, obj.InstalledVersion.Minor, obj.InstalledVersion.Build)));
            }
            else
            {
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "v?.?.?"));
            }
            // A downloaded file is recorded by putting "Ok" into the Status cell. The selection
            // and click handlers read this cell rather than any separate flag.
            if (isdownloaded)
            {
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, StatusTypes.Ok.ToString()));
            }
            else
            {
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, string.Empty));
            }

            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, string.Empty));

            listView.Items.Add(item);
        }

        /// <summary>
        /// Chooses the action buttons for the selected row. A row whose Status reads "Ok" offers
        /// Install. Any other row offers Download. With no selection, Download is shown but
        /// disabled and the progress bar and status label are reset.
        /// </summary>
        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (listView.SelectedIndices.Count > 0)
                {
                    if (listView.SelectedItems[0].SubItems[(int)ListviewIndex.Status].Text.Equals(StatusTypes.Ok.ToString()))
                    {
                        btnDownload.Visible = false;
                        btnCancel.Visible = false;
                        btnInstall.Visible = true;
                        btnInstall.Enabled = true;
                    }
                    else
                    {
                        btnInstall.Visible = false;
                        btnCancel.Visible = false;
                        btnDownload.Visible = true;
                        btnDownload.Enabled = true;
                    }
                }
                else
                {
                    progressBar.Value = 0;
                    btnInstall.Visible = false;
                    btnCancel.Visible = false;
                    btnDownload.Visible = true;
                    btnDownload.Enabled = false;
                    toolStripStatusLabel1.Text = string.Empty;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A checked row first asks whether to install once downloading finishes. The download
        /// itself starts only when the row is not already "Ok". The UI is locked before the worker
        /// thread starts so Download cannot be pressed twice.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            try
            {
                if (listView.SelectedIndices.Count > 0)
                {
                    if (listView.SelectedItems[0].Checked)
                    {
                        if (MessageBox.Show(Resources.Resource1.UpdateMsgDownloadConfirm, Resources.Resource1.UpdateMsgInstallConfirmTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            runThisInstaller = true;
                        }
                    }

                    if (!listView.SelectedItems[0].SubItems[(int)ListviewIndex.Status].Text.Equals(StatusTypes.Ok.ToString()))
                    {
                        // The UpdateInfo is passed to the thread through Start's object parameter.
                        // The worker casts it back and ignores anything else.
                        UpdateInfo info = listView.SelectedItems[0].Tag as UpdateInfo;

                        if (info != null)
                        {
                            SetUiLock(true);
                            workerThread = new Thread(worker);
                            workerThread.Name = "DownloadClient";
                            workerThread.Start(info);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Aborting the worker makes it report Cancel for the row and unlock the UI from its
        /// finally block. This handler then leaves Download visible but disabled until the
        /// selection changes.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                if (workerThread != null && workerThread.IsAlive)
                {
                    workerThread.Abort();
                }
                btnInstall.Visible = false;
                btnCancel.Visible = false;
                btnDownload.Visible = true;
                btnDownload.Enabled = false;
                runThisInstaller = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Resources.Resource1.UpdateMsgDownloadCancelled);
            }
        }

        /// <summary>
        /// The designer gives btnInstall DialogResult.Yes, so on a modal form this click ends the
        /// dialog with Yes. Declining the confirmation switches the result to No.
        /// </summary>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            try
            {
                if (listView.SelectedIndices.Count > 0)
                {
                    if (listView.SelectedItems[0].SubItems[(int)ListviewIndex.Status].Text.Equals(StatusTypes.Ok.ToString()))
                    {
                        UpdateInfo info = listView.SelectedItems[0].Tag as UpdateInfo;

                        if (info != null)
                        {
                            string confirmMessage = string.Format(Resources.Resource1.UpdateMsgInstallConfirm, info.FileName);

                            if (MessageBox.Show(confirmMessage, Resources.Resource1.UpdateMsgInstallConfirmTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                startInstaller(info);
                            }
                            else this.DialogResult = DialogResult.No;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Resources.Resource1.ErrorMsgTitle);
            }
        }

        /// <summary>
        /// The form is closed in finally, so it closes even if aborting the worker throws.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                if (workerThread != null && workerThread.IsAlive)
                {
                    workerThread.Abort();
                }
            }
            catch (Exception) { }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It reports Initializing with percent -1, which writes an
        /// empty Status and Duration for the row, then downloads synchronously while events flow to
        /// client_ProcessChanged.
        /// </summary>
        private void worker(object data)
        {
            UpdateInfo info = data as UpdateInfo;

            if (info != null)
            {
                try
                {
                    // The client is created with the update's full download path as its source and
                    // the configured download folder as its target, and disposing it ends the
                    // transfer.
                    using (Download.DownloadClient client = new Download.DownloadClient(info.FullDownloadPath, appconfig.DownloadPath))
                    {
                        SetStatus(Resources.Resource1.DCStateInitializing, -1, string.Empty, string.Empty, info.Index, string.Empty);
                        client.ProcessChanged += new EventHandler<Download.DownloadClientEventArgs>(client_ProcessChanged);
                        client.DownloadFile(info);
                        client.ProcessChanged -= new EventHandler<Download.DownloadClientEventArgs>(client_ProcessChanged);
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    SetStatus(Resources.Resource1.DCStateCancel, -1, StatusTypes.Cancel.ToString(), string.Empty, info.Index, ex.ToString());
                }
                catch (Exception ex)
                {
                    SetStatus(Resources.Resource1.DCStateError, -1, StatusTypes.Error.ToString(), string.Empty, info.Index, ex.ToString());
                }
                finally
                {
                    SetUiLock(false);
                }
                // Installs only when the user asked for it and the last state reported by the
                // client was Completed. An error or cancel leaves the file for a manual install.
                if (runThisInstaller && previousState == Download.DownloadClientState.Completed) { startInstaller(info); }
                runThisInstaller = false;
            }
        }

        /// <summary>
        /// Maps each client state to a status message, a row update and a progress bar change.
        /// Repeats of the same state are dropped, except Receiving, which repeats to carry
        /// progress. Any exception here is swallowed so it cannot break the download.
        /// </summary>
        public void client_ProcessChanged(object sender, Download.DownloadClientEventArgs e)
        {
            try
            {
                if (e == null) throw new ArgumentNullException("e");
                if (e.State == previousState && e.State != Download.DownloadClientState.Receiving)
                {
                    return;
                }

                double percent;
                int index = e.Index;

                if (e.TotalBytes == 0)
                {
                    percent = 0;
                }
                else
                {
                    // Example: 512 of 2048 bytes gives 25.0 percent. A zero total gives 0 instead
                    // of dividing by zero.
                    percent = (double)e.ProcessedBytes / e.TotalBytes * 100;
                }

                switch (e.State)
                {
                    case Download.DownloadClientState.Idle:
                        SetStatus(string.Empty, 0, string.Empty, string.Empty, index, string.Empty);
                        break;
                    case Download.DownloadClientState.Connecting:
                        SetStatus(Resources.Resource1.DCStateConnecting, -1, string.Empty, e.Elapsed, index, string.Empty);
                        // The 200 ms pauses block the thread that raised the event, which
                        // throttles how often the UI is updated.
                        System.Threading.Thread.Sleep(200);
                        break;
                    case Download.DownloadClientState.Sending:
                        SetStatus(Resources.Resource1.DCStateSending + "(" + percent.ToString("N2") + "%)...", percent, string.Empty, e.Elapsed, index, string.Empty);
                        UpdateProgressBar((int)percent);
                        break;
                    case Download.DownloadClientState.WaitingResponse:
                        SetStatus(Resources.Resource1.DCStateWaitingResponse, -1, string.Empty, e.Elapsed, index, string.Empty);
                        System.Threading.Thread.Sleep(200);
                        break;
                    case Download.DownloadClientState.Receiving:
                        SetStatus(Resources.Resource1.DCStateReceiving, percent, string.Empty, e.Elapsed, index, string.Empty);
                        UpdateProgressBar((int)percent);
                        System.Threading.Thread.Sleep(200);
                        break;
                    case Download.DownloadClientState.Error:
                        // Error and Cancel pass the client's error text, which SetStatus shows in
                        // the status label in place of the state message.
                        SetStatus(Resources.Resource1.DCStateError, -1, StatusTypes.Error.ToString(), e.Elapsed, index, e.Error);
                        break;
                    case Download.DownloadClientState.Completed:
                        // Writing "Ok" into Status here is what later makes the row installable.
                        // The value 200 is clamped by ProgressBarUpdate to a full continuous bar.
                        SetStatus(Resources.Resource1.DCStateCompleted, 100, StatusTypes.Ok.ToString(), e.Elapsed, index, string.Empty);
                        UpdateProgressBar(200);
                        break;
                    case Download.DownloadClientState.Cancel:
                        SetStatus(Resources.Resource1.DCStateCancel, -1, StatusTypes.Cancel.ToString(), e.Elapsed, index, e.Error);
                        // A negative value switches the progress bar to marquee style.
                        UpdateProgressBar(-1);
                        break;
                    default:
                        SetStatus(string.Empty, 0, string.Empty, string.Empty, index, string.Empty);
                        break;
                }
                // Stored after handling so the worker can read the final state once DownloadFile
                // returns.
                previousState = e.State;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Updates the status label and one row. Calls from other threads are re-sent synchronously
        /// to the UI thread with Invoke, and the argument checks run on both passes.
        /// </summary>
        private delegate void SetStatusDelegate(string messageText, double percent, string statusText, string durationText, int index, string error);
        private void SetStatus(string messageText, double percent, string statusText, string durationText, int index, string error)
        {
            if (messageText == null) throw new ArgumentNullException("messageText");
            if (statusText == null) throw new ArgumentNullException("statusText");
            if (durationText == null) throw new ArgumentNullException("durationText");

            if (this.InvokeRequired)
            {
                this.Invoke(new SetStatusDelegate(SetStatus), new object[] { messageText, percent, statusText, durationText, index, error });
            }
            else
            {
                // A non-empty error takes precedence over the normal message in the status label.
                if (!string.IsNullOrEmpty(error))
                {
                    toolStripStatusLabel1.Text = error;
                }
                else
                {
                    toolStripStatusLabel1.Text = messageText;
                }

                // A negative percent or a percent of 100 or more writes statusText into Status.
                // Any other value shows the percent instead, such as "37.50%" for 37.5 under an
                // English culture. Duration is written in every case.
                if (percent > 100) percent = 100;
                if (percent < 0)
                {
                    listView.Items[index].SubItems[(int)ListviewIndex.Status].Text = statusText;
                    listView.Items[index].SubItems[(int)ListviewIndex.Duration].Text = durationText;
                }
                else if (percent == 100)
                {
                    listView.Items[index].SubItems[(int)ListviewIndex.Status].Text = statusText;
                    listView.Items[index].SubItems[(int)ListviewIndex.Duration].Text = durationText;
                }
                else
                {
                    listView.Items[index].SubItems[(int)ListviewIndex.Status].Text = percent.ToString("N2") + "%";
                    listView.Items[index].SubItems[(int)ListviewIndex.Duration].Text = durationText;
                }
            }
        }

        private delegate void SetProgressBarCallback(int percentDone);
        /// <summary>
        /// Marshals progress changes to the UI thread when called from the worker.
        /// </summary>
        private void UpdateProgressBar(int percentDone)
        {
            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke(new SetProgressBarCallback(ProgressBarUpdate), new object[] { percentDone });
            }
            else
            {
                ProgressBarUpdate(percentDone);
            }
        }

        /// <summary>
        /// Negative values select marquee style. Values above 100 become a full bar. Anything else
        /// is used directly, which requires the bar's range to include 0 to 100.
        /// </summary>
        private void ProgressBarUpdate(int percentDone)
        {
            if (percentDone < 0)
            {
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            else if (percentDone > 100)
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = 100;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = percentDone;
            }
        }

        /// <summary>
        /// Starts the downloaded installer and exits the application so the installer can replace
        /// its files. If the download folder or the file is missing, nothing is started and the
        /// updater stays open.
        /// </summary>
        private void startInstaller(UpdateInfo obj)
        {
            try
            {
                string installfile = Path.Combine(appconfig.DownloadPath, obj.FileName);

                if (System.IO.Directory.Exists(appconfig.DownloadPath) && System.IO.File.Exists(installfile))
                {
                    using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                    {
                        process.StartInfo.FileName = installfile;
                        process.Start();

                        // The Process is disposed right after Start. That releases only the local
                        // handle and does not stop the installer that has already started.
                        Application.Exit();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Resources.Resource1.ErrorMsgTitle);
            }

            runThisInstaller = false;
        }

        private delegate void SetStatusTextDelegate(string statusText);
        /// <summary>
        /// Writes only the status label, marshalling to the UI thread the same way as the longer
        /// overload.
        /// </summary>
        private void SetStatus(string statusText)
        {
            if (statusText == null) throw new ArgumentNullException("statusText");

            if (this.InvokeRequired)
            {
                this.Invoke(new SetStatusTextDelegate(SetStatus), new object[] { statusText });
            }
            else
            {
                toolStripStatusLabel1.Text = statusText;
            }
        }

        private delegate void SetUiLockDelegate(bool lockControls);
        /// <summary>
        /// Locking hides Download and Install and shows an enabled Cancel during a download.
        /// Unlocking hides Cancel and Install and leaves Download visible but disabled until
        /// listView_SelectedIndexChanged re-enables it.
        /// </summary>
        private void SetUiLock(bool lockControls)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetUiLockDelegate(SetUiLock), new object[] { lockControls });
            }
            else
            {
                if (lockControls)
                {
                    btnDownload.Visible = !lockControls;
                    btnInstall.Visible = !lockControls;
                    btnCancel.Visible = true;
                    btnCancel.Enabled = true;
                }
                else
                {
                    btnInstall.Visible = lockControls;
                    btnCancel.Visible = lockControls;
                    btnDownload.Visible = !lockControls;
                    btnDownload.Enabled = lockControls;
                }
            }
        }

        /// <summary>
        /// Downloads the manifest XML and parses it into UpdateInfo objects. Connectivity is
        /// checked first against the combined URL and file name. Connection or download errors are
        /// only logged, so the method falls back to the list of a new, empty UpdateInfoList.
        /// </summary>
        private List<UpdateInfo> GetManifestList()
        {
            // Get the List from The File Server
            string xml = string.Empty;

            try
            {
                string error = string.Empty;

                // Check if DownloadServerAddress is connected
                if (Maestro.CashRegister.App.Updater.Download.DownloadClient.IsHttpConnected(appconfig.DownloadUrl + appconfig.DownloadFile, out error))
                {
                    error = string.Empty;

                    // Download List from the server
                    using (Maestro.CashRegister.App.Updater.Download.DownloadClient client = new Maestro.CashRegister.App.Updater.Download.DownloadClient(appconfig.DownloadUrl, Path.GetTempPath()))
                    {
                        // The manifest is returned as a string. The client is given the system
                        // temp folder as its target.
                        xml = client.DownloadFile(appconfig.DownloadFile, out error);
                        if (!string.IsNullOrEmpty(error))
                        {
                            LogWriter.Instance.WriteToLog("Virhe ladattaessa päivityslistaa!\n\nTarkista verkkoyhteys sekä palomuurin asetukset!", LogWriter.LogLevelType.Information, false);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        LogWriter.Instance.WriteToLog("Virhe tarkistettaessa päivitystä!\n\nTarkista verkkoyhteys sekä palomuurin asetukset!", LogWriter.LogLevelType.Information, false);
                    }
                }
                if (!string.IsNullOrEmpty(xml))
                {
                    return Maestro.CashRegister.App.Updater.Update.UpdateInfoList.Load(xml).GetUpdateInfoList();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error in UpdateInfoList.Load, becomes a
                // ManifestException. Only the text of the original exception is kept, not the
                // exception itself as an inner exception.
                throw new Maestro.CashRegister.App.Updater.Update.ManifestException(ex.ToString());
            }

            return new Update.UpdateInfoList().GetUpdateInfoList();
        }

        private List<UpdateInfo> UpdatesFromServer(string softwareVersion)
        {
            List<UpdateInfo> updateList = new List<UpdateInfo>();
            try
            {
                Version installedVersion = null;
                string installedFile = string.Empty;

                foreach (UpdateInfo obj in GetManifestList())
                {
                    if (obj.SoftwareName == (Environment.Is64BitProcess ? "Maestro Emv Poller 64 bit" : "Maestro Emv Poller 32 bit") && obj.SoftwareVersion == softwareVersion)
                    {
                        // Hae asennussijainti ja versio
                        installedFile = appconfig.InstallPath;
                        // InstallPath is joined by plain concatenation, so it must end with a path
                        // separator for the resulting executable path to be valid.
                        installedFile += Environment.Is64BitProcess ? @"Maestro Emv Poller 64-bit\" : @"Maestro Emv Poller 32-bit\";
                        installedFile += "Maestro.CashRegister.App.exe";
                        installedVersion = UpdateForm.GetApplicationVersionFromExePath(installedFile);

                        if (installedVersion != null && !string.IsNullOrEmpty(installedFile))
                        {
                            obj.InstalledVersion = installedVersion;
                            obj.InstalledPath = installedFile;

                            if (installedVersion < obj.LatestVersion)
                            {
                                obj.DownloadUrl = appconfig.DownloadUrl;
                                updateList.Add(obj);
                            }
                        }
                    }

                    // jatka seuraavalla
                    installedFile = string.Empty;
                    installedVersion = null;
                }
            }
            catch (Update.ManifestException ex)
            {
                MessageBox.Show(ex.ToString(), Resources.Resource1.UpdateMsgManifestErrorTitle);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Resources.Resource1.UpdateMsgUpdateInfoTitle);
            }
            return updateList;
        }

        /// <summary>
        /// ReflectionOnlyLoadFrom reads the assembly version from the file's metadata without
        /// running its code. A file that is not a .NET assembly throws instead of returning null.
        /// </summary>
        public static Version GetApplicationVersionFromExePath(string path)
        {
            // returns null if the version could not be determined
            if (System.IO.File.Exists(path))
            {
                return System.Reflection.Assembly.ReflectionOnlyLoadFrom(path).GetName().Version;
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The list uses check boxes with single selection, which is why the
        /// handlers read only SelectedItems[0]. btnInstall carries DialogResult.Yes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateForm));
            this.grpDowload = new System.Windows.Forms.GroupBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnInstall = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.listView = new System.Windows.Forms.ListView();
            this.btnDownload = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.grpDowload.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpDowload
            // 
            resources.ApplyResources(this.grpDowload, "grpDowload");
            this.grpDowload.Controls.Add(this.btnClose);
            this.grpDowload.Controls.Add(this.btnInstall);
            this.grpDowload.Controls.Add(this.progressBar);
            this.grpDowload.Controls.Add(this.listView);
            this.grpDowload.Controls.Add(this.btnDownload);
            this.grpDowload.Controls.Add(this.btnCancel);
            this.grpDowload.Name = "grpDowload";
            this.grpDowload.TabStop = false;
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnInstall
            // 
            resources.ApplyResources(this.btnInstall, "btnInstall");
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // listView
            // 
            resources.ApplyResources(this.listView, "listView");
            this.listView.CheckBoxes = true;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            // 
            // btnDownload
            // 
            resources.ApplyResources(this.btnDownload, "btnDownload");
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // UpdateForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.grpDowload);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "UpdateForm";
            this.grpDowload.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox grpDowload;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Button btnClose;
        /// <summary>
        /// Designer component container that Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
