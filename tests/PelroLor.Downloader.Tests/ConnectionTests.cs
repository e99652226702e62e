/*
 * Drives the service's ConnectionChannel and UpdateChannel over gRPC against HTML index sites
 * served by IndexSite, and checks what each call returns, stores and logs. ConnectionTests shares
 * one started ServiceHost and calls through host.Invoker. It also opens the service's database
 * with DownloadContext to check credentials and file rows and to set access lists. Receive reads a
 * server stream while repeating a trigger until a matching message arrives. AutoUpdateTests starts
 * its own host with AutoUpdateInterval set to 1. ConnectionInProcessTests uses the licensed
 * in-process service for real downloads, the log reaper and stopping a running auto-update.
 * Statuses and log keys are compared as the strings the service returns.
 */
using System.Net;
using System.Net.Sockets;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PelroLor.Downloader.Data.Data;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.ConnectionServices;
using PelroLor.Downloader.ServiceDefinitions;
using Xunit;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// The ConnectionChannel and UpdateChannel jobs of HTML index connections, through the started service.
/// </summary>
public class ConnectionTests : IClassFixture<ServiceHost> {
  /// <summary>
  /// Domain and user name of the test account joined with a backslash. The tests expect this string
  /// as the Sid of the caller's access entries.
  /// </summary>
  private static readonly string Caller = $"{ServiceHost.TestUser.Domain}\\{ServiceHost.TestUser.UserName}";

  private readonly ServiceHost host;
  private readonly ConnectionChannel.ConnectionChannelClient client;
  private readonly UpdateChannel.UpdateChannelClient updates;

  public ConnectionTests(ServiceHost host) {
    this.host = host;
    client = new ConnectionChannel.ConnectionChannelClient(host.Invoker);
    updates = new UpdateChannel.UpdateChannelClient(host.Invoker);
  }

  [Fact]
  public async Task AuthenticateCreatesTheConnectionOnceWithItsCredentialCreateAclAndAuthLog() {
    var system = new SystemChannel.SystemChannelClient(host.Invoker);
    var create = new SystemAccessSetRequest { Key = SystemAccessKey.DownloadDefaults, Accesslist = new AccessList() };
    create.Accesslist.Entries.Add(new AccessEntry { Sid = Caller });
    await system.SetAccessControlListAsync(create);
    try {
      using var site = new IndexSite();
      var added = await Add(site.Url, new NetworkCredential("user1", "secret1"));
      Assert.False(string.IsNullOrEmpty(added.Id));
      // The secret never comes back to the caller. The stored EncryptedSecret must not contain the
      // plain text either.
      Assert.Equal(("user1", ""), (added.Username, added.Secret));
      var listed = await Get(added.Id);
      Assert.Equal(("user1", "", Caller), (listed.Username, listed.Secret, listed.Access.Single().Sid));
      using (var db = Database()) {
        Assert.DoesNotContain("secret1", db.Credentials.Find(added.Id).EncryptedSecret);
      }

      // Adding the same base URL again returns the existing id and takes the new username, so the
      // list holds one connection for the site and two AUTH entries.
      var again = await Add(site.Url, new NetworkCredential("user2", "secret2"));
      Assert.Equal(added.Id, again.Id);
      var all = (await client.GetConnectionsAsync(new ConnectionRequest())).Connections.Where(c => c.Baseurl == site.Url);
      Assert.Equal("user2", all.Single().Username);
      Assert.Equal(2, (await Logs(added.Id)).Count(l => l.Key == "AUTH"));
    } finally {
      await system.SetAccessControlListAsync(new SystemAccessSetRequest { Key = SystemAccessKey.DownloadDefaults, Accesslist = new AccessList() });
    }
  }

  [Fact]
  public async Task UpdateConnectionSavesTheSettingsAndKeepsTheDownloads() {
    using var site = new IndexSite();
    site.Put("a.zip", "a");
    var id = (await Add(site.Url)).Id;
    await Refresh(id);
    // Opened before the update so that Receive can see the message the update sends.
    using var call = updates.SubscribeConnectionUpdates(new IdentifiedRequest { Id = Guid.NewGuid().ToString() });

    var change = await Get(id);
    change.Name = "Renamed";
    change.Downloadpath = site.Folder;
    change.Overwritefiles = true;
    change.Cleanupafterdays = 7;
    change.Emailnotify = true;
    change.Emailto = "ops@example.com";
    change.Access.Add(new AccessEntry { Sid = Caller });
    change.Downloads.Clear();
    // Receive sends the update again each second until the subscription delivers a message for
    // this connection.
    var sent = await Receive(call.ResponseStream, c => c.Id == id, () => client.UpdateConnectionAsync(change).ResponseAsync);

    Assert.Equal("a.zip", sent.Downloads.Single().Title);
    var saved = await Get(id);
    Assert.Equal(("Renamed", site.Folder, true, 7, true, "ops@example.com", Caller, "a.zip"),
      (saved.Name, saved.Downloadpath, saved.Overwritefiles, saved.Cleanupafterdays, saved.Emailnotify, saved.Emailto, saved.Access.Single().Sid, saved.Downloads.Single().Title));
  }

  [Fact]
  public async Task ReauthenticateReplacesTheCredentialAndMovesAChangedId() {
    var right = new NetworkCredential("reader", "right-pass");
    using var site = new IndexSite(right);
    site.Put("a.zip", "a");
    var old = await Add(site.Url, new NetworkCredential("reader", "wrong-pass"));
    await Assert.ThrowsAsync<RpcException>(() => Refresh(old.Id));

    await client.ReauthenticateConnectionAsync(new Connection { Id = old.Id, Baseurl = site.Url, Username = right.UserName, Secret = right.Password, Providerapp = "app" });
    await Refresh(old.Id);
    var current = await Get(old.Id);
    Assert.Equal(("reader", "app", "a.zip"), (current.Username, current.Providerapp, current.Downloads.Single().Title));

    // A fresh id with the same Baseurl: the connection is found by its URL, and the old id
    // disappears from the list.
    var newId = Guid.NewGuid().ToString();
    await client.ReauthenticateConnectionAsync(new Connection { Id = newId, Baseurl = site.Url, Username = right.UserName, Secret = right.Password, Providerapp = "app" });
    var list = (await client.GetConnectionsAsync(new ConnectionRequest())).Connections;
    Assert.DoesNotContain(list, c => c.Id == old.Id);
    var moved = list.Single(c => c.Id == newId);
    Assert.Equal(("reader", "a.zip"), (moved.Username, moved.Downloads.Single().Title));
    Assert.Contains(await Logs(newId), l => l.Key == "AUTH");

    // Appending "none/" gives a base URL that matches no connection.
    var e = await Assert.ThrowsAsync<RpcException>(() => client.ReauthenticateConnectionAsync(new Connection { Id = newId, Baseurl = site.Url + "none/" }).ResponseAsync);
    Assert.Equal(StatusCode.NotFound, e.StatusCode);

    // another connection cannot move to an id that this one holds
    using var other = new IndexSite();
    var second = await Add(other.Url);
    e = await Assert.ThrowsAsync<RpcException>(() => client.ReauthenticateConnectionAsync(new Connection { Id = newId, Baseurl = other.Url, Username = "", Secret = "" }).ResponseAsync);
    Assert.Equal(StatusCode.Internal, e.StatusCode);
    Assert.Equal(other.Url, (await Get(second.Id)).Baseurl);
  }

  [Fact]
  public async Task RefreshAddsNewLinksAndFollowsLinksThatLeaveAndReturn() {
    using var site = new IndexSite(new NetworkCredential("reader", "site-pass"));
    site.Put("a.zip", "a");
    site.Put("index.html", "skipped: ignored extension");
    var id = (await Add(site.Url, new NetworkCredential("reader", "site-pass"))).Id;
    await Refresh(id);
    var a = (await Get(id)).Downloads.Single();
    Assert.Equal(("a.zip", "Wait"), (a.Title, a.Status));
    var logs = await Logs(id);
    Assert.Contains(logs, l => l.Key == "ADD" && l.Message.Contains("a.zip"));
    Assert.Contains(logs, l => l.Key == "QUEUE" && l.Message.Contains("1 new"));

    // a waiting download that leaves the page is no longer available, with a log and a notification
    using var notes = updates.SubscribeNotifications(new IdentifiedRequest { Id = Guid.NewGuid().ToString() });
    // Each trigger round puts up a new gone{n}.zip, refreshes, deletes the file and refreshes
    // again. The first round uses gone0.zip, and later rounds only run when no notification came
    // within a second, so the assertions check gone0.zip.
    int n = 0;
    await Receive(notes.ResponseStream, m => m.Connectionid == id, async () => {
      var name = $"gone{n++}.zip";
      site.Put(name, "x");
      await Refresh(id);
      File.Delete(Path.Combine(site.Folder, name));
      await Refresh(id);
    });
    Assert.Equal("NotAvailable", (await Get(id)).Downloads.Single(d => d.Title == "gone0.zip").Status);
    Assert.Contains(await Logs(id), l => l.Key == "NLA" && l.Message.Contains("gone0.zip"));

    // Putting the same file back on the page turns the NotAvailable row into WillRetry.
    site.Put("gone0.zip", "x");
    await Refresh(id);
    Assert.Equal("WillRetry", (await Get(id)).Downloads.Single(d => d.Title == "gone0.zip").Status);
    Assert.Contains(await Logs(id), l => l.Key == "RETRY" && l.Message.Contains("gone0.zip"));
  }

  [Fact]
  public async Task ALinkToAnotherHostIsNotADownload() {
    using var site = new IndexSite();
    site.ExtraHtml = $"<a href=\"{site.Url}same.zip\">same.zip</a><br><a href=\"http://other.example/files/other.zip\">other.zip</a>";
    var id = (await Add(site.Url)).Id;
    await Refresh(id);
    Assert.Equal("same.zip", (await Get(id)).Downloads.Single().Title);
  }

  [Fact]
  public async Task AFailingSiteLogsTheFailureAndNotifiesOncePerWindow() {
    using var site = new IndexSite { FailWith = HttpStatusCode.ServiceUnavailable };
    using var notes = updates.SubscribeNotifications(new IdentifiedRequest { Id = Guid.NewGuid().ToString() });
    // each attempt is a new connection, whose first failure is due a notification
    var ids = new List<string>();
    var note = await Receive(notes.ResponseStream, m => ids.Contains(m.Connectionid), async () => {
      // The "?" and a count give each round a distinct base URL. Adding an identical URL would
      // return the existing connection, whose first failure has already been handled.
      var id = (await Add(site.Url + "?" + ids.Count)).Id;
      ids.Add(id);
      await Assert.ThrowsAsync<RpcException>(() => Refresh(id));
    });
    var keys = (await Logs(note.Connectionid)).Select(l => l.Key).ToList();
    Assert.Contains("QUEUEFAIL", keys);
    Assert.Contains("QNOTIFY", keys);

    // The log count stays the same, while a QUEUEFAIL entry newer than the QNOTIFY now exists. So
    // the second failure replaces the earlier QUEUEFAIL entry instead of adding one, and no
    // notification entry is added.
    await Assert.ThrowsAsync<RpcException>(() => Refresh(note.Connectionid));
    var notify = (await Logs(note.Connectionid)).Single(l => l.Key == "QNOTIFY");
    Assert.Equal(keys.Count, (await Logs(note.Connectionid)).Count);
    Assert.Contains(await Logs(note.Connectionid), l => l.Key == "QUEUEFAIL" && l.Id > notify.Id);
  }

  [Fact]
  public async Task TheConnectionLogIsNewestFirstAndPaged() {
    using var site = new IndexSite();
    foreach (var name in new[] { "a.zip", "b.zip", "c.zip" }) site.Put(name, name);
    var id = (await Add(site.Url)).Id;
    await Refresh(id);
    var all = await Logs(id);
    Assert.Equal(5, all.Count);
    Assert.Equal(all.Select(l => l.Id).OrderDescending(), all.Select(l => l.Id));
    Assert.Equal(("QUEUE", "AUTH"), (all[0].Key, all[4].Key));

    var first = (await client.GetConnectionLogAsync(new ConnectionLogRequest { Connectionid = id, Limit = 2 })).Logs;
    // The second page starts one below the first page's last id. For example, a first page with
    // ids 9 and 8 leads to Startid 7 and a page of 7 and 6, so the two pages match the first four
    // entries with no overlap or gap.
    var second = (await client.GetConnectionLogAsync(new ConnectionLogRequest { Connectionid = id, Startid = first.Last().Id - 1, Limit = 2 })).Logs;
    Assert.Equal(all.Take(4).Select(l => l.Id), first.Concat(second).Select(l => l.Id));
  }

  [Fact]
  public async Task DeleteRemovesTheConnectionCredentialAndDownloadsAndTellsSubscribers() {
    using var site = new IndexSite();
    site.Put("a.zip", "a");
    var id = (await Add(site.Url, new NetworkCredential("user", "secret"))).Id;
    await Refresh(id);
    using var call = updates.SubscribeConnectionUpdates(new IdentifiedRequest { Id = Guid.NewGuid().ToString() });
    // Makes sure the subscription is live first, since the delete below is sent once and not
    // repeated.
    await Receive(call.ResponseStream, c => c.Id == id, () => Refresh(id));

    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Delete });
    // With a null trigger, Receive only reads until the deletion message arrives.
    await Receive(call.ResponseStream, c => c.Id == id && c.Isdeleted, null);
    Assert.DoesNotContain((await client.GetConnectionsAsync(new ConnectionRequest())).Connections, c => c.Id == id);
    using var db = Database();
    Assert.Null(db.Credentials.Find(id));
    Assert.Empty(db.Files.Where(f => f.DownloadConnectionId == id));
  }

  [Fact]
  public async Task UpdatesStreamToEverySubscriberUntilItUnsubscribes() {
    using var site = new IndexSite();
    site.Put("a.zip", "a");
    var id = (await Add(site.Url)).Id;
    await Refresh(id);
    var change = await Get(id);
    Func<Task> update = () => client.UpdateConnectionAsync(change).ResponseAsync;
    // Each id names one subscription, and unsubscribing uses the same id.
    string one = Guid.NewGuid().ToString(), two = Guid.NewGuid().ToString(), downloadsId = Guid.NewGuid().ToString();
    using var first = updates.SubscribeConnectionUpdates(new IdentifiedRequest { Id = one });
    using var second = updates.SubscribeConnectionUpdates(new IdentifiedRequest { Id = two });
    using var downloads = updates.SubscribeDownloadUpdates(new IdentifiedRequest { Id = downloadsId });
    await Receive(first.ResponseStream, c => c.Id == id, update);
    await Receive(second.ResponseStream, c => c.Id == id, update);

    var download = new DownloadActionRequest { Connectionid = id, Id = change.Downloads.Single().Id };
    // Retry first so that the row is in a state that Ignore can move out of. The match waits for
    // the Ignore message, skipping the retry's.
    var ignored = await Receive(downloads.ResponseStream, d => d.Connectionid == id && d.Status == "Ignore", async () => {
      await client.PerformDownloadActionAsync(new DownloadActionRequest(download) { Action = DownloadAction.Retry });
      await client.PerformDownloadActionAsync(new DownloadActionRequest(download) { Action = DownloadAction.Ignore });
    });
    Assert.Equal("a.zip", ignored.Title);

    // After UnSubscribeConnectionUpdatesAsync, the first stream must end: MoveNext turns false. If
    // it stays open, cts cancels the read after 30 seconds and the test fails.
    await updates.UnSubscribeConnectionUpdatesAsync(new IdentifiedRequest { Id = one });
    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
    while (await first.ResponseStream.MoveNext(cts.Token)) { }
    await Receive(second.ResponseStream, c => c.Id == id, update);
    await updates.UnSubscribeConnectionUpdatesAsync(new IdentifiedRequest { Id = two });
    await updates.UnSubscribeDownloadUpdatesAsync(new IdentifiedRequest { Id = downloadsId });
  }

  [Fact]
  public async Task AConnectionTheCallersAclDoesNotMatchIsNeitherListedNorServed() {
    using var site = new IndexSite();
    var id = (await Add(site.Url)).Id;
    SetAcl(id, "S-1-5-21-1004336348-1177238915-682003330-1001");
    try {
      var listed = await Record.ExceptionAsync(() => client.GetConnectionsAsync(new ConnectionRequest()).ResponseAsync);
      var served = await Assert.ThrowsAsync<RpcException>(() => client.GetConnectionLogAsync(new ConnectionLogRequest { Connectionid = id, Limit = 10 }).ResponseAsync);
      if (OperatingSystem.IsWindows()) {
        Assert.Null(listed);
        Assert.DoesNotContain((await client.GetConnectionsAsync(new ConnectionRequest())).Connections, c => c.Id == id);
        Assert.Equal(StatusCode.PermissionDenied, served.StatusCode);
      } else {
        // Windows account names do not translate here: a restricting ACL fails the call instead
        Assert.Equal(StatusCode.Internal, Assert.IsType<RpcException>(listed).StatusCode);
        Assert.Contains("not supported on this platform", served.Status.Detail);
      }
    } finally {
      // Calling with no SIDs empties the list again, so later listings in this class are not
      // hidden or failed by it.
      SetAcl(id);
    }
  }

  #region Helpers

  /// <summary>
  /// Without a credential the user name and secret are sent as empty strings.
  /// </summary>
  private async Task<Connection> Add(string url, NetworkCredential credential = null) {
    return await client.AuthenticateConnectionAsync(new Connection {
      Name = "Index", Baseurl = url, Providertype = "HtmlIndex", Username = credential?.UserName ?? "", Secret = credential?.Password ?? ""
    });
  }

  private async Task Refresh(string id) {
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Refresh });
  }

  private async Task<Connection> Get(string id) {
    return (await client.GetConnectionsAsync(new ConnectionRequest())).Connections.Single(c => c.Id == id);
  }

  /// <summary>
  /// Up to 100 entries, newest first, as the paging test shows.
  /// </summary>
  private async Task<List<LogEntry>> Logs(string id) {
    return (await client.GetConnectionLogAsync(new ConnectionLogRequest { Connectionid = id, Limit = 100 })).Logs.ToList();
  }

  /// <summary>
  /// Opens the service's own database file in host.Folder. Each caller disposes it.
  /// </summary>
  private DownloadContext Database() => new(Path.Combine(host.Folder, "PelroLor.Downloader.db"));

  /// <summary>
  /// Writes the access list straight to the database, so the restriction needs no ACL call that the
  /// caller might be refused.
  /// </summary>
  private void SetAcl(string id, params string[] sids) {
    using var db = Database();
    db.Connections.Find(id).AccessList = sids.ToList();
    db.SaveChanges();
  }

  /// <summary>
  /// Reads the stream up to the first message that matches; the trigger runs again each second
  /// without one, as a new subscription is live only once the service has taken it.
  /// </summary>
  internal static async Task<T> Receive<T>(IAsyncStreamReader<T> stream, Func<T, bool> match, Func<Task> trigger) {
    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
    var next = stream.MoveNext(cts.Token);
    while (true) {
      if (trigger != null) await trigger();
      // Takes messages for as long as each arrives within a second. A quiet second returns to the
      // outer loop and runs the trigger again.
      while (await Task.WhenAny(next, Task.Delay(1000)) == next) {
        // A stream that ends without a match fails the test here.
        Assert.True(await next, "the stream ended");
        if (match(stream.Current)) return stream.Current;
        next = stream.MoveNext(cts.Token);
      }
    }
  }

  #endregion
}

/// <summary>
/// AutoUpdateService in a started service that refreshes every minute.
/// </summary>
public class AutoUpdateTests : IClassFixture<AutoUpdateTests.Host> {
  /// <summary>
  /// A host of its own, started with the interval setting on its command line, so the shared
  /// ServiceHost keeps its own settings.
  /// </summary>
  public class Host : ServiceHost {
    public Host() : base("--DownloaderSettings:AutoUpdateInterval=1") { }
  }

  private readonly Host host;

  public AutoUpdateTests(Host host) {
    this.host = host;
  }

  [Fact]
  public async Task EveryIntervalConnectionsAreRefreshedAndTheirWaitingDownloadsQueued() {
    var client = new ConnectionChannel.ConnectionChannelClient(host.Invoker);
    using var site = new IndexSite();
    site.Put("auto.zip", "a");
    var id = (await client.AuthenticateConnectionAsync(new Connection { Name = "Auto", Baseurl = site.Url, Providertype = "HtmlIndex" })).Id;
    // unlicensed, a queued download is put back to wait (evaluation mode)
    await ServiceHost.PollAsync(() => Task.FromResult(host.Output), o => o.Contains($"download {site.Url}auto.zip not started"), 150);
    var logs = (await client.GetConnectionLogAsync(new ConnectionLogRequest { Connectionid = id, Limit = 10 })).Logs;
    Assert.Contains(logs, l => l.Key == "ADD" && l.Message.Contains("auto.zip"));
    Assert.Contains(logs, l => l.Key == "QUEUE");
    Assert.Contains($"download {site.Url}auto.zip not started", host.Output);
  }
}

/// <summary>
/// The paths that need a licence (a real download) and the log reaper, in the in-process service.
/// </summary>
[Collection(nameof(InProcessService))]
public class ConnectionInProcessTests {
  private readonly InProcessService service;
  private readonly ConnectionChannel.ConnectionChannelClient client;

  public ConnectionInProcessTests(InProcessService service) {
    this.service = service;
    client = new ConnectionChannel.ConnectionChannelClient(service.Invoker);
  }

  [Fact]
  public async Task ALinkWhosePageDateIsNewerThanTheSavedFilesIsOfferedAgainOnce() {
    using var site = new IndexSite();
    site.Put("report.zip", "first", DateTime.Now.AddHours(-2));
    var id = (await client.AuthenticateConnectionAsync(new Connection { Name = "Dated", Baseurl = site.Url, Providertype = "HtmlIndex", Downloadpath = Directory.CreateTempSubdirectory("pelrolor-dl-").FullName })).Id;
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Refresh });
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Download });
    await ServiceHost.PollAsync(() => Downloads(id), d => d.Single().Status == "Complete");

    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Refresh });
    Assert.Equal(new[] { "Complete" }, (await Downloads(id)).Select(d => d.Status));

    site.Put("report.zip", "second", DateTime.Now.AddHours(-1));
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Refresh });
    Assert.Equal(new[] { "Complete", "Wait" }, (await Downloads(id)).Where(d => d.Title == "report.zip").Select(d => d.Status).Order());

    // a second refresh matches the waiting row again
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Refresh });
    Assert.Equal(2, (await Downloads(id)).Count);
  }

  [Fact]
  public async Task AConnectionToTheIndexPageItselfDownloadsItsFiles() {
    using var site = new IndexSite();
    site.Put("report.csv", "a,b");
    var path = Directory.CreateTempSubdirectory("pelrolor-dl-").FullName;
    var id = (await client.AuthenticateConnectionAsync(new Connection { Name = "Page", Baseurl = site.Url + "index.html", Providertype = "HtmlIndex", Downloadpath = path })).Id;
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Refresh });
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Download });
    Assert.Equal("Complete", (await ServiceHost.PollAsync(() => Downloads(id), d => d.Single().Status == "Complete")).Single().Status);
    Assert.Equal("a,b", File.ReadAllText(Path.Combine(path, "report.csv")));
  }

  [Fact]
  public async Task LogsOlderThanTheKeepDaysAreReaped() {
    using var scope = service.Services.CreateScope();
    var data = scope.ServiceProvider.GetRequiredService<IDataService>();
    var connectionId = Guid.NewGuid().ToString();
    await data.ReplaceConnectionLogByIdAndKeyAsync(new DownloadLog { DownloadConnectionId = connectionId, Key = DownloadLog.MessageKeys.QUEUEFAIL, Message = "old", LogTime = DateTime.Now.AddDays(-400) }, null);
    await data.ReplaceConnectionLogByIdAndKeyAsync(new DownloadLog { DownloadConnectionId = connectionId, Key = DownloadLog.MessageKeys.QUEUE, Message = "new" }, null);

    await scope.ServiceProvider.GetRequiredService<ConnectionManager>().ReapConnectionLogs();
    Assert.Equal(new[] { "new" }, (await data.GetConnectionLogAsync(connectionId, 0, 10)).Select(l => l.Message));
  }

  [Fact]
  public async Task StoppingTheAutoUpdateCancelsARunningRefresh() {
    // a site that takes the request and never answers
    using var site = new TcpListener(IPAddress.Loopback, 0);
    site.Start();
    await client.AuthenticateConnectionAsync(new Connection { Name = "Silent", Baseurl = $"http://127.0.0.1:{((IPEndPoint)site.LocalEndpoint).Port}/", Providertype = "HtmlIndex" });
    var auto = service.Services.GetServices<IHostedService>().OfType<AutoUpdateService>().Single();
    // Starts the timer with an interval of 1 and isTestMs set. The test then waits up to 30
    // seconds for the refresh's request to reach the listener.
    auto.EnableTimer(1, isTestMs: true);
    using var request = await site.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(30));
    // the request is sent: a connection still opening would outlive a cancel in the client's pool
    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
    // Reading some bytes shows the request was sent, so a later close comes from the cancelled
    // refresh.
    Assert.True(await request.GetStream().ReadAsync(new byte[4096], cts.Token) > 0);
    await auto.StopAsync(CancellationToken.None);

    // the refresh lets go of the request: its connection closes
    try {
      // Reads until the peer closes (0 bytes) or resets the connection (IOException). Either ends
      // the test, and cts fails it if neither happens within 20 seconds.
      while (await request.GetStream().ReadAsync(new byte[4096], cts.Token) > 0) { }
    } catch (IOException) { }
  }

  /// <summary>
  /// The connection's downloads as the service lists them; it throws if the id is not listed.
  /// </summary>
  private async Task<List<DownloadOp>> Downloads(string id) {
    return (await client.GetConnectionsAsync(new ConnectionRequest())).Connections.Single(c => c.Id == id).Downloads.ToList();
  }
}
