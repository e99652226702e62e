/*
 * Drives the downloader's gRPC connection channel end to end against a local IndexSite web server.
 * DownloadTests use the shared ServiceHost fixture to check that queued work is refused there and
 * to exercise the file-read and ignore/retry actions. LicensedDownloadTests run the host in this
 * process with a test licence, so files really are written, retried, cancelled, deleted and
 * cleaned up. Both classes go through DownloadSteps, which adds a connection writing to a fresh
 * temp folder, refreshes it and polls GetConnections until the wanted state shows. DownloadStates
 * gives the status strings the assertions compare against.
 */
using System.Runtime.InteropServices;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PelroLor.Downloader.Service;
using PelroLor.Downloader.Service.ConnectionServices;
using PelroLor.Downloader.ServiceDefinitions;
using Xunit;

namespace PelroLor.Downloader.Tests;

/// <summary>Download actions through the started service, which is unlicensed (evaluation mode).</summary>
public class DownloadTests : IClassFixture<ServiceHost>, IDisposable {
  private readonly ServiceHost host;
  private readonly DownloadSteps steps;

  public DownloadTests(ServiceHost host) {
    this.host = host;
    // xUnit builds a new test class instance for each test, so each test gets its own
    // DownloadSteps, and its temp folders are deleted when that test ends.
    steps = new DownloadSteps(host.Invoker);
  }

  public void Dispose() => steps.Dispose();

  [Fact]
  public async Task EvaluationModeQueuesButWritesNothing() {
    using var site = new IndexSite();
    site.Put("eval-a.txt", "alpha");
    site.Put("eval-b.txt", "beta");
    // RefreshedAsync sorts the downloads by title, so [0] is eval-a.txt.
    var c = await steps.RefreshedAsync(await steps.AddAsync(site), 2);
    await steps.ActAsync(c.Downloads[0], DownloadAction.Queue);
    await steps.ConnectionActAsync(c.Id, ConnectionAction.Download);
    // Waits until the service's captured output has the not-licensed line for each download's full
    // URL, built from the site URL followed by the title.
    await steps.PollAsync(() => Task.FromResult(c.Downloads.All(d => host.Output.Contains($"{site.Url}{d.Title} not started, the service is not licensed"))));
    // A refused download is expected to stay in Wait rather than move to a retry or failed state.
    foreach (var d in c.Downloads) await steps.WaitForAsync(d, DownloadStates.Wait);
    Assert.Empty(Directory.GetFiles(c.Downloadpath));
  }

  [Fact]
  public async Task GetDownloadFileWantsAFileAndTheGetFileAction() {
    using var site = new IndexSite();
    site.Put("nofile.txt", "alpha");
    var d = (await steps.RefreshedAsync(await steps.AddAsync(site), 1)).Downloads[0];
    // The file was never downloaded, so even the correct GetFile action gets NotFound.
    var e = await Assert.ThrowsAsync<RpcException>(() => steps.ReadFileAsync(d));
    Assert.Equal(StatusCode.NotFound, e.StatusCode);
    // Any action other than GetFile is rejected as InvalidArgument before the file is looked at.
    e = await Assert.ThrowsAsync<RpcException>(() => steps.ReadFileAsync(d, DownloadAction.Queue));
    Assert.Equal(StatusCode.InvalidArgument, e.StatusCode);
  }

  [Fact]
  public async Task IgnoreTakesAWaitingDownloadAndRetryBringsItBack() {
    using var site = new IndexSite();
    site.Put("ignored.txt", "alpha");
    var d = (await steps.RefreshedAsync(await steps.AddAsync(site), 1)).Downloads[0];
    // Retry on a download that is still waiting leaves it in Wait; only after Ignore does Retry
    // move it to WillRetry and log the re-queue.
    await steps.ActAsync(d, DownloadAction.Retry);
    Assert.Equal(DownloadStates.Wait, (await steps.FindAsync(d)).Status);
    await steps.ActAsync(d, DownloadAction.Ignore);
    Assert.Equal(DownloadStates.Ignore, (await steps.FindAsync(d)).Status);
    await steps.ActAsync(d, DownloadAction.Retry);
    Assert.Equal(DownloadStates.WillRetry, (await steps.FindAsync(d)).Status);
    Assert.Contains(await steps.LogAsync(d.Connectionid), l => l.Message == "ignored.txt re-queued.");
  }
}

/// <summary>Real downloads: the service's host in this process with the test's own licence.</summary>
[Collection(nameof(InProcessService))]
public class LicensedDownloadTests : IDisposable {
  /// <summary>
  /// Direct libc calls for named pipes, so these tests need a Unix-like platform.
  /// </summary>
  [DllImport("libc")]
  private static extern int mkfifo(string path, uint mode);
  [DllImport("libc")]
  private static extern int open(string path, int flags);

  // Opened without the file lock that FileStream takes, which the service's own lock would refuse
  private static FileStream OpenPipe(string path) =>
    new(new Microsoft.Win32.SafeHandles.SafeFileHandle(open(path, 0), true), FileAccess.Read);

  private readonly InProcessService service;
  private readonly DownloadSteps steps;

  public LicensedDownloadTests(InProcessService service) {
    this.service = service;
    steps = new DownloadSteps(service.Invoker);
  }

  public void Dispose() => steps.Dispose();

  [Fact]
  public async Task QueueAndDownloadAllWriteTheFilesAndComplete() {
    using var site = new IndexSite();
    site.Put("one.txt", "first");
    site.Put("two.txt", "second");
    var c = await steps.RefreshedAsync(await steps.AddAsync(site), 2);
    await steps.ActAsync(c.Downloads[0], DownloadAction.Queue);
    // Queueing one download starts only that one; the second stays in Wait until the
    // connection-level Download action.
    var done = await steps.WaitForAsync(c.Downloads[0], DownloadStates.Complete);
    Assert.True(done.Isavailable);
    Assert.Equal(DownloadStates.Wait, (await steps.FindAsync(c.Downloads[1])).Status);
    await steps.ConnectionActAsync(c.Id, ConnectionAction.Download);
    await steps.WaitForAsync(c.Downloads[1], DownloadStates.Complete);
    Assert.Equal("first", File.ReadAllText(Path.Combine(c.Downloadpath, "one.txt")));
    Assert.Equal("second", File.ReadAllText(Path.Combine(c.Downloadpath, "two.txt")));
    var log = await steps.LogAsync(c.Id);
    Assert.Contains(log, l => l.Key == "DOWNLOAD" && l.Message == $"one.txt successfully downloaded to {Path.Combine(c.Downloadpath, "one.txt")}.");
  }

  [Fact]
  public async Task GetDownloadFileStreamsTheDownloadedBytes() {
    using var site = new IndexSite();
    // 3 MiB of 'x' followed by a marker, so the comparison proves the streamed chunks are joined
    // in order right to the end.
    var content = new string('x', 3 * 1024 * 1024) + "end";
    site.Put("big.txt", content);
    var d = await DownloadedAsync(site);
    Assert.Equal(content, System.Text.Encoding.UTF8.GetString(await steps.ReadFileAsync(d)));
  }

  [Fact]
  public async Task WithoutOverwriteAnExistingFileGetsANumberedName() {
    using var site = new IndexSite();
    site.Put("same.txt", "new");
    var c = await steps.RefreshedAsync(await steps.AddAsync(site), 1);
    // same.txt and same_2.txt are both taken, so with overwrite off the new file is expected to
    // land at same_3.txt and leave the old ones untouched.
    File.WriteAllText(Path.Combine(c.Downloadpath, "same.txt"), "old");
    File.WriteAllText(Path.Combine(c.Downloadpath, "same_2.txt"), "old 2");
    await steps.ActAsync(c.Downloads[0], DownloadAction.Queue);
    await steps.WaitForAsync(c.Downloads[0], DownloadStates.Complete);
    Assert.Equal("old", File.ReadAllText(Path.Combine(c.Downloadpath, "same.txt")));
    Assert.Equal("new", File.ReadAllText(Path.Combine(c.Downloadpath, "same_3.txt")));
  }

  [Fact]
  public async Task AnHttpErrorFromTheSiteLeavesNoFileAndWillRetry() {
    using var site = new IndexSite();
    site.Put("gone.txt", "alpha");
    var c = await steps.RefreshedAsync(await steps.AddAsync(site), 1);
    // The refresh has already listed the file, so deleting it now makes the download request get a
    // 404 from the site.
    File.Delete(Path.Combine(site.Folder, "gone.txt"));
    await steps.ActAsync(c.Downloads[0], DownloadAction.Queue);
    await steps.WaitForAsync(c.Downloads[0], DownloadStates.WillRetry);
    Assert.Empty(Directory.GetFiles(c.Downloadpath));
    Assert.Contains(await steps.LogAsync(c.Id), l => l.Key == "RETRY" && l.Message.Contains("404"));
  }

  [Fact]
  public async Task FailedDownloadsAreRetriedThenFailThenRetryResetsTheCount() {
    using var site = new IndexSite();
    site.Put("broken.txt", "alpha");
    var c = await steps.RefreshedAsync(await steps.AddAsync(site), 1);
    var d = c.Downloads[0];
    // From here on, every request to the site answers 500, so each queued attempt fails.
    site.FailWith = System.Net.HttpStatusCode.InternalServerError;
    // The retry limit comes from the in-process host's own settings. For example, with 3 the loop
    // queues three times and sees counts 1, 2, 3, and the fourth queue ends in Failed.
    int retries = service.Services.GetRequiredService<IOptions<DownloaderSettings>>().Value.MaximumRetries;
    for (int i = 0; i < retries; i++) {
      await steps.ActAsync(d, DownloadAction.Queue);
      // Each failed attempt raises the stored retry count by one. The count is read through the
      // data service, not through gRPC.
      await steps.PollAsync(async () => await RetriesAsync(d) == i + 1);
      Assert.Equal(DownloadStates.WillRetry, (await steps.FindAsync(d)).Status);
    }
    await steps.ActAsync(d, DownloadAction.Queue);
    await steps.WaitForAsync(d, DownloadStates.Failed);
    Assert.Contains(await steps.LogAsync(c.Id), l => l.Key == "FAIL" && l.Message.Contains("max retries reached"));
    await steps.ActAsync(d, DownloadAction.Retry);
    Assert.Equal(DownloadStates.WillRetry, (await steps.FindAsync(d)).Status);
    // Retry after Failed sets the stored count back to 0 as well as the status.
    Assert.Equal(0, await RetriesAsync(d));
  }

  [Fact]
  public async Task CancelTakesAQueuedDownloadOffAndStopsARunningOne() {
    // Each worker writes into a pipe that this test reads, so it runs until the test reads on
    using var site = new IndexSite();
    // One pipe for each concurrent download slot, so every worker is blocked at once and the extra
    // download has no free worker.
    int workers = service.Services.GetRequiredService<IOptions<DownloaderSettings>>().Value.MaxConcurrentDownloads;
    // Overwrite is on because the pipes already sit at the target names; without it the service
    // would write to numbered names instead of into the pipes.
    var c = await steps.AddAsync(site, true);
    var pipes = Enumerable.Range(0, workers).Select(i => Path.Combine(c.Downloadpath, $"slow{i}.bin")).ToList();
    foreach (var pipe in pipes) {
      site.Put(Path.GetFileName(pipe), new string('x', 1024 * 1024));
      // The mode string is parsed as octal 644; mkfifo returns 0 when the pipe is created.
      Assert.Equal(0, mkfifo(pipe, Convert.ToUInt32("644", 8)));
    }
    site.Put("waiting.txt", "alpha");
    // Ordinal sorting puts waiting.txt after all the slow*.bin names, so Last() is the download
    // that finds no free worker.
    c = await steps.RefreshedAsync(c, workers + 1);
    var waiting = c.Downloads.Last();
    foreach (var d in c.Downloads.SkipLast(1)) await steps.ActAsync(d, DownloadAction.Queue);
    foreach (var d in c.Downloads.SkipLast(1)) await steps.WaitForAsync(d, DownloadStates.InProgress);
    // The extra download is queued while every worker is busy and is cancelled before it can
    // start.
    await steps.ActAsync(waiting, DownloadAction.Queue);
    await steps.ActAsync(waiting, DownloadAction.Cancel);
    // Opening the read end lets the worker's writes go through. The first 16384 bytes prove data
    // is flowing before the cancel is sent.
    using (var reader = OpenPipe(pipes[0])) {
      Assert.Equal(16384, await reader.ReadAtLeastAsync(new byte[16384], 16384));
      await steps.ActAsync(c.Downloads[0], DownloadAction.Cancel);
      // The rest of the pipe is drained so the worker is not left blocked on a write and can
      // finish with the cancel.
      await reader.CopyToAsync(Stream.Null);
    }
    await steps.WaitForAsync(c.Downloads[0], DownloadStates.WillRetry);
    // The cancelled running download's target, here the pipe itself, is expected to be removed.
    Assert.False(File.Exists(pipes[0]));
    // The other pipes are drained so their downloads can run to Complete.
    foreach (var pipe in pipes.Skip(1)) using (var reader = OpenPipe(pipe)) await reader.CopyToAsync(Stream.Null);
    foreach (var d in c.Downloads.Skip(1).SkipLast(1)) await steps.WaitForAsync(d, DownloadStates.Complete);
    // The download cancelled while still queued also ends in WillRetry and never writes its file.
    Assert.Equal(DownloadStates.WillRetry, (await steps.FindAsync(waiting)).Status);
    Assert.False(File.Exists(Path.Combine(c.Downloadpath, "waiting.txt")));
    Assert.Contains(await steps.LogAsync(c.Id), l => l.Message == "waiting.txt download cancelled, will retry.");
  }

  [Fact]
  public async Task DeleteFileRemovesTheFileAndDeleteRemovesTheRecordOnly() {
    using var site = new IndexSite();
    site.Put("kept.txt", "alpha");
    var d = await DownloadedAsync(site);
    var file = Path.Combine((await steps.ConnectionAsync(d.Connectionid)).Downloadpath, "kept.txt");
    // DeleteFile removes the file from disk and marks the record unavailable, so reading it
    // afterwards gives NotFound.
    await steps.ActAsync(d, DownloadAction.DeleteFile);
    Assert.False(File.Exists(file));
    Assert.False((await steps.FindAsync(d)).Isavailable);
    Assert.Equal(StatusCode.NotFound, (await Assert.ThrowsAsync<RpcException>(() => steps.ReadFileAsync(d))).StatusCode);
    // The file is written back so the test can show that Delete removes only the record and leaves
    // the disk alone.
    File.WriteAllText(file, "alpha");
    await steps.ActAsync(d, DownloadAction.Delete);
    Assert.Null(await steps.FindAsync(d));
    Assert.True(File.Exists(file));
  }

  [Fact]
  public async Task RefreshCleansUpFilesOlderThanTheConnectionAllows() {
    using var site = new IndexSite();
    site.Put("old.txt", "alpha");
    var d = await DownloadedAsync(site);
    var c = await steps.ConnectionAsync(d.Connectionid);
    var file = Path.Combine(c.Downloadpath, "old.txt");
    // The file is backdated 3 days and the limit is set to 2, so the next refresh counts it as too
    // old.
    File.SetLastWriteTime(file, DateTime.Now.AddDays(-3));
    c.Cleanupafterdays = 2;
    c.Downloads.Clear();
    await new ConnectionChannel.ConnectionChannelClient(service.Invoker).UpdateConnectionAsync(c);
    // Cleanup runs as part of the refresh; the test then polls until the file is gone and the
    // record is marked unavailable.
    await steps.ConnectionActAsync(c.Id, ConnectionAction.Refresh);
    await steps.PollAsync(() => Task.FromResult(!File.Exists(file)));
    await steps.PollAsync(async () => !(await steps.FindAsync(d)).Isavailable);
    Assert.Contains(await steps.LogAsync(c.Id), l => l.Message == $"old.txt download file older than 2 days, deleted {file}.");
  }

  /// <summary>
  /// Adds a one-file connection, queues the file and returns the download once it reaches Complete;
  /// only the licensed class can reach that state.
  /// </summary>
  private async Task<DownloadOp> DownloadedAsync(IndexSite site) {
    var d = (await steps.RefreshedAsync(await steps.AddAsync(site), 1)).Downloads[0];
    await steps.ActAsync(d, DownloadAction.Queue);
    return await steps.WaitForAsync(d, DownloadStates.Complete);
  }

  /// <summary>
  /// Reads the stored retry count through IDataService inside a DI scope of the in-process host,
  /// bypassing the gRPC channel.
  /// </summary>
  private async Task<int> RetriesAsync(DownloadOp d) {
    using var scope = service.Services.CreateScope();
    var c = await scope.ServiceProvider.GetRequiredService<IDataService>().GetConnectionAsync(d.Connectionid);
    return c.Files.Single(f => f.Id == d.Id).NumberOfRetries;
  }
}

/// <summary>The steps both classes take: a connection to an index site, refresh, actions, polling.</summary>
public class DownloadSteps : IDisposable {
  private readonly ConnectionChannel.ConnectionChannelClient client;
  /// <summary>
  /// Download folders made by AddAsync, deleted in Dispose.
  /// </summary>
  private readonly List<string> folders = new();

  public DownloadSteps(CallInvoker invoker) {
    client = new ConnectionChannel.ConnectionChannelClient(invoker);
  }

  public async Task<Connection> AddAsync(IndexSite site, bool overwrite = false) {
    // Each connection gets its own fresh temp folder, so assertions on folder contents see only
    // that test's files.
    var path = Directory.CreateTempSubdirectory("pelrolor-downloads-").FullName;
    folders.Add(path);
    // The connection returned here is the one the service stores, and the other steps use its Id.
    return await client.AuthenticateConnectionAsync(new Connection {
      Name = "downloads " + site.Url, Baseurl = site.Url, Providertype = "HtmlIndex", Downloadpath = path, Overwritefiles = overwrite
    });
  }

  /// <summary>
  /// Triggers a refresh and polls until the connection lists exactly the expected number of
  /// downloads. It then reorders them by ordinal title so tests can index by name; for example,
  /// one.txt and two.txt become [0] and [1].
  /// </summary>
  public async Task<Connection> RefreshedAsync(Connection c, int downloads) {
    await ConnectionActAsync(c.Id, ConnectionAction.Refresh);
    Connection refreshed = null;
    // The assignment inside the lambda keeps the last polled connection, which is the one that
    // matched the count.
    await PollAsync(async () => (refreshed = await ConnectionAsync(c.Id)).Downloads.Count == downloads);
    var sorted = refreshed.Downloads.OrderBy(d => d.Title, StringComparer.Ordinal).ToList();
    refreshed.Downloads.Clear();
    refreshed.Downloads.AddRange(sorted);
    return refreshed;
  }

  public async Task<Connection> ConnectionAsync(string id) =>
    (await client.GetConnectionsAsync(new ConnectionRequest())).Connections.Single(c => c.Id == id);

  /// <summary>
  /// Returns null once the download record is gone, which the Delete test relies on.
  /// </summary>
  public async Task<DownloadOp> FindAsync(DownloadOp d) =>
    (await ConnectionAsync(d.Connectionid)).Downloads.SingleOrDefault(x => x.Id == d.Id);

  /// <summary>
  /// Polls until the download shows the given status and returns that last snapshot of it.
  /// </summary>
  public async Task<DownloadOp> WaitForAsync(DownloadOp d, string status) {
    DownloadOp found = null;
    await PollAsync(async () => (found = await FindAsync(d)).Status == status);
    return found;
  }

  public async Task ActAsync(DownloadOp d, DownloadAction action) =>
    await client.PerformDownloadActionAsync(new DownloadActionRequest { Id = d.Id, Connectionid = d.Connectionid, Action = action });

  public async Task ConnectionActAsync(string id, ConnectionAction action) =>
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = action });

  public async Task<IList<LogEntry>> LogAsync(string connectionId) =>
    (await client.GetConnectionLogAsync(new ConnectionLogRequest { Connectionid = connectionId, Limit = 100 })).Logs;

  /// <summary>
  /// Streams GetDownloadFile and appends each chunk's bytes in arrival order. Errors such as
  /// NotFound surface as RpcException while reading the stream.
  /// </summary>
  public async Task<byte[]> ReadFileAsync(DownloadOp d, DownloadAction action = DownloadAction.GetFile) {
    using var call = client.GetDownloadFile(new DownloadActionRequest { Id = d.Id, Connectionid = d.Connectionid, Action = action });
    var bytes = new MemoryStream();
    await foreach (var chunk in call.ResponseStream.ReadAllAsync()) chunk.Data.WriteTo(bytes);
    return bytes.ToArray();
  }

  public void Dispose() {
    // Recursive delete, because each folder holds the downloaded files.
    foreach (var folder in folders) Directory.Delete(folder, true);
  }

  /// <summary>
  /// Fails the test when ServiceHost.PollAsync gives up before the condition is true.
  /// </summary>
  public async Task PollAsync(Func<Task<bool>> done) =>
    Assert.True(await ServiceHost.PollAsync(done, d => d), "Not reached in 30 s.");
}

/// <summary>Status names as the service sends them.</summary>
public static class DownloadStates {
  /// <summary>
  /// nameof keeps these strings equal to the enum member names the service sends as status text.
  /// </summary>
  public const string Wait = nameof(Data.Models.DownloadStatusCode.Wait);
  public const string InProgress = nameof(Data.Models.DownloadStatusCode.InProgress);
  public const string WillRetry = nameof(Data.Models.DownloadStatusCode.WillRetry);
  public const string Failed = nameof(Data.Models.DownloadStatusCode.Failed);
  public const string Complete = nameof(Data.Models.DownloadStatusCode.Complete);
  public const string Ignore = nameof(Data.Models.DownloadStatusCode.Ignore);
}
