using System;

namespace Maestro.CashRegister.App.Updater.Download
{
    public class DownloadClientEventArgs : EventArgs
    {
        public DownloadClientState State { get; set; }
        /// <summary>
        /// The row of the download in the update list.
        /// </summary>
        public int Index { get; set; }
        public long TotalBytes { get; set; }
        public long ProcessedBytes { get; set; }
        public string Elapsed { get; set; }
        public string Error { get; set; }
    }
}
