/*
 * Runs two self-rescheduling background jobs for the host: a refresh of available downloads on a
 * configurable minute interval, and an hourly reap of old connection logs. ExecuteAsync only
 * creates the timers and returns at once. The work happens in timer callbacks that open a fresh DI
 * scope, call ConnectionManager, and then re-arm their own one-shot timer, so runs of the same job
 * never overlap. The refresh interval follows live settings changes through the options monitor.
 * StopAsync halts both timers before the base class cancels the stopping token, which is linked to
 * the token the refresh receives.
 */
using PelroLor.Downloader.Service.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelroLor.Downloader.Service.ConnectionServices
{
	public class AutoUpdateService : BackgroundService
	{
		public const int LOGREAPER_INTERVAL = 60; // reap old connection logs every x minutes

		/// <summary>
		/// Interval in minutes last applied by EnableTimer, or 0 once disabled; the settings change
		/// handler compares against it to skip unchanged values.
		/// </summary>
		public int UpdateInterval { get; private set; }

		private readonly ILogger<AutoUpdateService> logger;
		private Timer updateTimer;
		private Timer reapTimer;
		/// <summary>
		/// Linked to the host's stopping token; its token is handed to each refresh and checked
		/// before the update timer is re-armed.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		private readonly IServiceScopeFactory scopeFactory;
		private readonly IOptionsMonitor<DownloaderSettings> optionsMonitor;

		public AutoUpdateService(ILogger<AutoUpdateService> logger, IServiceScopeFactory scopeFactory, IOptionsMonitor<DownloaderSettings> optionsMonitor)
		{
			this.logger = logger;
			this.scopeFactory = scopeFactory;
			this.optionsMonitor = optionsMonitor;
		}

		/// <summary>
		/// Arms the update timer for one firing after the interval, which is read as milliseconds
		/// when isTestMs is set; zero or negative disables the timer instead. Before ExecuteAsync
		/// creates the timer, only the interval is recorded.
		/// </summary>
		public void EnableTimer(int interval, bool isTestMs = false)
		{
			if (interval > 0)
			{
				logger.LogInformation($"Configured background updates at {interval} minute intervals.");
				updateTimer?.Change(isTestMs ? interval : GetMS(interval), Timeout.Infinite);
				UpdateInterval = interval;
			}
			else
			{
				DisableTimer();
			}
		}

		public void DisableTimer()
		{
			updateTimer?.Change(Timeout.Infinite, 0);
			UpdateInterval = 0;
			logger.LogInformation("Background updates disabled.");
		}

		protected override Task ExecuteAsync(CancellationToken cancellationToken)
		{
			logger.LogInformation("AutoUpdateService starting.");
			cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			// Created stopped (due time Infinite) and with no period, so it fires only when
			// EnableTimer or a finished run schedules it.
			updateTimer = new Timer(_ => UpdateTimerIntervalElapsed(), null, Timeout.Infinite, 0);

			if (optionsMonitor.CurrentValue.AutoUpdateInterval > 0)
				EnableTimer(optionsMonitor.CurrentValue.AutoUpdateInterval);

			// watch for updates to the setting
			optionsMonitor.OnChange(settings =>
			{
				if (settings.AutoUpdateInterval != UpdateInterval)
					EnableTimer(settings.AutoUpdateInterval);
			});

			reapTimer = new Timer(_ => LogTimerIntervalElapsed(), null, GetMS(LOGREAPER_INTERVAL), Timeout.Infinite);
			logger.LogInformation($"Connection logs will be reaped at {LOGREAPER_INTERVAL} minute intervals.");

			return Task.CompletedTask;
		}

		public override Task StopAsync(CancellationToken cancellationToken)
		{
			logger.LogInformation("AutoUpdateService stopping.");
			DisableTimer();

			reapTimer?.Change(Timeout.Infinite, 0);

			// Cancels the stopping token, and with it a refresh in progress.
			return base.StopAsync(cancellationToken);
		}

		public override void Dispose()
		{
			updateTimer?.Dispose();
			reapTimer?.Dispose();
			base.Dispose();
		}

		private async void UpdateTimerIntervalElapsed()
		{
			// run
			try
			{
				logger.LogDebug("Background service run started.");

				// must be done in a new scope due to being a singleton
				using var scope = scopeFactory.CreateScope();
				var manager = scope.Get<ConnectionManager>();
				await manager.RefreshAvailableDownloads(cancellationTokenSource.Token, autoDownload: true);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error updating available downloads");
			}

			// starts a one-time timer to run again after failure or success, another will be queued
			// unless updates were disabled or the service stopped meanwhile
			if (optionsMonitor.CurrentValue.AutoUpdateInterval > 0 && !cancellationTokenSource.IsCancellationRequested)
				updateTimer?.Change(GetMS(optionsMonitor.CurrentValue.AutoUpdateInterval), Timeout.Infinite);
		}

		private async void LogTimerIntervalElapsed()
		{
			try
			{
				// must be done in a new scope due to being a singleton
				using var scope = scopeFactory.CreateScope();
				var manager = scope.Get<ConnectionManager>();
				await manager.ReapConnectionLogs();
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error reaping connection logs.");
			}
			reapTimer?.Change(GetMS(LOGREAPER_INTERVAL), Timeout.Infinite);
		}

		private long GetMS(int minutes)
		{
			// For example, 60 minutes becomes 3,600,000 milliseconds.
			return (long)TimeSpan.FromMinutes(minutes).TotalMilliseconds;
		}
	}
}
