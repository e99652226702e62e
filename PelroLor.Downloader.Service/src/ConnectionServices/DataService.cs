/*
 * Extends DownloadRepository so that writes touching connections, download files and connection
 * logs also push the changed object to subscribers. Connection changes go to the connection
 * subscription service and download-file changes to the download one. Each of these methods calls
 * the base method first and notifies only when it reports success; on failure it returns false and
 * subscribers hear nothing. The WithoutMessage methods call the base directly and skip
 * notification. The one-argument log replace is blocked, so logs are added only together with
 * their connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelroLor.Downloader;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Utilities;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Data.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Connection = PelroLor.Downloader.ServiceDefinitions.Connection;

namespace PelroLor.Downloader.Service.ConnectionServices
{
	/// <summary>
	/// Wrapper that adds notifications to repository so interaction happens in one place
	/// </summary>
	public class DataService : DownloadRepository, IDataService
	{
		public const string SYS_CONNECTIONID = "SYSTEM";

		// notification servers
		private UpdateSubscriptionService<Connection> connectionUpdateService;
		private UpdateSubscriptionService<ServiceDefinitions.DownloadOp> downloadUpdateService;

		public DataService(ILogger<IDownloadRepository> logger,
						   UpdateSubscriptionService<Connection> connectionUpdateService,
						   UpdateSubscriptionService<ServiceDefinitions.DownloadOp> downloadUpdateService) : base(logger)
		{
			this.connectionUpdateService = connectionUpdateService;
			this.downloadUpdateService = downloadUpdateService;
		}

		/// <summary>
		/// Throws ArgumentException for an unknown connection id or for a download id not in that
		/// connection's Files. The removal log is added to the connection before saving through
		/// this class's UpdateConnectionAsync, so the save also notifies subscribers.
		/// </summary>
		public async Task<bool> RemoveDownload(string connectionId, int downloadId)
		{
			var connection = await GetConnectionAsync(connectionId);
			if (connection == null)
				throw new ArgumentException("Invalid connection Id " + connectionId, nameof(connectionId));

			var download = connection.Files.FirstOrDefault(d => d.Id == downloadId);
			if (download == null)
				throw new ArgumentException($"Connection does not include download with Id {downloadId}", nameof(downloadId));

			connection.Files.Remove(download);

			// log relating to connection
			connection.RelatedLogs.Add(new ConnectionLogMessage(download.DownloadConnectionId).GetDownloadRemovedMessage(download));

			return await UpdateConnectionAsync(connection);
		}

		public async Task<bool> AddConnectionAsync(DownloadConnection connection)
		{
			bool added = await base.AddConnectionAsync(connection);
			if (added)
			{
				connectionUpdateService.UpdateConnection(connection);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Subscribers first see the old id deleted, then the same object under the new id as an
		/// update; the result tells whether the move and the update succeeded.
		/// </summary>
		public async Task<bool> ChangeConnectionIdAsync(DownloadConnection connection, string newId)
		{
			// remove the old one
			connection.IsDeleted = true;
			// Only notifies here; the move below drops the old id from storage.
			connectionUpdateService.UpdateConnection(connection);

			// add the new one
			connection.IsDeleted = false;
			bool changed = await base.ChangeConnectionIdAsync(connection, newId);
			// Runs even when the id change failed, so subscribers still get the update if the save
			// itself succeeds.
			bool updated = await UpdateConnectionAsync(connection);

			return changed && updated;
		}

		public async Task<bool> UpdateConnectionAsync(DownloadConnection connection)
		{
			bool updated = await base.UpdateConnectionAsync(connection);
			if (updated)
			{
				connectionUpdateService.UpdateConnection(connection);
				return true;
			}
			return false;
		}

		public async Task<bool> DeleteConnectionAsync(DownloadConnection connection)
		{
			bool deleted = await base.DeleteConnectionAsync(connection);
			if (deleted)
			{
				// The flag is set only after the base delete succeeds, so subscribers get the
				// object marked deleted and can drop it.
				connection.IsDeleted = true;
				connectionUpdateService.UpdateConnection(connection);
				return true;
			}
			return false;
		}

		public async Task<bool> UpdateDownloadFileAsync(DownloadFile download)
		{
			bool updated = await base.UpdateDownloadFileAsync(download);
			if (updated)
			{
				downloadUpdateService.UpdateDownload(download);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The obsolete attribute's error flag makes any call a compile error; the body throws
		/// NotSupportedException should it be reached anyway.
		/// </summary>
		[Obsolete($"Use {nameof(ReplaceConnectionLogByIdAndKeyAsync)}({nameof(DownloadLog)}, {nameof(DownloadConnection)})", true)]
		public new Task<bool> ReplaceConnectionLogByIdAndKeyAsync(DownloadLog log)
		{
			throw new NotSupportedException($"Method not allowed, use {nameof(ReplaceConnectionLogByIdAndKeyAsync)}({nameof(DownloadLog)}, {nameof(DownloadConnection)}) instead");
		}

		// only way to add a log message is using this
		public async Task<bool> ReplaceConnectionLogByIdAndKeyAsync(DownloadLog log, DownloadConnection connection)
		{
			// The log is saved first; with a null connection it is stored but nobody is notified.
			bool replaced = await base.ReplaceConnectionLogByIdAndKeyAsync(log);
			if (replaced)
			{
				if (connection != null)
				{
					if (!connection.RelatedLogs.Contains(log)) // avoid EntityFramework complaining, will update automatically
						connection.RelatedLogs.Add(log);
					connectionUpdateService.UpdateConnection(connection);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Saves through the base repository only, so no subscriber is told of the new connection.
		/// </summary>
		public async Task<bool> AddConnectionWithoutMessageAsync(DownloadConnection connection)
		{
			return await base.AddConnectionAsync(connection);
		}

		/// <summary>
		/// Same as UpdateConnectionAsync, but without notifying subscribers.
		/// </summary>
		public async Task<bool> UpdateConnectionWithoutMessageAsync(DownloadConnection connection)
		{
			return await base.UpdateConnectionAsync(connection);
		}
	}
}
