/*
 * Download stages; DownloadClient raises only Connecting, WaitingResponse, Receiving, Error and
 * Completed.
 */
namespace Maestro.CashRegister.App.Updater.Download
{
    public enum DownloadClientState
    {
        Idle,
        Connecting,
        Sending,
        WaitingResponse,
        Receiving,
        Error,
        Completed,
        Cancel
    }
}
