namespace PelroLor.Downloader.Data.Models;

/// <summary>
/// The state of a download; the App compares the member's name, so keep the names.
/// </summary>
public enum DownloadStatusCode {
  Wait, Queued, InProgress, Failed, WillRetry, Complete, Ignore, NotAvailable, Cancelled
}
