/*
 * Runs a hosted background service that takes download requests through an unbounded channel and
 * works them off with a fixed number of parallel worker loops. Callers queue work with
 * QueueDownloadAsync, which rejects ids already waiting and marks the record Queued, and each
 * worker in ProcessDownloads pulls the next item via GetNextAsync and runs PerformDownload. Three
 * shared id structures link the paths: currentDownloadIds holds ids waiting in the channel,
 * cancelDownloadIds holds ids to drop when they are dequeued, and inProgress maps running ids to
 * the token source used to stop them. CancelDownload uses inProgress for a running download and
 * otherwise falls back to UnqueueDownload. Every status change is saved through an IDataService
 * taken from a fresh DI scope, and SetRetry decides between another attempt and final failure.
 */
namespace PelroLor.Downloader.Service.ConnectionServices
{
    using PelroLor.Downloader.Data.Models;
    using PelroLor.Downloader.Service.Authentication;
    using PelroLor.Downloader.Service.ConnectionProviders;
    using PelroLor.Downloader.Service.Extensions;
    using PelroLor.Downloader.Service.Helpers;
    using PelroLor.Downloader.Service.Utilities;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using ServiceDefinitions;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Channels;
    using System.Threading.Tasks;

    public class DownloadManager : BackgroundService
    {
        #region Data members

        private readonly ILogger<DownloadManager> logger;
        private readonly LicenseService licenseService;
        /// <summary>
        /// Holds only downloads past the license check inside PerformDownload; CancelDownload
        /// cancels through it, and an id that is absent makes CancelDownload go down the unqueue
        /// path instead.
        /// </summary>
        private ConcurrentDictionary<int, CancellationTokenSource> inProgress;
        private UpdateSubscriptionService<DownloadOp> updateService;
        /// <summary>
        /// Created unbounded in the constructor, so writers never wait for free space and the only
        /// waiting is done by readers in GetNextAsync.
        /// </summary>
        private readonly Channel<DownloadFile> downloadQueue;
        private readonly IServiceScopeFactory scopeFactory;
        /// <summary>
        /// Ids that were written to the channel and not yet taken out; AddAsync uses it to refuse
        /// duplicates and UnqueueDownload uses it to tell whether an item is still waiting.
        /// </summary>
        private SynchronizedCollection<int> currentDownloadIds = new SynchronizedCollection<int>();
        /// <summary>
        /// Ids that were cancelled while still in the channel; the channel cannot remove an item,
        /// so GetNextAsync discards these when it reads them.
        /// </summary>
        private SynchronizedCollection<int> cancelDownloadIds = new SynchronizedCollection<int>();

        #endregion Data members

        #region Construction

        public DownloadManager(ILogger<DownloadManager> logger, UpdateSubscriptionService<DownloadOp> updateService,
            IServiceScopeFactory scopeFactory, LicenseService licenseService)
        {
            this.logger = logger;
            this.scopeFactory = scopeFactory;
            inProgress = new ConcurrentDictionary<int, CancellationTokenSource>();
            this.updateService = updateService;
            this.licenseService = licenseService;
            this.downloadQueue = Channel.CreateUnbounded<DownloadFile>();
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// Starts one worker loop per MaxConcurrentDownloads and then returns after the credential
        /// and license steps, leaving the workers running on the given token; with a setting of 0
        /// no download is ever taken from the queue.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation($"PelroLor.Downloader.Service starting, v{SettingsHelper.GetVersionString()}");

            // The scope is disposed when this method returns; the workers do not use it and create
            // their own scopes for each download.
            using var scope = scopeFactory.CreateScope();
            var settings = scope.Get<IOptionsSnapshot<DownloaderSettings>>();

            logger.LogInformation($"Beginning download queue processing, {settings.Value.MaxConcurrentDownloads} concurrent downloads allowed.");

            for (int i = 0; i < settings.Value.MaxConcurrentDownloads; i++)
            {
                Task.Run(async () => { await ProcessDownloads(cancellationToken); }, cancellationToken);
            }

            var connectionToken = Security.GetData();

            if (connectionToken != null)
            {
                var credentialStore = scope.Get<ICredentialStore>();
                await credentialStore.StoreSystemCredentials(connectionToken);
            }

            // A failed license check here is only logged, so startup continues; PerformDownload
            // checks the license again before every download.
            try
            {
                await this.licenseService.IsLicensed();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"{nameof(ExecuteAsync)}: startup license check failed.");
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Stopping download queue processing.");

            await base.StopAsync(cancellationToken);
        }

        public async Task QueueDownloadAsync(DownloadFile download)
        {
            await AddAsync(download);
        }

        /// <summary>
        /// Sets the record to WillRetry with a zero retry count and saves it; the download is not
        /// written to the channel here.
        /// </summary>
        public async Task ResetDownloadAsync(DownloadFile download)
        {
            download.StatusCode = DownloadStatusCode.WillRetry;
            download.NumberOfRetries = 0;

            download.RelatedLogs.Add(new ConnectionLogMessage(download.DownloadConnectionId)
                .GetDownloadManualRetryMessage(download));

            using var scope = scopeFactory.CreateScope();
            var dataService = scope.Get<IDataService>();
            await dataService.UpdateDownloadFileAsync(download);
        }

        public async Task IgnoreDownloadAsync(DownloadFile download)
        {
            download.StatusCode = DownloadStatusCode.Ignore;

            download.RelatedLogs.Add(new ConnectionLogMessage(download.DownloadConnectionId)
                .GetDownloadIgnoreMessage(download));

            using var scope = scopeFactory.CreateScope();
            var dataService = scope.Get<IDataService>();
            await dataService.UpdateDownloadFileAsync(download);
        }

        /// <summary>
        /// A running download is stopped by cancelling its token source, which PerformDownload
        /// handles as a failed attempt through SetRetry; otherwise the request goes to
        /// UnqueueDownload, and in both paths any exception is logged and rethrown.
        /// </summary>
        public async Task CancelDownload(DownloadFile download)
        {
            const string methodName = nameof(CancelDownload);

            if (inProgress.TryGetValue(download.Id, out var cancelSource))
            {
                try
                {
                    cancelSource.Cancel();
                    logger.LogDebug($"{methodName}: Canceled download {download.Id}.");
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"{methodName}: Failed to cancel download {download.Id}.");
                    throw;
                }
            }
            else
            {
                try
                {
                    logger.LogDebug($"{methodName}: download {download.Id} is not currently in progress.");
                    await UnqueueDownload(download);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"{methodName}: Failed to cancel download {download.Id}.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Does nothing when the filename is blank or the file is gone; otherwise it deletes the
        /// file, logs the reason and clears LocalFilename, but the change is not saved here.
        /// </summary>
        public void RemoveFile(DownloadFile download, string reason)
        {
            if (!string.IsNullOrWhiteSpace(download.LocalFilename) && File.Exists(download.LocalFilename))
            {
                File.Delete(download.LocalFilename);

                download.RelatedLogs.Add(new ConnectionLogMessage(download.DownloadConnectionId)
                    .GetDownloadFileDeletedMessage(download, download.LocalFilename, reason));

                download.LocalFilename = null;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Loops until the service token is cancelled; an error from PerformDownload is logged and
        /// the loop goes on, while cancellation while waiting in GetNextAsync throws out of the
        /// loop and ends this worker.
        /// </summary>
        private async Task ProcessDownloads(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var download = await GetNextAsync(cancellationToken);

                try
                {
                    await PerformDownload(download, cancellationToken);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "ProcessDownloads: error downloading [" + download.DownloadId + "]");
                }
            }
        }

        /// <summary>
        /// A download goes Wait when unlicensed, or InProgress and then Complete, WillRetry or
        /// Failed, and the record is saved at each of these points.
        /// </summary>
        private async Task PerformDownload(DownloadFile download, CancellationToken cancellationToken)
        {
            void progressHandler(int pctComplete)
            {
                ReportDownloadProgress(download, pctComplete);
            }

            // One scope per download, so the data service, provider and settings live only for
            // this attempt.
            using var scope = scopeFactory.CreateScope();

            var provider = scope.Get<ProviderFactory>().GetProvider(download.Connection.ProviderType);
            // This source, not the service token, is passed to the provider, so stopping the
            // service does not interrupt a transfer already under way; only CancelDownload does.
            var cancelTokenSource = new CancellationTokenSource();
            FileStream targetFile = null;
            IDataService dataService = scope.Get<IDataService>();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Unlicensed (evaluation mode), or when the check fails, nothing is downloaded
                bool licensed = false;
                try
                {
                    licensed = await licenseService.IsLicensed();
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"{nameof(PerformDownload)}: license check failed.");
                }

                if (!licensed)
                {
                    logger.LogWarning($"{nameof(PerformDownload)}: download {download.FileUrl} not started, the service is not licensed (evaluation mode).");
                    download.StatusCode = DownloadStatusCode.Wait;
                    await dataService.UpdateDownloadFileAsync(download);
                    return;
                }

                // Registered only after the license check; a cancel arriving before this point
                // finds no entry and goes to UnqueueDownload, which only acts on a Queued status.
                inProgress.TryAdd(download.Id, cancelTokenSource);

                download.StatusCode = DownloadStatusCode.InProgress;

                download.Progress = 0;

                // Update database to indicate download has started
                await dataService.UpdateDownloadFileAsync(download);

                try
                {
                    targetFile = CreateTargetFile(download);

                    await provider.DownloadFileAsync(download, targetFile, new Progress<int>(progressHandler), cancelTokenSource.Token);
                    // A provider returns without an error when cancelled before it starts
                    cancelTokenSource.Token.ThrowIfCancellationRequested();

                    download.LocalFilename = targetFile.Name;
                    download.StatusCode = DownloadStatusCode.Complete;
                    download.RelatedLogs.Add(new ConnectionLogMessage(download.DownloadConnectionId)
                        .GetDownloadSuccessMessage(download));
                }
                catch (Exception ex)
                {
                    // A cancelled token means the failure came from CancelDownload, so the cancel
                    // messages are logged and no notification is sent; any other error logs the
                    // inner exception when there is one and sends a notification once retries run
                    // out.
                    if (cancelTokenSource.IsCancellationRequested)
                    {
                        SetRetry(download, scope, new ConnectionLogMessage(download.DownloadConnectionId)
                                     .GetCancelRetryMessage(download),
                                 new ConnectionLogMessage(download.DownloadConnectionId)
                                     .GetCancelFailMessage(download));
                    }
                    else
                    {
                        var retry = new ConnectionLogMessage(download.DownloadConnectionId)
                                .GetDownloadFailRetryMessage(download, ex.InnerException ?? ex);

                        var failed = new ConnectionLogMessage(download.DownloadConnectionId)
                                .GetDownloadFailedMessage(download, ex.InnerException ?? ex);

                        SetRetry(download, scope, retry, failed, true);
                    }
                }
                finally
                {
                    // The stream was opened with FileShare.None, so it has to be flushed and
                    // closed before File.Delete can remove an incomplete file.
                    if (targetFile != null)
                    {
                        await targetFile.FlushAsync();
                        targetFile.Close();
                        // A failed download leaves no partial file
                        if (download.StatusCode != DownloadStatusCode.Complete)
                        {
                            File.Delete(targetFile.Name);
                        }
                    }
                }

                await dataService.UpdateDownloadFileAsync(download);
            }
            finally
            {
                // Runs on every exit, including the unlicensed return, so the id never stays in
                // inProgress and later cancels for it take the unqueue path.
                inProgress.TryRemove(download.Id, out var removed);
                cancelTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Returns true when another attempt is allowed. With MaximumRetries 3 and NumberOfRetries
        /// 0 it logs attempt 1/4, sets WillRetry and raises the count to 1; at count 3 it logs
        /// attempt 4/4, sets Failed and returns false. The record is only changed in memory, and
        /// the caller saves it.
        /// </summary>
        private bool SetRetry(DownloadFile download, IServiceScope scope, DownloadLog retryMessage,
            DownloadLog failMessage, bool sendNotification = false)
        {
            var settings = scope.Get<IOptionsSnapshot<DownloaderSettings>>();

            logger.LogWarning($"Download {download.FileUrl} attempt {download.NumberOfRetries + 1}/{settings.Value.MaximumRetries + 1} failed.");

            if (download.NumberOfRetries < settings.Value.MaximumRetries)
            {
                download.StatusCode = DownloadStatusCode.WillRetry;
                download.NumberOfRetries++;
                download.RelatedLogs.Add(retryMessage);

                return true;
            }

            download.StatusCode = DownloadStatusCode.Failed;
            download.RelatedLogs.Add(failMessage);

            if (sendNotification)
            {
                var notificationService = scope.Get<INotificationService>();
                notificationService.Send(NotificationMessage.DownloadFailedRetriesExceeded(download));
            }

            return false;
        }

        /// <summary>
        /// Called through the Progress&lt;int&gt; passed to the provider; it sets the percentage on
        /// the shared DownloadFile and pushes it to subscribers without saving it to the database.
        /// </summary>
        private void ReportDownloadProgress(DownloadFile download, int pctComplete)
        {
            download.Progress = pctComplete;
            updateService.UpdateDownload(download);
        }

        /// <summary>
        /// Throws when the connection has no download path or the folder is missing, and
        /// PerformDownload turns this into a normal failed attempt through SetRetry.
        /// </summary>
        private FileStream CreateTargetFile(DownloadFile download)
        {
            //Before first download we will need to set the download location
            if (String.IsNullOrWhiteSpace(download.Connection.DownloadPath))
            {
                throw new Exception("Download path for Connection " + download.Connection.Name + " not set");
            }

            if (!Directory.Exists(download.Connection.DownloadPath))
            {
                throw new Exception("Download path " + download.Connection.DownloadPath + " does not exist");
            }

            //Create the full path
            var fullDownloadFile = Path.Combine(download.Connection.DownloadPath, download.FriendlyName);

            // With OverwriteFiles set, FileMode.Create below truncates any existing file of the
            // same name. Otherwise, when report.pdf exists, report_2.pdf, report_3.pdf and so on
            // are tried; building the report_1000.pdf name raises index to 1001 and throws before
            // that name is checked.
            if (!download.Connection.OverwriteFiles)
            {
                // Try up to 1000 alternatives, until we find one that doesn't exist
                int index = 2;
                while (File.Exists(fullDownloadFile))
                {
                    fullDownloadFile = Path.Combine(download.Connection.DownloadPath,
                                                    $"{Path.GetFileNameWithoutExtension(download.FriendlyName)}_{index}{Path.GetExtension(download.FriendlyName)}");
                    index++;
                    if (index > 1000)
                    {
                        throw new Exception("Unable to get unique filename after 1000 attempts, aborting [" + fullDownloadFile + "]");
                    }
                }
            }
            // FileShare.None keeps other readers and writers off the file until PerformDownload
            // closes it.
            return new FileStream(fullDownloadFile, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        #endregion Private methods

        #region Queue processing

        /// <summary>
        /// Add a download to the queue for downloading.
        /// </summary>
        /// <param name="download">The report to download.</param>
        private async ValueTask AddAsync(DownloadFile download)
        {
            const string methodName = nameof(AddAsync);

            if (download == null)
            {
                logger.LogDebug($"{methodName}: download argument is null.");
                throw new ArgumentNullException(nameof(download));
            }

            // Only ids still waiting in the channel count, so a download that a worker has already
            // taken can be queued again even while it is running.
            if (currentDownloadIds.Contains(download.Id))
            {
                logger.LogDebug($"{methodName}: download {download.Id} is already queued.");
                throw new ArgumentException("Download operation is already queued", nameof(download));
            }

            download.StatusCode = DownloadStatusCode.Queued;

            // The Queued status is saved before the id is added and the item written, so a failed
            // save leaves the download out of the queue and out of the duplicate list.
            using (var scope = scopeFactory.CreateScope())
            {
                var dataService = scope.Get<IDataService>();
                await dataService.UpdateDownloadFileAsync(download);
            }

            currentDownloadIds.Add(download.Id);
            await downloadQueue.Writer.WriteAsync(download);

            logger.LogDebug($"{methodName}: download {download.Id} added to queue.");
        }

        /// <summary>
        /// Retrieve the next download to process from the queue.
        /// </summary>
        /// <discussion>
        /// Downloads that are in the cancel list are skipped
        /// </discussion>
        private async ValueTask<DownloadFile> GetNextAsync(CancellationToken cancellationToken)
        {
            const string methodName = nameof(GetNextAsync);
            var download = await downloadQueue.Reader.ReadAsync(cancellationToken);

            // Each skipped id is also taken out of the cancel list, so queuing the same download
            // again later is not skipped a second time.
            while (cancelDownloadIds.Contains(download.Id))
            {
                logger.LogDebug($"{methodName}: download {download.Id} in cancel list, ignoring.");
                cancelDownloadIds.Remove(download.Id);
                download = await downloadQueue.Reader.ReadAsync(cancellationToken);
            }

            // Once dequeued the id no longer blocks AddAsync, and a later cancel for it must go
            // through inProgress or the Queued status check in UnqueueDownload.
            currentDownloadIds.Remove(download.Id);

            logger.LogDebug($"{methodName}: retrieved download {download.Id} from queue.");

            return download;
        }

        private async Task<bool> UnqueueDownload(DownloadFile download)
        {
            bool removed = false;
            const string methodName = nameof(UnqueueDownload);

            // An id still in the channel is moved to the cancel list so GetNextAsync drops it; the
            // return value only reports this move, and CancelDownload ignores it.
            if (currentDownloadIds.Contains(download.Id))
            {
                currentDownloadIds.Remove(download.Id);
                cancelDownloadIds.Add(download.Id);

                logger.LogDebug($"{methodName}: canceling download {download.Id}.");
                removed = true;
            }
            else
            {
                logger.LogDebug($"{methodName}: download {download.Id} not in current list, ignoring.");
            }

            // Runs even when the id was not waiting, as long as the in-memory status is Queued;
            // the cancel counts as a used attempt in SetRetry, so repeated cancels can take the
            // record to Failed, which is logged here without a notification.
            if (download.StatusCode == DownloadStatusCode.Queued)
            {
                using (var scope = scopeFactory.CreateScope())
                {
                    var dataService = scope.Get<IDataService>();

                    if (!SetRetry(download, scope, new ConnectionLogMessage(download.DownloadConnectionId)
                                  .GetCancelRetryMessage(download),
                                  new ConnectionLogMessage(download.DownloadConnectionId)
                                  .GetCancelFailMessage(download)))
                    {
                        logger.LogError("Failed to download " + download.FileUrl + ", maximum retries reached.");
                    }

                    download.Progress = 0;

                    await dataService.UpdateDownloadFileAsync(download);
                }
            }

            return removed;
        }

        #endregion Queue processing
    }
}
