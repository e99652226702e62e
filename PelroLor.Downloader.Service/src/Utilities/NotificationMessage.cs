/*
 * Describes a notification to send: subject, body, the connection it concerns, an access list
 * built from the given entries, and email options. Instances come only from the static factories,
 * which call the private constructor; every property has a private setter and no member changes
 * them afterwards. The download and refresh factories copy the connection's name, id, access list
 * and email settings, while Test and SystemNotification carry no connection and always request
 * email.
 */
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authorization;
using System.Collections.Generic;

namespace PelroLor.Downloader.Service.Utilities;

public class NotificationMessage
{
    /// <summary>
    /// Null for Test, empty for SystemNotification, a connection id otherwise.
    /// </summary>
    public string ConnectionId { get; private set; }
    /// <summary>
    /// Null unless an override address with visible characters was given.
    /// </summary>
    public string EmailToAddress { get; private set; }
    public string Subject { get; private set; } = "";
    public string Message { get; private set; } = "";
    public AccessControlList Access { get; private set; }
    /// <summary>
    /// The initializer is always overwritten by the constructor; Test keeps true through the
    /// parameter default.
    /// </summary>
    public bool SendEmail { get; private set; } = true;

    #region Methods

    public static NotificationMessage Test()
    {
        // Uses an empty access list and a null connection id, so ToString shows 'null' for the id.
        return new NotificationMessage("Test notification message", "This is a test message from PelroLor Downloader.", null, new List<string>());
    }

    public static NotificationMessage DownloadNla(DownloadFile download)
    {
        // download.Connection must be loaded; its email flag and address decide delivery and
        // recipient.
        return new NotificationMessage(
            "File not downloaded: no longer available",
                $"The download for {download.Connection.Name} file {download.FriendlyName} was not completed and is no longer available.\r\n" +
                $"The status of this download has been changed to Failed.",
                download.DownloadConnectionId,
                download.Connection.AccessList,
                download.Connection.SendEmailNotification,
                download.Connection.EmailNotificationAddress);
    }

    public static NotificationMessage DownloadFailedRetriesExceeded(DownloadFile download)
    {
        return new NotificationMessage(
                "Download failed",
                    $"The download for {download.Connection.Name} file {download.FriendlyName} has reached its maximum number of retries without success.\r\n" +
                    $"The status of this download has been changed to Failed.",
                    download.DownloadConnectionId,
                    download.Connection.AccessList,
                    download.Connection.SendEmailNotification,
                    download.Connection.EmailNotificationAddress);
    }

    /// <summary>
    /// Only ex.Message goes into the body, followed by a period.
    /// </summary>
    public static NotificationMessage QueueFailed(DownloadConnection connection, System.Exception ex)
    {
        return new NotificationMessage(
                "Connection refresh failed",
                    $"The download refresh for {connection.Name} has failed." +
                $"\r\nDetails: {ex.Message}.",
                    connection.Id,
                    connection.AccessList,
                    connection.SendEmailNotification,
                    connection.EmailNotificationAddress);
    }

    /// <summary>
    /// acl is passed straight to AccessControlList; email is always requested and no override
    /// address is given.
    /// </summary>
    public static NotificationMessage SystemNotification(string subject, string message, List<string> acl)
    {
        return new NotificationMessage(
            subject,
            message,
            string.Empty,
            acl,
            true);
    }

    private NotificationMessage(string subject, string message, string connectionId, List<string> aceSids, bool sendEmail = true, string overrideEmailTo = null)
    {
        Subject = subject;
        Message = message;
        ConnectionId = connectionId;
        Access = new AccessControlList(aceSids);
        SendEmail = sendEmail;
        // A blank or whitespace override such as ' ' is ignored, leaving EmailToAddress null.
        if (!string.IsNullOrWhiteSpace(overrideEmailTo))
        {
            EmailToAddress = overrideEmailTo;
        }
    }

    /// <summary>
    /// Only Subject and Message are checked; connection id, access list and address may be empty.
    /// </summary>
    public bool IsMessageDataValid() => !string.IsNullOrWhiteSpace(Subject) && !string.IsNullOrWhiteSpace(Message);
    public override string ToString() => $"{Subject ?? "null"}, {Message ?? "null"}, {ConnectionId ?? "null"}";

    #endregion
}
