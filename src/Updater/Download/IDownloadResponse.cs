namespace Maestro.CashRegister.App.Updater.Download
{
    /// <summary>
    /// What DownloadClient needs of a file to download: its name in the download folder, its
    /// size and MD5 from the manifest, and its row in the update list.
    /// </summary>
    public interface IDownloadResponse
    {
        string FileName { get; }
        long FileSize { get; }
        string Md5 { get; }
        int Index { get; }
    }
}
