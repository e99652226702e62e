/*
 * Wraps one download record for UI binding, turning its fields into display strings and its status
 * into permission flags through Statuses. User actions (start, cancel, ignore, re-queue, remove,
 * save to a local file) are passed on to ServiceClient. The record is replaced only through
 * UpdateDownload, which raises a change notification for each property that can change so bound
 * views refresh. Most actions catch failures, log them and show a message. StartDownloadAsync
 * instead rethrows, so its caller decides how to report the failure.
 */
using Windows.Storage.Pickers;
using CommunityToolkit.Common;
using CommunityToolkit.Common.Helpers;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using Serilog;
using WinRT.Interop;

namespace PelroLor.Downloader.App.ViewModels;

public class DownloadViewModel : BindableBase
{
    private ILogger logger;
    private DownloadOp download;
    private Statuses statuses;
    private ServiceClient serviceClient;

    public int DownloadId => download.Id;
    public string Title => download.Title;
    /// <summary>
    /// A missing size shows as an empty string rather than a formatted value.
    /// </summary>
    public string Size => download.Size == null
        ? ""
        : download.Size.Value.ToFileSizeString();
    public int Progress => download.Progress;
    public string DisplayStatus => statuses.LabelFor(download.Status);
    public string DisplayLastUpdated
    {
        get
        {
            var lastUpdated = download.Lastupdated.ToDateTime();
            // DateTime.MinValue is treated as "never updated" and shown as blank.
            return lastUpdated == DateTime.MinValue ? "" : lastUpdated.ToShortDateString();
        }
    }
    public bool IsAvailable => download.Isavailable;
    public bool IsDownloadAllowed => statuses.IsWaitOrRetry(download.Status);
    public bool IsReQueueAllowed => statuses.IsFailedOrIgnore(download.Status);
    /// <summary>
    /// Removal is allowed exactly when the status is neither in progress nor queued.
    /// </summary>
    public bool IsRemoveAllowed => !IsInProgress;
    public bool IsInProgress => statuses.IsInProgressOrQueued(download.Status);

    public DownloadViewModel(DownloadOp download)
    {
        this.download = download;
        // Logger, status helper and service client are resolved from the running App, so a view
        // model can only be built once the application exists.
        logger = ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<ILogger>();
        statuses = ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<Statuses>();
        serviceClient = ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<ServiceClient>();
    }

    public void UpdateDownload(DownloadOp newDownload)
    {
        // Keeps each view model tied to a single record; a mismatch throws before any state is
        // replaced.
        if (newDownload.Id.Equals(download.Id) == false)
            throw new Exception($"{nameof(UpdateDownload)}: Id mismatch, expected: {download.Id}, actual: {newDownload.Id}");

        download = newDownload;
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Size));
        OnPropertyChanged(nameof(Progress));
        OnPropertyChanged(nameof(DisplayStatus));
        OnPropertyChanged(nameof(DisplayLastUpdated));
        OnPropertyChanged(nameof(IsAvailable));
        OnPropertyChanged(nameof(IsDownloadAllowed));
        OnPropertyChanged(nameof(IsReQueueAllowed));
        // IsRemoveAllowed is derived from IsInProgress, so both must be notified together.
        OnPropertyChanged(nameof(IsRemoveAllowed));
        OnPropertyChanged(nameof(IsInProgress));
    }

    /// <summary>
    /// Fire-and-forget entry point for the UI; it catches the exception that StartDownloadAsync
    /// rethrows and shows it to the user.
    /// </summary>
    public async void DownloadNowAsync()
    {
        try
        {
            await StartDownloadAsync();
        }
        catch (Exception exc)
        {
            await NotificationHelper.ShowMessageAsync($"Failed to start download: {exc.Message}");
        }
    }

    public async void CancelDownloadAsync()
    {
        // When the status is not in progress or queued, this does nothing and shows no message.
        if (IsInProgress)
        {
            try
            {
                logger.Debug($"Cancelling in-progress download {download.Title} ({download.Id}).");
                await serviceClient.CancelDownloadAsync(download);
            }
            catch (Exception e)
            {
                logger.Error(e, $"Failed to cancel download {download.Title} ({download.Id}).");
                await NotificationHelper.ShowMessageAsync($"Failed to cancel download: {e.Message}");
            }
        }
    }

    public async Task StartDownloadAsync()
    {
        try
        {
            logger.Debug($"Manually starting download {download.Title} ({download.Id}).");
            await serviceClient.StartDownloadAsync(download);
        }
        catch (Exception exc)
        {
            logger.Error(exc, $"Failed to start download {download.Title} ({download.Id}).");
            // Rethrows with the original stack so the caller can report the failure after it has
            // been logged here.
            throw;
        }
    }

    public async Task SaveFileAsync()
    {
        try
        {
            var savePicker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.Downloads,
            };

            // The only offered file type is the title's extension, e.g. "report.pdf" offers
            // ".pdf".
            savePicker.FileTypeChoices.Add("", new List<string> { Path.GetExtension(download.Title) });
            savePicker.SuggestedFileName = download.Title;

            // In a desktop WinUI app the picker needs an owner window handle before it can be
            // shown.
            InitializeWithWindow.Initialize(savePicker, ((App)Microsoft.UI.Xaml.Application.Current).GetNativeMainWindowHandle());

            var file = await savePicker.PickSaveFileAsync();
            // A null result means the user dismissed the picker, so nothing is saved and no
            // message appears.
            if (file != null)
            {
                var cancelToken = new CancellationTokenSource();
                await serviceClient.DownloadFileAsync(download, file.Path, cancelToken.Token);

                // The success message is shown only after the whole file has been written.
                await NotificationHelper.ShowMessageAsync($"Saved to {file.Path} successfully.");
                logger.Information($"Saved {download.Title} to local file {file.Path}.");
            }
        }
        catch (Exception exc)
        {
            logger.Error(exc, $"Failed to save {download.Title} to local file.");
            await NotificationHelper.ShowMessageAsync($"Failed to save to local file: {exc.Message}");
        }
    }

    public async void IgnoreAsync()
    {
        // Ignoring is allowed only in the same wait-or-retry states that allow a download to
        // start.
        if (IsDownloadAllowed)
        {
            try
            {
                logger.Debug($"Ignoring download {download.Title} ({download.Id}).");
                await serviceClient.IgnoreDownloadAsync(download);
            }
            catch (Exception e)
            {
                logger.Error(e, $"Failed to set Ignore for download {download.Title} ({download.Id}).");
                await NotificationHelper.ShowMessageAsync($"Failed to ignore download: {e.Message}");
            }
        }
    }

    public async void ReQueueAsync()
    {
        // Re-queuing is limited to failed or ignored downloads; in any other state the call is a
        // no-op.
        if (IsReQueueAllowed)
        {
            try
            {
                logger.Debug($"Re-queuing download {download.Title} ({download.Id}).");
                await serviceClient.RetryDownloadAsync(download);
            }
            catch (Exception e)
            {
                logger.Error(e, $"Failed to re-queue download {download.Title} ({download.Id}).");
                await NotificationHelper.ShowMessageAsync($"Failed to re-queue download: {e.Message}");
            }
        }
    }

    public async void RemoveAsync()
    {
        try
        {
            logger.Information($"Deleting download {download.Title} ({download.Id}).");
            // Failures are logged and shown to the user rather than propagated.
            await serviceClient.DeleteDownloadAsync(download);
        }
        catch (Exception e)
        {
            logger.Error(e, $"Failed to delete download {download.Title} ({download.Id}).");
            await NotificationHelper.ShowMessageAsync("Failed to delete download: " + e.Message);
        }
    }
}
