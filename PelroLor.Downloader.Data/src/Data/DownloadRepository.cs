/*
 * Reads and writes the downloader's connections, downloads, logs, statuses, system access lists
 * and credentials, each instance through its own DownloadContext. Initialize has to run before any
 * instance is built: it sets the static path every constructor uses, creates the database and
 * seeds the statuses. Update methods accept objects this context does not track and copy their
 * values onto the stored rows through TrackedAsync and MergeFiles. AddLogs queues any RelatedLogs
 * not yet saved, so the same save writes them. Write methods log an exception and return false,
 * while reads let exceptions through.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using PelroLor.Downloader.Data.Models;

namespace PelroLor.Downloader.Data.Data;

/// <summary>
/// The downloader's data over SQLite, one context per instance (one per scope in the service).
/// </summary>
public class DownloadRepository : IDownloadRepository, IDisposable {

  #region Fields

  // Set once by Initialize, used by every instance.
  private static string dbPath;

  // The label the App shows for each status.
  private static readonly Dictionary<DownloadStatusCode, string> statusLabels = new() {
    { DownloadStatusCode.Wait, "Waiting" },
    { DownloadStatusCode.Queued, "Queued" },
    { DownloadStatusCode.InProgress, "Downloading" },
    { DownloadStatusCode.Failed, "Failed" },
    { DownloadStatusCode.WillRetry, "Will retry" },
    { DownloadStatusCode.Complete, "Complete" },
    { DownloadStatusCode.Ignore, "Ignored" },
    { DownloadStatusCode.NotAvailable, "Not available" },
    { DownloadStatusCode.Cancelled, "Cancelled" }
  };

  private readonly ILogger<IDownloadRepository> logger;
  private readonly DownloadContext context;

  #endregion

  public DownloadRepository(ILogger<IDownloadRepository> logger) {
    this.logger = logger;
    // The context takes the static path that Initialize set, so Initialize must run before the
    // first repository is built.
    context = new DownloadContext(dbPath);
  }

  /// <summary>
  /// Points every repository at &lt;dbName&gt;.db beside the program, creates it when absent and
  /// fills the status list once.
  /// </summary>
  public static void Initialize(string dbName) {
    // AppContext.BaseDirectory is the program's folder, so Initialize("downloads") points at
    // downloads.db beside the program.
    dbPath = Path.Combine(AppContext.BaseDirectory, $"{dbName}.db");
    using var context = new DownloadContext(dbPath);
    // EnsureCreated builds the schema only when the database does not exist yet and leaves an
    // existing file as it is.
    context.Database.EnsureCreated();
    // The statuses are seeded only into an empty table, so a label changed in statusLabels does
    // not reach a database that already has rows.
    if (!context.Statuses.Any()) {
      context.Statuses.AddRange(statusLabels.Select(s => new DownloadStatus { StatusCode = s.Key, Description = s.Value }));
      context.SaveChanges();
    }
  }

  #region Connections

  public async Task<IEnumerable<DownloadConnection>> GetConnectionsAsync() {
    // Include loads each connection's Files in the same query, which callers rely on.
    return await context.Connections.Include(c => c.Files).ToListAsync();
  }

  public async Task<DownloadConnection> GetConnectionAsync(string id) {
    return await context.Connections.Include(c => c.Files).FirstOrDefaultAsync(c => c.Id == id);
  }

  public async Task<DownloadConnection> GetConnectionByUrlAsync(string baseUrl) {
    return await context.Connections.Include(c => c.Files).FirstOrDefaultAsync(c => c.BaseUrl == baseUrl);
  }

  public async Task<bool> AddConnectionAsync(DownloadConnection connection) {
    try {
      context.Connections.Add(connection);
      // The connection's and its files' unsaved logs join the insert so one SaveChanges stores
      // everything.
      AddLogs(connection);
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(AddConnectionAsync)}: failed to add connection {connection.Id}.");
      return false;
    }
  }

  public async Task<bool> UpdateConnectionAsync(DownloadConnection connection) {
    try {
      // A tracked instance is saved as it stands, and only a detached one is copied onto the
      // stored row.
      if (context.Entry(connection).State == EntityState.Detached) {
        // Another instance than the one tracked here: its values go to the stored connection.
        var stored = await GetConnectionAsync(connection.Id);
        if (stored == null) {
          return false;
        }
        // SetValues copies scalar properties only, not the Files collection, which is why
        // MergeFiles handles the files separately.
        context.Entry(stored).CurrentValues.SetValues(connection);
        if (connection.Files == null) {
          // With Files null the caller's object gets the stored files, so it holds them after the
          // call.
          connection.Files = stored.Files;
        } else {
          MergeFiles(stored, connection.Files);
        }
      }
      AddLogs(connection);
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(UpdateConnectionAsync)}: failed to update connection {connection.Id}.");
      return false;
    }
  }

  public async Task<bool> DeleteConnectionAsync(DownloadConnection connection) {
    try {
      var stored = await GetConnectionAsync(connection.Id);
      if (stored == null) {
        return false;
      }
      // The downloads go with the connection (cascade), the logs by its id.
      context.Connections.Remove(stored);
      // Logs have no relationship to connections, so the cascade does not reach them and they are
      // removed by a query on the id.
      context.Logs.RemoveRange(await context.Logs.Where(l => l.DownloadConnectionId == stored.Id).ToListAsync());
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(DeleteConnectionAsync)}: failed to delete connection {connection.Id}.");
      return false;
    }
  }

  public async Task<bool> ChangeConnectionIdAsync(DownloadConnection connection, string newId) {
    var oldId = connection.Id;
    try {
      // A tracked key cannot change: store a copy under the new id, move the downloads and logs
      // to it, then drop the old row.
      await using (var transaction = await context.Database.BeginTransactionAsync()) {
        // ToObject builds a new instance from the tracked property values without its collections,
        // so the new row is inserted without Files.
        var moved = (DownloadConnection)context.Entry(connection).CurrentValues.ToObject();
        moved.Id = newId;
        context.Connections.Add(moved);
        // The new row is saved first so the files and logs have an existing connection to point at
        // when they move.
        await context.SaveChangesAsync();
        // ExecuteUpdateAsync runs straight in the database inside the transaction and bypasses the
        // change tracker.
        await context.Files.Where(f => f.DownloadConnectionId == oldId)
          .ExecuteUpdateAsync(s => s.SetProperty(f => f.DownloadConnectionId, newId));
        await context.Logs.Where(l => l.DownloadConnectionId == oldId)
          .ExecuteUpdateAsync(s => s.SetProperty(l => l.DownloadConnectionId, newId));
        // The old row goes last because the cascade would delete any files still pointing at it.
        await context.Connections.Where(c => c.Id == oldId).ExecuteDeleteAsync();
        // When a step throws, the transaction is disposed without a commit and every step rolls
        // back.
        await transaction.CommitAsync();
      }
      // What this context tracks still holds the old id: forget it, give the objects the new id;
      // later saves take them as instances this context does not track.
      context.ChangeTracker.Clear();
      // The caller's objects get the new id in memory to match the rows just moved.
      connection.Id = newId;
      SetConnectionId(connection.RelatedLogs, newId);
      foreach (var file in connection.Files ?? new List<DownloadFile>()) {
        file.DownloadConnectionId = newId;
        SetConnectionId(file.RelatedLogs, newId);
      }
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(ChangeConnectionIdAsync)}: failed to move connection {oldId} to {newId}.");
      // Clearing drops the Added copy, so a later save on this context does not insert it.
      context.ChangeTracker.Clear();
      return false;
    }
  }

  public async Task<bool> UpdateDownloadFileAsync(DownloadFile download) {
    try {
      // TrackedAsync returns null when no download is stored under the id, and then nothing is
      // saved.
      if (await TrackedAsync(download, download.Id) == null) {
        return false;
      }
      AddLogs(download.RelatedLogs);
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(UpdateDownloadFileAsync)}: failed to update download {download.Id}.");
      return false;
    }
  }

  #endregion

  #region Logs

  public async Task<bool> ReplaceConnectionLogByIdAndKeyAsync(DownloadLog log) {
    try {
      var key = log.MessageKey;
      // The condition l.Id != log.Id keeps the log itself when it is already stored. A new log
      // with Id 0 and key "lastRun" removes every stored "lastRun" entry of its connection and is
      // then inserted in their place.
      context.Logs.RemoveRange(await context.Logs
        .Where(l => l.DownloadConnectionId == log.DownloadConnectionId && l.MessageKey == key && l.Id != log.Id)
        .ToListAsync());
      AddLogs(new[] { log });
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(ReplaceConnectionLogByIdAndKeyAsync)}: failed to save log {log.MessageKey} of connection {log.DownloadConnectionId}.");
      return false;
    }
  }

  public async Task<IEnumerable<DownloadLog>> GetConnectionLogAsync(string connectionId, long startId, int limit) {
    // With startId 0 the filter on Id is off. With startId 120 and limit 50, Ids from 120 downward
    // are returned, at most 50 of them.
    return await context.Logs
      .Where(l => l.DownloadConnectionId == connectionId && (startId == 0 || l.Id <= startId))
      .OrderByDescending(l => l.Id)
      .Take(limit)
      .ToListAsync();
  }

  public async Task<DownloadLog> GetLastConnectionLogByKeyAsync(string connectionId, string key) {
    return await context.Logs
      .Where(l => l.DownloadConnectionId == connectionId && l.MessageKey == key)
      .OrderByDescending(l => l.Id)
      .FirstOrDefaultAsync();
  }

  public async Task<bool> DeleteAllConnectionLogsBeforeAsync(DateTime before) {
    // ExecuteDeleteAsync deletes at once without SaveChanges and returns the row count, so the
    // result is true when at least one row went.
    return await context.Logs.Where(l => l.LogTime < before).ExecuteDeleteAsync() > 0;
  }

  #endregion

  #region Statuses and system access

  public async Task<IEnumerable<DownloadStatus>> GetDownloadStatusesAsync() {
    return await context.Statuses.ToListAsync();
  }

  public async Task<SystemAccess> GetSystemAccessAsync(SystemAccess.SysKeys key) {
    // SystemAccess rows are keyed by the enum member's name as a string.
    return await context.SystemAccess.FindAsync(key.ToString());
  }

  public async Task<bool> AddSystemAccessAsync(SystemAccess access) {
    try {
      context.SystemAccess.Add(access);
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(AddSystemAccessAsync)}: failed to add system access {access.Key}.");
      return false;
    }
  }

  public async Task<bool> UpdateSystemAccessAsync(SystemAccess access) {
    try {
      if (await TrackedAsync(access, access.Key) == null) {
        return false;
      }
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(UpdateSystemAccessAsync)}: failed to update system access {access.Key}.");
      return false;
    }
  }

  #endregion

  #region Credentials

  public async Task<IEnumerable<Credential>> GetAppCredentialsAsync() {
    // A non-empty UserLabel marks an app credential, and credentials without a label are left out.
    return await context.Credentials.Where(c => c.UserLabel != null && c.UserLabel != "").ToListAsync();
  }

  public async Task<Credential> GetCredentialAsync(string id) {
    return await context.Credentials.FindAsync(id);
  }

  public async Task<bool> SaveCredentialAsync(Credential credential) {
    try {
      // Acts as an upsert on Id: the values are copied onto a stored credential, or the credential
      // is added when none is stored.
      if (await TrackedAsync(credential, credential.Id) == null) {
        context.Credentials.Add(credential);
      }
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(SaveCredentialAsync)}: failed to save credential {credential.Id}.");
      return false;
    }
  }

  public async Task<bool> DeleteCredentialAsync(string id) {
    try {
      var stored = await context.Credentials.FindAsync(id);
      if (stored == null) {
        return false;
      }
      context.Credentials.Remove(stored);
      await context.SaveChangesAsync();
      return true;
    } catch (Exception ex) {
      logger.LogError(ex, $"{nameof(DeleteCredentialAsync)}: failed to delete credential {id}.");
      return false;
    }
  }

  #endregion

  #region Metadata

  public string SerializeMetaData(Dictionary<string, object> metaData) {
    return JsonConvert.SerializeObject(metaData);
  }

  public Dictionary<string, object> DeserializeMetaData(string metaData) {
    // Json.NET reads ISO date strings back as DateTime.
    return JsonConvert.DeserializeObject<Dictionary<string, object>>(metaData);
  }

  #endregion

  #region Private methods

  /// <summary>
  /// The instance this context tracks for the entity: the entity itself, or the stored one given
  /// the entity's values; null when nothing is stored under the key.
  /// </summary>
  private async Task<T> TrackedAsync<T>(T entity, object key) where T : class {
    // A tracked entity is already seen by SaveChanges, so nothing needs copying.
    if (context.Entry(entity).State != EntityState.Detached) {
      return entity;
    }
    // FindAsync looks among tracked entities before querying the database.
    var stored = await context.Set<T>().FindAsync(key);
    if (stored != null) {
      context.Entry(stored).CurrentValues.SetValues(entity);
    }
    return stored;
  }

  /// <summary>
  /// Gives the stored connection the files of another instance: new ones are added, known ones
  /// take the instance's values, missing ones are removed.
  /// </summary>
  private void MergeFiles(DownloadConnection stored, ICollection<DownloadFile> files) {
    // ToList copies the matches first, so removing them does not change the collection being
    // enumerated.
    foreach (var file in stored.Files.Where(s => !files.Any(f => f.Id == s.Id)).ToList()) {
      stored.Files.Remove(file);
    }
    foreach (var file in files.ToList()) {
      // Id 0 marks a download not yet saved. It is attached to the stored connection and gets its
      // Id on save.
      if (file.Id == 0) {
        file.Connection = stored;
        stored.Files.Add(file);
      } else if (stored.Files.FirstOrDefault(s => s.Id == file.Id) is { } storedFile && storedFile != file) {
        context.Entry(storedFile).CurrentValues.SetValues(file);
      }
    }
  }

  /// <summary>
  /// Queues the connection's and its files' logs not yet saved; saving gives them their Ids.
  /// </summary>
  private void AddLogs(DownloadConnection connection) {
    AddLogs(connection.RelatedLogs);
    foreach (var file in connection.Files ?? new List<DownloadFile>()) {
      AddLogs(file.RelatedLogs);
    }
  }

  private void AddLogs(IEnumerable<DownloadLog> logs) {
    // Logs with a nonzero Id are already stored and are skipped, so they are not inserted twice.
    foreach (var log in logs.Where(l => l.Id == 0)) {
      context.Logs.Add(log);
    }
  }

  private static void SetConnectionId(IEnumerable<DownloadLog> logs, string connectionId) {
    foreach (var log in logs) {
      log.DownloadConnectionId = connectionId;
    }
  }

  #endregion

  public void Dispose() {
    // Each repository builds its own context in the constructor and disposes it here.
    context.Dispose();
  }
}
