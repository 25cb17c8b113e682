/*
 * Fetches update data over one WebClient using UTF-8: IsHttpConnected checks a URL with a HEAD
 * request, the string DownloadFile reads url plus a file name as text, and the response
 * DownloadFile streams url into the folder. The streaming download reports each stage through
 * ProcessChanged, built by OnProcessChanged from the response's index, byte counts and the elapsed
 * time as hh:mm:ss, then checks the saved file's MD5 against the manifest. WebExceptions come back
 * as an error text or an Error event rather than being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Maestro.CashRegister.App.Updater.Download
{
    /// <summary>
    /// Downloads from the update server: the manifest as text, an update file into the download
    /// folder with progress.
    /// </summary>
    public class DownloadClient : IDisposable
    {
        private const int BufferSize = 8192;

        private readonly string url;
        private readonly string folder;
        /// <summary>
        /// WebClient does not allow overlapping requests, so calls on one instance must not
        /// overlap; Dispose releases it.
        /// </summary>
        private readonly WebClient webClient = new WebClient();

        public event EventHandler<DownloadClientEventArgs> ProcessChanged;

        public DownloadClient(string url, string folder)
        {
            this.url = url;
            this.folder = folder;
            webClient.Encoding = Encoding.UTF8;
        }

        public static bool IsHttpConnected(string url, out string error)
        {
            error = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                // Any response counts as connected; an error status raises WebException, which
                // becomes false with its message.
                using (request.GetResponse())
                    return true;
            }
            catch (WebException ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the text of url + fileName, or an empty text with the error.
        /// </summary>
        public string DownloadFile(string fileName, out string error)
        {
            error = string.Empty;
            try
            {
                return webClient.DownloadString(url + fileName);
            }
            catch (WebException ex)
            {
                error = ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves the file at url into the folder as response.FileName, raising ProcessChanged as
        /// it goes (Receiving once a whole percent); Completed when its MD5 is the manifest's, else
        /// Error.
        /// </summary>
        public void DownloadFile(IDownloadResponse response)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string path = Path.Combine(folder, response.FileName);
            long processed = 0;
            // Starts from the manifest's size and is replaced by Content-Length when the server
            // sends one.
            long total = response.FileSize;

            try
            {
                OnProcessChanged(DownloadClientState.Connecting, response, total, processed, watch, string.Empty);
                Directory.CreateDirectory(folder);
                // Downloads from url itself, not url plus the file name; the file name only names
                // the saved copy.
                using (Stream input = webClient.OpenRead(url))
                using (FileStream output = File.Create(path))
                {
                    OnProcessChanged(DownloadClientState.WaitingResponse, response, total, processed, watch, string.Empty);
                    long length;
                    // ResponseHeaders is filled once OpenRead returns, so the size is read only
                    // after the stream opens.
                    if (long.TryParse(webClient.ResponseHeaders[HttpResponseHeader.ContentLength], out length))
                        total = length;

                    byte[] buffer = new byte[BufferSize];
                    int read;
                    long reportedPercent = -1;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        processed += read;
                        // Once a whole percent: UpdateForm pauses on each Receiving to show it.
                        long percent = total > 0 ? processed * 100 / total : 0;
                        // With total 200000 bytes and full 8192-byte reads, percent goes 4, 8, 12
                        // and so on, so each read raises an event; with a much larger file many
                        // reads share a percent and only the first raises. When total is 0,
                        // percent stays 0, so only the first read raises Receiving.
                        if (percent != reportedPercent)
                            OnProcessChanged(DownloadClientState.Receiving, response, total, processed, watch, string.Empty);
                        reportedPercent = percent;
                    }
                }
            }
            catch (WebException ex)
            {
                OnProcessChanged(DownloadClientState.Error, response, total, processed, watch, ex.Message);
                return;
            }

            // The hash is checked only after the streams close, so the file on disk is complete; a
            // mismatch leaves the file in place and reports Error.
            if (string.Equals(GetFileMD5(path), response.Md5, StringComparison.OrdinalIgnoreCase))
                OnProcessChanged(DownloadClientState.Completed, response, total, processed, watch, string.Empty);
            else
                OnProcessChanged(DownloadClientState.Error, response, total, processed, watch, "MD5-tarkiste ei täsmää: " + response.FileName);
        }

        /// <summary>
        /// The file's MD5 as lowercase hex, the form of the manifest's Md5.
        /// </summary>
        public static string GetFileMD5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
        }

        public void Dispose()
        {
            webClient.Dispose();
        }

        private void OnProcessChanged(DownloadClientState state, IDownloadResponse response, long total, long processed, Stopwatch watch, string error)
        {
            EventHandler<DownloadClientEventArgs> handler = ProcessChanged;
            if (handler != null)
                handler(this, new DownloadClientEventArgs { State = state, Index = response.Index, TotalBytes = total, ProcessedBytes = processed, Elapsed = watch.Elapsed.ToString(@"hh\:mm\:ss"), Error = error });
        }
    }
}
