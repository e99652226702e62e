using PelroLor.Downloader.Data.Models;

namespace PelroLor.Downloader.Data.Data;

/// <summary>
/// Stores connections, their downloads and logs, the status list, system access lists and
/// credentials.
/// </summary>
public interface IDownloadRepository {

  #region Connections

  /// <summary>
  /// Every connection, each with its Files.
  /// </summary>
  Task<IEnumerable<DownloadConnection>> GetConnectionsAsync();

  /// <summary>
  /// The connection with its Files, null when there is none.
  /// </summary>
  Task<DownloadConnection> GetConnectionAsync(string id);

  /// <summary>
  /// The connection of that base URL with its Files, null when there is none.
  /// </summary>
  Task<DownloadConnection> GetConnectionByUrlAsync(string baseUrl);

  Task<bool> AddConnectionAsync(DownloadConnection connection);

  /// <summary>
  /// Saves the connection, its Files and the RelatedLogs not yet saved; Files left null keeps
  /// the stored files and hands them to the connection.
  /// </summary>
  Task<bool> UpdateConnectionAsync(DownloadConnection connection);

  /// <summary>
  /// Removes the connection, its downloads and its logs.
  /// </summary>
  Task<bool> DeleteConnectionAsync(DownloadConnection connection);

  /// <summary>
  /// Moves the connection with its downloads and logs to the new id.
  /// </summary>
  Task<bool> ChangeConnectionIdAsync(DownloadConnection connection, string newId);

  /// <summary>
  /// Saves a download and its RelatedLogs not yet saved, whichever scope loaded it.
  /// </summary>
  Task<bool> UpdateDownloadFileAsync(DownloadFile download);

  #endregion

  #region Logs

  /// <summary>
  /// Keeps one entry per connection id and key: the log replaces the stored one or is added.
  /// </summary>
  Task<bool> ReplaceConnectionLogByIdAndKeyAsync(DownloadLog log);

  /// <summary>
  /// Newest first: entries with an Id of at most startId, or from the newest when startId is 0;
  /// at most limit entries.
  /// </summary>
  Task<IEnumerable<DownloadLog>> GetConnectionLogAsync(string connectionId, long startId, int limit);

  /// <summary>
  /// The newest entry of that connection id and key, null when there is none.
  /// </summary>
  Task<DownloadLog> GetLastConnectionLogByKeyAsync(string connectionId, string key);

  /// <summary>
  /// Removes the entries logged before the given time; true when any was removed.
  /// </summary>
  Task<bool> DeleteAllConnectionLogsBeforeAsync(DateTime before);

  #endregion

  #region Statuses and system access

  Task<IEnumerable<DownloadStatus>> GetDownloadStatusesAsync();

  /// <summary>
  /// The access list of the key, null when none is stored.
  /// </summary>
  Task<SystemAccess> GetSystemAccessAsync(SystemAccess.SysKeys key);

  Task<bool> AddSystemAccessAsync(SystemAccess access);

  Task<bool> UpdateSystemAccessAsync(SystemAccess access);

  #endregion

  #region Credentials

  /// <summary>
  /// The credentials that carry a label (OAuth2 apps); secrets stay encrypted.
  /// </summary>
  Task<IEnumerable<Credential>> GetAppCredentialsAsync();

  /// <summary>
  /// The stored credential, null when there is none; the secret stays encrypted.
  /// </summary>
  Task<Credential> GetCredentialAsync(string id);

  /// <summary>
  /// Adds the credential or updates the one stored under its Id.
  /// </summary>
  Task<bool> SaveCredentialAsync(Credential credential);

  /// <summary>
  /// True when a credential was removed.
  /// </summary>
  Task<bool> DeleteCredentialAsync(string id);

  #endregion

  #region Metadata

  /// <summary>
  /// A download's metadata as JSON.
  /// </summary>
  string SerializeMetaData(Dictionary<string, object> metaData);

  /// <summary>
  /// Reads metadata JSON back; a date such as "timestamp" reads back as a DateTime.
  /// </summary>
  Dictionary<string, object> DeserializeMetaData(string metaData);

  #endregion
}
