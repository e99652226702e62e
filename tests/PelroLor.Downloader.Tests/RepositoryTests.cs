/*
 * Exercises DownloadRepository directly against a SQLite file made for this class.
 * RepositoryDatabase initialises the repository's database name once per class. It hands out new
 * repository instances, so each using block acts as its own unit of work. The tests cover saving
 * connections with nested files and logs, log paging and per-key replacement, saving entities
 * loaded by another instance, moving and deleting connections, status seeding, metadata round
 * trips and credentials.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using PelroLor.Downloader.Data.Data;
using PelroLor.Downloader.Data.Models;
using Xunit;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// A fresh database beside the tests, named for the class and deleted afterwards. The database
/// path is static, so these tests run apart from the others.
/// </summary>
public class RepositoryDatabase : IDisposable {
  /// <summary>
  /// A GUID in the name keeps each run's database apart from leftovers of earlier runs.
  /// </summary>
  public string Name { get; } = "repository-tests-" + Guid.NewGuid().ToString("N");

  public RepositoryDatabase() {
    DownloadRepository.Initialize(Name);
  }

  public DownloadRepository Open() => new(NullLogger<IDownloadRepository>.Instance);

  public void Dispose() {
    // Pooled SQLite connections can keep the file open, so the pools are cleared before the file
    // is deleted.
    SqliteConnection.ClearAllPools();
    File.Delete(Path.Combine(AppContext.BaseDirectory, Name + ".db"));
  }
}

[CollectionDefinition(nameof(RepositoryTests), DisableParallelization = true)]
public class RepositoryCollection { }

/// <summary>
/// Joins the non-parallel collection defined above, so the static database name is not switched
/// while these tests run.
/// </summary>
[Collection(nameof(RepositoryTests))]
public class RepositoryTests : IClassFixture<RepositoryDatabase> {
  private readonly RepositoryDatabase db;

  public RepositoryTests(RepositoryDatabase db) {
    this.db = db;
  }

  /// <summary>
  /// Each connection gets its own GUID id and a base URL built from it, so tests sharing one
  /// database never find each other's rows, even in a lookup by URL.
  /// </summary>
  private static DownloadConnection NewConnection(params string[] files) {
    var id = Guid.NewGuid().ToString("D");
    return new DownloadConnection {
      Id = id, Name = "Reports", ProviderType = "HtmlIndex", BaseUrl = $"http://127.0.0.1/{id}/",
      Files = files.Select(f => new DownloadFile { FileUrl = f, FriendlyName = f, StatusCode = DownloadStatusCode.Wait }).ToList()
    };
  }

  private static DownloadLog Log(string connectionId, DownloadLog.MessageKeys key, string message) =>
    new() { DownloadConnectionId = connectionId, Key = key, Message = message };

  [Fact]
  public async Task ConnectionSavesWithFilesAndLogsOnceAndLoadsBack() {
    var connection = NewConnection("a.csv");
    connection.RelatedLogs.Add(Log(connection.Id, DownloadLog.MessageKeys.AUTH, "signed in"));
    connection.Files.First().RelatedLogs.Add(Log(connection.Id, DownloadLog.MessageKeys.ADD, "a.csv found"));
    using (var repository = db.Open()) {
      Assert.True(await repository.AddConnectionAsync(connection));
      Assert.All(connection.RelatedLogs.Concat(connection.Files.First().RelatedLogs), l => Assert.NotEqual(0, l.Id));
      // Updating right after the add must not store the logs again; the count of 2 checked below
      // depends on that.
      Assert.True(await repository.UpdateConnectionAsync(connection));
    }

    using (var repository = db.Open()) {
      var loaded = await repository.GetConnectionByUrlAsync(connection.BaseUrl);
      var file = Assert.Single(loaded.Files);
      Assert.Same(loaded, file.Connection);
      Assert.Equal(DownloadStatusCode.Wait, file.StatusCode);
      // One connection log plus one file log are expected, both read back through the connection's
      // log.
      Assert.Equal(2, (await repository.GetConnectionLogAsync(connection.Id, 0, 10)).Count());
    }
  }

  [Fact]
  public async Task ReplaceByKeyKeepsOneEntryAndLogPagesNewestFirst() {
    var connection = NewConnection();
    for (int i = 1; i <= 4; i++) {
      connection.RelatedLogs.Add(Log(connection.Id, DownloadLog.MessageKeys.ADD, $"file {i}"));
    }
    using var repository = db.Open();
    await repository.AddConnectionAsync(connection);
    // Replacing by key twice must leave a single QUEUE entry, so "first refresh" is absent from
    // the pages below.
    Assert.True(await repository.ReplaceConnectionLogByIdAndKeyAsync(Log(connection.Id, DownloadLog.MessageKeys.QUEUE, "first refresh")));
    Assert.True(await repository.ReplaceConnectionLogByIdAndKeyAsync(Log(connection.Id, DownloadLog.MessageKeys.QUEUE, "second refresh")));

    // Offset 0 starts at the newest entry; the page of 2 holds the QUEUE entry and then "file 4".
    var newest = (await repository.GetConnectionLogAsync(connection.Id, 0, 2)).ToList();
    Assert.Equal(new[] { "second refresh", "file 4" }, newest.Select(l => l.Message));
    // A non-zero id pages back from there, giving the older entries newest first.
    var older = await repository.GetConnectionLogAsync(connection.Id, newest[1].Id - 1, 10);
    Assert.Equal(new[] { "file 3", "file 2", "file 1" }, older.Select(l => l.Message));
    Assert.Equal("second refresh", (await repository.GetLastConnectionLogByKeyAsync(connection.Id, "QUEUE")).Message);
  }

  [Fact]
  public async Task DownloadLoadedInAnotherScopeSaves() {
    var connection = NewConnection("b.zip");
    using (var repository = db.Open()) {
      await repository.AddConnectionAsync(connection);
    }
    DownloadFile download;
    using (var repository = db.Open()) {
      // The download is loaded by one repository instance and saved through another after the
      // first is disposed.
      download = (await repository.GetConnectionAsync(connection.Id)).Files.Single();
    }

    download.StatusCode = DownloadStatusCode.Complete;
    download.RelatedLogs.Add(Log(connection.Id, DownloadLog.MessageKeys.DOWNLOAD, "b.zip downloaded"));
    using (var repository = db.Open()) {
      Assert.True(await repository.UpdateDownloadFileAsync(download));
      Assert.NotEqual(0, download.RelatedLogs.Single().Id);
    }

    using (var repository = db.Open()) {
      Assert.Equal(DownloadStatusCode.Complete, (await repository.GetConnectionAsync(connection.Id)).Files.Single().StatusCode);
    }
  }

  [Fact]
  public async Task UpdateWithFilesNullKeepsStoredFilesAndRemovedFilesGo() {
    var connection = NewConnection("c.csv", "d.csv");
    using (var repository = db.Open()) {
      await repository.AddConnectionAsync(connection);
    }

    using (var repository = db.Open()) {
      // The stored connection is loaded into this repository instance before the update is sent
      // with a fresh object.
      await repository.GetConnectionAsync(connection.Id);
      var request = new DownloadConnection { Id = connection.Id, Name = "Renamed", ProviderType = "HtmlIndex", BaseUrl = connection.BaseUrl };
      // The request has no files of its own; the update keeps the stored two and fills them into
      // request.Files.
      Assert.True(await repository.UpdateConnectionAsync(request));
      Assert.Equal(2, request.Files.Count);

      request.Files.Remove(request.Files.First(f => f.FileUrl == "c.csv"));
      // Removing a file from the list and updating again deletes that file from the store.
      Assert.True(await repository.UpdateConnectionAsync(request));
    }

    using (var repository = db.Open()) {
      var loaded = await repository.GetConnectionAsync(connection.Id);
      Assert.Equal("Renamed", loaded.Name);
      Assert.Equal("d.csv", loaded.Files.Single().FileUrl);
    }
  }

  [Fact]
  public async Task ChangeIdMovesFilesAndLogsAndDeleteRemovesThem() {
    var connection = NewConnection("e.csv");
    connection.RelatedLogs.Add(Log(connection.Id, DownloadLog.MessageKeys.AUTH, "signed in"));
    string oldId = connection.Id, newId = Guid.NewGuid().ToString("D");
    using (var repository = db.Open()) {
      await repository.AddConnectionAsync(connection);
      var loaded = await repository.GetConnectionAsync(oldId);
      // The id change must be followed by an update for it to persist, and the files and logs move
      // to the new id with it.
      Assert.True(await repository.ChangeConnectionIdAsync(loaded, newId));
      Assert.True(await repository.UpdateConnectionAsync(loaded));
    }

    using (var repository = db.Open()) {
      Assert.Null(await repository.GetConnectionAsync(oldId));
      var moved = await repository.GetConnectionAsync(newId);
      Assert.Equal(newId, moved.Files.Single().DownloadConnectionId);
      Assert.Single(await repository.GetConnectionLogAsync(newId, 0, 10));

      Assert.True(await repository.DeleteConnectionAsync(moved));
      Assert.Null(await repository.GetConnectionAsync(newId));
      Assert.Empty(await repository.GetConnectionLogAsync(newId, 0, 10));
    }
  }

  [Fact]
  public async Task StatusesAreSeededOnceAndMetaDataTimestampReadsBackAsDateTime() {
    // Initialising a second time must not seed the statuses again; the comparison below expects
    // each enum name exactly once.
    DownloadRepository.Initialize(db.Name);
    using var repository = db.Open();
    var statuses = await repository.GetDownloadStatusesAsync();
    Assert.Equal(Enum.GetNames<DownloadStatusCode>().Order(), statuses.Select(s => s.Code).Order());
    Assert.All(statuses, s => Assert.False(string.IsNullOrWhiteSpace(s.Description)));

    // This DateTime has no kind set, and it must come back out of the serialised metadata as a
    // DateTime equal to the original.
    var timestamp = new DateTime(2021, 3, 14, 9, 30, 0);
    var metaData = repository.DeserializeMetaData(repository.SerializeMetaData(new Dictionary<string, object> { { "timestamp", timestamp } }));
    Assert.Equal(timestamp, metaData["timestamp"]);
  }

  [Fact]
  public async Task CredentialsSaveByIdAndAppCredentialsAreTheLabelledOnes() {
    var id = Guid.NewGuid().ToString("D");
    using var repository = db.Open();
    Assert.True(await repository.SaveCredentialAsync(new Credential { Id = id, Username = "first", EncryptedSecret = "x" }));
    // Saving a second credential with the same id replaces the first. The "App" label is what
    // makes it appear among the app credentials.
    Assert.True(await repository.SaveCredentialAsync(new Credential { Id = id, Username = "app key", EncryptedSecret = "y", UserLabel = "App" }));
    Assert.Equal("app key", (await repository.GetCredentialAsync(id)).Username);
    Assert.Contains(await repository.GetAppCredentialsAsync(), c => c.Id == id);

    Assert.True(await repository.DeleteCredentialAsync(id));
    Assert.Null(await repository.GetCredentialAsync(id));
  }
}
