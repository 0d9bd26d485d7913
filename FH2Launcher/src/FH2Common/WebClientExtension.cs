/*
 * Turns WebClient's asynchronous string and file downloads into blocking calls that a
 * BackgroundWorker can abort. Each method subscribes a completion handler that records the error,
 * cancellation or result and signals an AutoResetEvent passed as the user state. The method then
 * polls that event every 100 ms and calls CancelAsync while cancellation is pending. Outcomes come
 * back as Canceled or Success, and other errors are rethrown. Files download to a unique temp path
 * and are moved into place only on success.
 */
using System.Net;
using System.ComponentModel;
using System.Threading;

namespace FH2Common
{
    public enum WebClientAsyncResult
    {
        Canceled,
        Success,
    }

    public static class WebClientExtension
    {
        public static WebClientAsyncResult DownloadString(this WebClient webClient, string uriString, BackgroundWorker worker, ref string result)
        {
            AutoResetEvent ar = new AutoResetEvent(false);

            // If cancellation was requested before the call, no request is made at all.
            if (worker.CancellationPending)
                return WebClientAsyncResult.Canceled;

            // Each call has its own outcome, so downloads that run at the same time keep theirs.
            System.Exception AsyncError = null;
            bool AsyncCancelled = false;
            string asyncResult = null;

            webClient.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs dscEvent)
            {
                // When Error is set the Result can't be read, so the result is copied only if
                // there was no error and no cancellation.
                if (dscEvent.Error != null)
                {
                    AsyncError = dscEvent.Error;
                    AsyncCancelled = false;
                }
                else
                {
                    AsyncCancelled = dscEvent.Cancelled;
                    AsyncError = null;
                    if (!dscEvent.Cancelled)
                        asyncResult = string.Copy(dscEvent.Result);
                }
                ((AutoResetEvent)dscEvent.UserState).Set();
            };
            webClient.DownloadStringAsync(new System.Uri(uriString), ar);

            for (; ; )
            {
                // The loop ends only when the handler signals; after CancelAsync it keeps waiting
                // for that completion.
                if (ar.WaitOne(100))
                    break;
                if (worker.CancellationPending)
                {
                    webClient.CancelAsync();
                }
            }

            if (AsyncError != null)
            {
                // During a requested cancellation an aborted request can surface as a
                // WebException, which is reported as Canceled.
                if (AsyncError is System.Net.WebException && worker.CancellationPending)
                    return WebClientAsyncResult.Canceled;
                throw AsyncError;
            }
            if (AsyncCancelled)
                return WebClientAsyncResult.Canceled;

            // result is assigned only on success, so on Canceled the caller's variable is left
            // unchanged.
            result = asyncResult;
            return WebClientAsyncResult.Success;
        }

        public static WebClientAsyncResult DownloadFile(this WebClient webClient, string uriString, string outFilePath, BackgroundWorker worker)
        {
            AutoResetEvent ar = new AutoResetEvent(false);

            if (worker.CancellationPending)
                return WebClientAsyncResult.Canceled;

            System.Exception AsyncError = null;
            bool AsyncCancelled = false;

            webClient.DownloadFileCompleted += delegate(object sender, System.ComponentModel.AsyncCompletedEventArgs asyncEvent)
            {
                if (asyncEvent.Error != null)
                {
                    AsyncError = asyncEvent.Error;
                    AsyncCancelled = false;
                }
                else
                {
                    AsyncCancelled = asyncEvent.Cancelled;
                    AsyncError = null;
                }
                ((AutoResetEvent)asyncEvent.UserState).Set();
            };
            // The download goes to a separate temp file, so a partial download never replaces
            // outFilePath.
            string tmpPath = PathHelper.GetUniqueTempPath();
            webClient.DownloadFileAsync(new System.Uri(uriString), tmpPath, ar);

            for (; ; )
            {
                if (ar.WaitOne(100))
                    break;
                if (worker.CancellationPending)
                {
                    webClient.CancelAsync();
                }
            }

            if (AsyncError != null)
            {
                // The partial temp file is removed before returning or rethrowing.
                PathHelper.CarefreeDeleteFile(tmpPath);
                if (AsyncError is System.Net.WebException && worker.CancellationPending)
                    return WebClientAsyncResult.Canceled;
                throw AsyncError;
            }
            if (AsyncCancelled)
            {
                PathHelper.CarefreeDeleteFile(tmpPath);
                return WebClientAsyncResult.Canceled;
            }

            PathHelper.MoveFile(tmpPath, outFilePath);
            return WebClientAsyncResult.Success;
        }

    }
}
