/*
 * Refreshes what each stored download connection offers and handles the local upkeep around it. A
 * refresh of one connection first deletes local files past the connection's cleanup age. It then
 * asks the provider for the connection's type to reload the file list, saves the connection and
 * writes a success or failure log; on failure it may send a notification and then rethrows. With
 * autoDownload set, files that are waiting or marked for retry are afterwards queued with
 * DownloadManager. Settings are read once from the options snapshot when the manager is created.
 */
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.ConnectionProviders;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PelroLor.Downloader.Service.ConnectionServices
{
	public class ConnectionManager
	{
		private ILogger<ConnectionManager> logger;
		private IDataService repository;
		private DownloadManager downloadService;
		private readonly ProviderFactory providerFactory;
		private readonly INotificationService notificationService;
		private DownloaderSettings settings;

		public ConnectionManager(ILogger<ConnectionManager> logger,
									IDataService repository,
									DownloadManager downloadService,
									ProviderFactory providerFactory,
									INotificationService notificationService,
									IOptionsSnapshot<DownloaderSettings> options)
		{
			this.logger = logger;
			this.repository = repository;
			this.downloadService = downloadService;
			this.providerFactory = providerFactory;
			this.notificationService = notificationService;
			settings = options.Value;
		}

		// loops through connections and calls overload
		public async Task RefreshAvailableDownloads(CancellationToken cancellationToken, bool autoDownload = false)
		{
			var connections = await repository.GetConnectionsAsync();
			var exceptions = new List<Exception>();
			foreach (var connection in connections)
			{
				try
				{
					await RefreshAvailableDownloadsForConnection(connection, cancellationToken, autoDownload);
				}
				catch (Exception ex)
				{
					exceptions.Add(ex);
				}
			}

			if (exceptions.Count > 0)
				throw new AggregateException("Failed to refresh downloads for all connections", exceptions);
		}

		public async Task RefreshAvailableDownloadsForConnection(DownloadConnection connection, CancellationToken cancellationToken, bool autoDownload = false)
		{
			await TryPerformFileCleanup(connection);

			var provider = providerFactory.GetProvider(connection.ProviderType);
			// A missing provider throws before the try block, so no failure log or notification is
			// written for it.
			if (provider == null)
				throw new Exception($"Invalid provider type {connection.ProviderType} for connection {connection.Id}");

			try
			{
				// check for new/changed files on the server, add/update the list
				int newCount = await provider.RefreshAvailableFilesAsync(connection, cancellationToken);

				await repository.UpdateConnectionAsync(connection);
				var log = new ConnectionLogMessage(connection.Id).GetConnectionRefreshSuccessMessage(newCount);
				await repository.ReplaceConnectionLogByIdAndKeyAsync(log, connection);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Failed to refresh available files for Connection " + connection.Name);
				await repository.ReplaceConnectionLogByIdAndKeyAsync(new ConnectionLogMessage(connection.Id).GetConnectionRefreshFailMessage(ex), connection);

				bool notify = await IsFailureNotificationDue(connection.Id);
				if (notify)
				{
					notificationService.Send(NotificationMessage.QueueFailed(connection, ex));
					await repository.ReplaceConnectionLogByIdAndKeyAsync(new ConnectionLogMessage(connection.Id).GetConnectionRefreshFailNotifyMessage(), connection);
				}

				// Rethrowing skips the auto-download step below and lets the caller collect the
				// error.
				throw;
			}

			if (autoDownload)
			{
				// queue all new/failed downloads
				var failedDownloads = connection.Files.Where(f => f.StatusCode == DownloadStatusCode.Wait || f.StatusCode == DownloadStatusCode.WillRetry);
				foreach (var download in failedDownloads)
				{
					await downloadService.QueueDownloadAsync(download);
				}
			}
		}

		/// <summary>
		/// Cleanup errors are logged and swallowed, so a refresh goes on even when cleanup fails. A
		/// CleanupAfterDays of zero or less turns cleanup off.
		/// </summary>
		public async Task TryPerformFileCleanup(DownloadConnection connection)
		{
			try
			{
				// delete local file if past the cleanup date
				if (connection.CleanupAfterDays > 0)
				{
					// With CleanupAfterDays 7 the cutoff is seven days before now; a file last
					// written ten days ago is removed and its LocalFilename cleared.
					var cleanupDate = new DateTimeOffset(DateTime.Now.AddDays((-1) * connection.CleanupAfterDays));

					bool updateNeeded = false;
					foreach (var download in connection.Files.Where(f => f.LocalFilename != null))
					{
						// A recorded file that no longer exists on disk just loses its
						// LocalFilename, with nothing to delete.
						if (!File.Exists(download.LocalFilename))
						{
							download.LocalFilename = null;
							updateNeeded = true;
						}
						else
						{
							DateTime lastModified = File.GetLastWriteTime(download.LocalFilename);
							if (lastModified < cleanupDate)
							{
								downloadService.RemoveFile(download, $"older than {connection.CleanupAfterDays} days");
								download.LocalFilename = null;
								updateNeeded = true;
							}
						}
					}

					if (updateNeeded)
					{
						await repository.UpdateConnectionAsync(connection);
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, $"{connection.Name}: error cleaning up files older than {connection.CleanupAfterDays} days.");
			}
		}

		public async Task ReapConnectionLogs()
		{
			// With MaxDaysToKeepConnectionLogs 30, logs older than thirty days before now are
			// deleted; the debug message is written only if the repository reports something
			// removed.
			var threshold = DateTime.Now.AddDays((-1) * settings.MaxDaysToKeepConnectionLogs);
			bool removed = await repository.DeleteAllConnectionLogsBeforeAsync(threshold);
			if (removed)
			{
				logger.LogDebug($"Removed Connection logs older than {settings.MaxDaysToKeepConnectionLogs} days.");
			}
		}

		/// <summary>
		/// Returns false when NotifyFailureAfterHours is zero or less. Otherwise a notice is due
		/// only if neither a QUEUE nor a QNOTIFY log for the connection falls inside the window.
		/// With 6 hours, a last QUEUE log 8 hours ago and no QNOTIFY log, it returns true, and the
		/// QNOTIFY log written after sending then holds off repeats for the next 6 hours.
		/// </summary>
		private async Task<bool> IsFailureNotificationDue(string connectionId)
		{
			if (settings.NotifyFailureAfterHours <= 0)
				return false;

			DateTime threshold = DateTime.Now.AddHours((-1) * settings.NotifyFailureAfterHours);
			var lastSuccess = await repository.GetLastConnectionLogByKeyAsync(connectionId, DownloadLog.MessageKeys.QUEUE.ToString());
			var lastNotify = await repository.GetLastConnectionLogByKeyAsync(connectionId, DownloadLog.MessageKeys.QNOTIFY.ToString());
			return (lastSuccess == null || lastSuccess.LogTime < threshold) && (lastNotify == null || lastNotify.LogTime < threshold);
		}
	}
}
