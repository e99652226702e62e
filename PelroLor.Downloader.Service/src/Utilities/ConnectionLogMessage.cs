/*
 * Builds activity log entries for one connection. The constructor stores the connection id in a
 * single DownloadLog, and each Get method overwrites that entry's Key and Message and returns the
 * same object, so an entry obtained earlier from the same instance changes on the next call.
 * Several events share a key: RETRY also covers a download becoming available again and a
 * cancellation that will retry, DOWNLOAD covers success, ignore, removal and file deletion, and
 * FAIL covers cancellation and errors after the last retry.
 */
using PelroLor.Downloader.Data.Models;
using System;

namespace PelroLor.Downloader.Service.Utilities;

/// <summary>
/// Messages for service log entries.
/// </summary>
public class ConnectionLogMessage
{
    #region Fields

    /// <summary>
    /// Created with the object and reused by every Get method; only Key and Message change after
    /// construction.
    /// </summary>
    private readonly DownloadLog logMessage = new();

    #endregion

    #region Public methods

    /// <summary>
    /// The id is stored as given, without checks, and stays on every entry this instance returns.
    /// </summary>
    public ConnectionLogMessage(string connectionId)
    {
        logMessage.DownloadConnectionId = connectionId;
    }

    public DownloadLog GetDownloadNlaMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.NLA;
        logMessage.Message = $"{download.FriendlyName} is no longer available.";
        return logMessage;
    }

    public DownloadLog GetConnectionRefreshSuccessMessage(int newCount)
    {
        logMessage.Key = DownloadLog.MessageKeys.QUEUE;
        // newCount is inserted unchecked, e.g. 0 gives 'Updated successfully, 0 new downloads
        // found.'
        logMessage.Message = $"Updated successfully, {newCount} new downloads found.";
        return logMessage;
    }

    public DownloadLog GetDownloadAvailableRetryMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.RETRY;
        logMessage.Message = $"{download.FriendlyName} available again, allowing retry.";
        return logMessage;
    }

    /// <summary>
    /// A manual re-queue is logged under the RETRY key, the same as an automatic retry.
    /// </summary>
    public DownloadLog GetDownloadManualRetryMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.RETRY;
        logMessage.Message = $"{download.FriendlyName} re-queued.";
        return logMessage;
    }

    public DownloadLog GetNewDownloadAvailableMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.ADD;
        logMessage.Message = $"New download {download.FriendlyName} available.";
        return logMessage;
    }

    public DownloadLog GetConnectionRefreshFailMessage(Exception ex)
    {
        logMessage.Key = DownloadLog.MessageKeys.QUEUEFAIL;
        // ex must be non-null; a period is always appended, so a message 'Timeout.' becomes
        // 'Update failed: Timeout..'.
        logMessage.Message = $"Update failed: {ex.Message}.";
        return logMessage;
    }

    public DownloadLog GetConnectionRefreshFailNotifyMessage()
    {
        logMessage.Key = DownloadLog.MessageKeys.QNOTIFY;
        // Logged under QNOTIFY, separate from the QUEUEFAIL entry for the failure itself.
        logMessage.Message = $"Sent update failure notification.";
        return logMessage;
    }

    public DownloadLog GetConnectionAuthenticatedMessage()
    {
        logMessage.Key = DownloadLog.MessageKeys.AUTH;
        logMessage.Message = $"Connection authenticated successfully.";
        return logMessage;
    }

    public DownloadLog GetDownloadSuccessMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.DOWNLOAD;
        // Records download.LocalFilename as the destination; a null value leaves the text ending
        // in 'to .'.
        logMessage.Message = $"{download.FriendlyName} successfully downloaded to {download.LocalFilename}.";
        return logMessage;
    }

    public DownloadLog GetDownloadIgnoreMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.DOWNLOAD;
        // Ignoring shares the DOWNLOAD key with success, removal and file deletion; only the text
        // tells them apart.
        logMessage.Message = $"{download.FriendlyName} set to ignore.";
        return logMessage;
    }

    /// <summary>
    /// A not-found failure is logged under the NLA key rather than FAIL.
    /// </summary>
    public DownloadLog GetDownloadNotFoundMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.NLA;
        logMessage.Message = $"{download.FriendlyName} download failed - not found.";
        return logMessage;
    }

    public DownloadLog GetDownloadRemovedMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.DOWNLOAD;
        logMessage.Message = $"{download.FriendlyName} download removed from list.";
        return logMessage;
    }

    public DownloadLog GetDownloadFileDeletedMessage(DownloadFile download, string filename, string reason)
    {
        logMessage.Key = DownloadLog.MessageKeys.DOWNLOAD;
        // reason fills the middle of the sentence: reason 'incomplete' and filename 'a.csv' give
        // '<name> download file incomplete, deleted a.csv.'
        logMessage.Message = $"{download.FriendlyName} download file {reason}, deleted {filename}.";
        return logMessage;
    }

    public DownloadLog GetCancelRetryMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.RETRY;
        // Paired with GetCancelFailMessage: RETRY while another attempt will follow, FAIL once the
        // maximum is reached.
        logMessage.Message = $"{download.FriendlyName} download cancelled, will retry.";
        return logMessage;
    }

    public DownloadLog GetCancelFailMessage(DownloadFile download)
    {
        logMessage.Key = DownloadLog.MessageKeys.FAIL;
        logMessage.Message = $"{download.FriendlyName} download cancelled, maximum retries reached.";
        return logMessage;
    }

    /// <summary>
    /// This is used while retries remain; GetDownloadFailedMessage logs the final failure with
    /// FAIL.
    /// </summary>
    public DownloadLog GetDownloadFailRetryMessage(DownloadFile download, Exception ex)
    {
        logMessage.Key = DownloadLog.MessageKeys.RETRY;
        // Unlike the refresh failure text, no period is appended after ex.Message.
        logMessage.Message = $"{download.FriendlyName} download error (will retry): {ex.Message}";
        return logMessage;
    }

    public DownloadLog GetDownloadFailedMessage(DownloadFile download, Exception ex)
    {
        logMessage.Key = DownloadLog.MessageKeys.FAIL;
        logMessage.Message = $"{download.FriendlyName} download error (max retries reached): {ex.Message}";
        return logMessage;
    }

    public DownloadLog GetLicenseNotifyMessage()
    {
        logMessage.Key = DownloadLog.MessageKeys.LICENSENOTIFY;
        logMessage.Message = $"Sent license notification.";
        return logMessage;
    }

    #endregion
}
