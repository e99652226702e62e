/*
 * Runs a local Salesforce-like OAuth and export server as a child process and drives the
 * downloader service's gRPC channels against it. SalesforceOrg starts SalesforceStandIn.dll with
 * its own export folder and client credentials, waits for its listening line, signs in with PKCE
 * and places export files. The Salesforce helpers register a provider app and a connection, start
 * refreshes and poll the connection until a predicate holds. SalesforceTests share one
 * out-of-process ServiceHost and one org per class, so file names carry Guids;
 * SalesforceDownloadTests use the InProcessService collection and a rotating org, which lets them
 * reach the credential store and a private static field.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Security.Authentication;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PelroLor.Downloader.Data.Data;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.ConnectionProviders;
using PelroLor.Downloader.ServiceDefinitions;
using PelroLor.Downloader.ServiceDefinitions.Common;
using Xunit;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// The Salesforce stand-in (stubs/SalesforceStandIn) on a free port, with its own export folder.
/// </summary>
public class SalesforceOrg : IDisposable {
  /// <summary>
  /// These go to the server on its command line and are stored by Salesforce.SetAppAsync as the app
  /// credential, so the client id and secret the service sends are the ones the server was started
  /// with.
  /// </summary>
  public const string ClientId = "test-client-id", ClientSecret = "test-client-secret";

  /// <summary>
  /// Owned by this fixture: started in the constructor and killed, with its child processes, in
  /// Dispose.
  /// </summary>
  private readonly Process process;

  public string Url { get; }
  /// <summary>
  /// Initialised before the constructor body runs, so it can go into the --ExportFolder argument;
  /// files that Put writes here are what the server offers as exports.
  /// </summary>
  public string Folder { get; } = Directory.CreateTempSubdirectory("pelrolor-org-").FullName;

  public SalesforceOrg() : this("") { }

  internal SalesforceOrg(string extraArgs) {
    Url = $"http://127.0.0.1:{ServiceHost.FreePort()}";
    // Finds the server's build output by swapping the test project's path segment for
    // stubs/SalesforceStandIn in the test base directory, e.g.
    // .../tests/PelroLor.Downloader.Tests/bin/Debug/<tfm>/ becomes
    // .../stubs/SalesforceStandIn/bin/Debug/<tfm>/, so both projects must be built with the same
    // configuration.
    var dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "PelroLor.Downloader.Tests"), Path.Combine("stubs", "SalesforceStandIn")), "SalesforceStandIn.dll");
    // extraArgs come last, which is how RotatingSalesforceOrg and single tests change token
    // lifetimes and rotation.
    var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --ExportFolder=\"{Folder}\" --ClientId={ClientId} --ClientSecret={ClientSecret} {extraArgs}") {
      RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
    };
    var listening = new TaskCompletionSource();
    process = new Process { StartInfo = info };
    // Completes the task on the first stdout line holding ASP.NET Core's listening message;
    // TrySetResult keeps a later matching line from throwing.
    process.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Now listening on:") == true) listening.TrySetResult(); };
    // Stderr is read but dropped; BeginErrorReadLine below drains the redirected pipe so the child
    // cannot block on a full buffer.
    process.ErrorDataReceived += (_, e) => { };
    process.Start();
    process.BeginOutputReadLine();
    process.BeginErrorReadLine();
    // Blocks for up to 30 s, since a fixture constructor cannot await.
    if (!listening.Task.Wait(30000)) throw new Exception("The Salesforce stand-in did not start.");
  }

  /// <summary>Signs in as the App does (authorize with PKCE, code exchange) and returns the client.</summary>
  public async Task<SalesforceAuthenticationClient> SignInAsync() {
    // The redirect URI is never served: the server answers the authorize URL with a redirect whose
    // Location already holds the code.
    var client = new SalesforceAuthenticationClient(Url, "http://localhost:7890/callback", ClientId, ClientSecret);
    string verifier = null;
    // GetAuthorizeUrl fills verifier through ref with the PKCE verifier it made; the same value
    // must go into PerformCodeExchange, as PKCE requires.
    var authorizeUrl = client.GetAuthorizeUrl(true, ref verifier, Constants.SF_OAUTH_DISPLAY_TOUCH);
    // Redirects are not followed, so the Location header of the authorize response can be read
    // instead of a request going to the callback address.
    using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
    var location = (await http.GetAsync(authorizeUrl)).Headers.Location;
    await client.PerformCodeExchange(QueryHelpers.ParseQuery(location.Query)["code"], verifier);
    return client;
  }

  /// <summary>
  /// Overwrites a file of the same name and returns its full path, which tests use to move the
  /// export away and back.
  /// </summary>
  public string Put(string name, string content) {
    File.WriteAllText(Path.Combine(Folder, name), content);
    return Path.Combine(Folder, name);
  }

  /// <summary>
  /// Kill(true) ends the whole process tree; waiting for the exit first means the folder is deleted
  /// only after the server has stopped.
  /// </summary>
  public void Dispose() {
    if (!process.HasExited) process.Kill(true);
    process.WaitForExit();
    Directory.Delete(Folder, true);
  }
}

/// <summary>Refresh tokens rotate on each use; access tokens live two seconds.</summary>
public class RotatingSalesforceOrg : SalesforceOrg {
  /// <summary>
  /// An access token from a refresh is dead 2 s later, so a download started after that must renew
  /// the session, and each renewal hands back a new refresh token that the service has to store.
  /// </summary>
  public RotatingSalesforceOrg() : base("--RotateRefreshToken=true --AccessTokenSeconds=2") { }
}

/// <summary>
/// Gives the test classes the gRPC steps the App takes to set up and refresh a Salesforce
/// connection.
/// </summary>
public static class Salesforce {
  /// <summary>Adds the provider app (a new one unless given) and a Salesforce connection to the org, as the App does after sign-in.</summary>
  public static async Task<Connection> AddConnectionAsync(CallInvoker invoker, string baseUrl, string refreshToken, string downloadPath = "", string app = null) {
    // A null app gets a fresh random id registered with the org's credentials; an empty string
    // skips registration and leaves the connection with no provider app, as
    // WithoutAProviderAppTheSystemConnectedAppIsUsed needs.
    if (app == null) await SetAppAsync(invoker, app = "app-" + Guid.NewGuid().ToString("N"));
    // The id is 00D plus the first 15 hex digits of a Guid, 18 characters unique per call; Secret
    // carries the refresh token, which listings return empty.
    return await new ConnectionChannel.ConnectionChannelClient(invoker).AuthenticateConnectionAsync(new Connection {
      Id = "00D" + Guid.NewGuid().ToString("N")[..15], Name = "Org " + app, Baseurl = baseUrl, Providertype = ProviderFactory.TypeSalesforce,
      Downloadpath = downloadPath, Username = "admin@org.test", Secret = refreshToken, Providerapp = app
    });
  }

  public static async Task SetAppAsync(CallInvoker invoker, string app) {
    await new SystemChannel.SystemChannelClient(invoker).SetAppCredentialAsync(new SysCredentialResponse {
      Id = app, Username = SalesforceOrg.ClientId, Secret = SalesforceOrg.ClientSecret, Label = "Connected app"
    });
  }

  /// <summary>
  /// Starts a refresh, then polls the connection list until done holds; a refused refresh makes the
  /// first await throw RpcException before any polling.
  /// </summary>
  public static async Task<Connection> RefreshAsync(CallInvoker invoker, string id, Func<Connection, bool> done) {
    var client = new ConnectionChannel.ConnectionChannelClient(invoker);
    await client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = id, Action = ConnectionAction.Refresh });
    // Single fails the test if the connection id is missing from the list or appears twice.
    return await PollAsync(async () => (await client.GetConnectionsAsync(new ConnectionRequest())).Connections.Single(c => c.Id == id), done);
  }

  /// <summary>
  /// ServiceHost.PollAsync returns the last value on timeout without failing, so done is checked
  /// once more here to fail with that value in the message.
  /// </summary>
  public static async Task<T> PollAsync<T>(Func<Task<T>> get, Func<T, bool> done) {
    var value = await ServiceHost.PollAsync(get, done);
    Assert.True(done(value), $"Timed out; last: {value}");
    return value;
  }
}

/// <summary>
/// xUnit builds one ServiceHost and one SalesforceOrg for all tests of this class, so each test
/// uses Guid file names and finds its own connection by id rather than relying on an empty service.
/// </summary>
public class SalesforceTests : IClassFixture<ServiceHost>, IClassFixture<SalesforceOrg> {
  private readonly ServiceHost host;
  private readonly SalesforceOrg org;
  private readonly ConnectionChannel.ConnectionChannelClient client;

  public SalesforceTests(ServiceHost host, SalesforceOrg org) {
    this.host = host;
    this.org = org;
    client = new ConnectionChannel.ConnectionChannelClient(host.Invoker);
  }

  [Fact]
  public async Task ClientExchangesACodeAndRefreshesItsToken() {
    var signedIn = await org.SignInAsync();
    Assert.Equal(org.Url, signedIn.InstanceUrl);
    Assert.Matches("/id/00D[^/]+/005[^/]+$", signedIn.UserId);
    // A token refresh needs no redirect URI, so null is passed; the instance URL is the one the
    // sign-in returned.
    var refreshed = new SalesforceAuthenticationClient(signedIn.InstanceUrl, null, SalesforceOrg.ClientId, SalesforceOrg.ClientSecret);
    await refreshed.TokenRefreshAsync(signedIn.RefreshToken);
    Assert.False(string.IsNullOrEmpty(refreshed.AccessToken));
    Assert.NotEqual(signedIn.AccessToken, refreshed.AccessToken);
    // This org does not rotate refresh tokens, so the refresh returns the same one;
    // RotatingSalesforceOrg behaves otherwise.
    Assert.Equal(signedIn.RefreshToken, refreshed.RefreshToken);
  }

  [Fact]
  public async Task ClientNamesTheErrorOfARefusedToken() {
    var auth = new SalesforceAuthenticationClient(org.Url, null, SalesforceOrg.ClientId, SalesforceOrg.ClientSecret);
    // The refusal surfaces as AuthenticationException, and its message must name the OAuth error
    // code from the server's answer.
    var e = await Assert.ThrowsAsync<AuthenticationException>(() => auth.TokenRefreshAsync("not-a-token"));
    Assert.Contains("invalid_grant", e.Message);
  }

  [Fact]
  public async Task AuthenticateConnectionSavesTheOrgWithItsProviderApp() {
    var token = (await org.SignInAsync()).RefreshToken;
    var saved = await Salesforce.AddConnectionAsync(host.Invoker, org.Url, token);
    var listed = (await client.GetConnectionsAsync(new ConnectionRequest())).Connections.Single(c => c.Id == saved.Id);
    Assert.Equal(("admin@org.test", ProviderFactory.TypeSalesforce), (listed.Username, listed.Providertype));
    Assert.StartsWith("app-", listed.Providerapp);
    // The refresh token sent as Secret is not handed back in the listing.
    Assert.Empty(listed.Secret);
  }

  [Fact]
  public async Task RefreshListsExportsAndTracksThoseThatLeaveAndComeBack() {
    // Two exports in the shared org folder, unique by Guid.
    string name = $"WE_{Guid.NewGuid():N}_2.ZIP", other = $"WE_{Guid.NewGuid():N}_1.ZIP";
    org.Put(other, "one");
    var path = org.Put(name, "two");
    var conn = await Salesforce.AddConnectionAsync(host.Invoker, org.Url, (await org.SignInAsync()).RefreshToken);

    // Files of other tests in the shared folder may be listed too, so the wait counts just these
    // two names.
    var listed = await Salesforce.RefreshAsync(host.Invoker, conn.Id, c => c.Downloads.Count(d => d.Title == name || d.Title == other) == 2);
    // Every download of a freshly added connection starts as Wait, including those from other
    // tests' files.
    Assert.All(listed.Downloads, d => Assert.Equal("Wait", d.Status));
    var download = listed.Downloads.Single(d => d.Title == name);

    var away = Path.Combine(Path.GetTempPath(), name);
    // Moving the file out of the export folder takes it out of the org's index, so the next
    // refresh should mark it NotAvailable.
    File.Move(path, away);
    await Salesforce.RefreshAsync(host.Invoker, conn.Id, c => c.Downloads.Single(d => d.Id == download.Id).Status == "NotAvailable");
    using var db = new DownloadContext(Path.Combine(host.Folder, "PelroLor.Downloader.db"));
    // Sets retries to 3 straight in the service's database through a separate DownloadContext, so
    // the reset can be seen when the export comes back.
    await db.Files.Where(f => f.Id == download.Id).ExecuteUpdateAsync(s => s.SetProperty(f => f.NumberOfRetries, 3));

    File.Move(away, path);
    // With the file back, the refresh turns NotAvailable into WillRetry.
    await Salesforce.RefreshAsync(host.Invoker, conn.Id, c => c.Downloads.Single(d => d.Id == download.Id).Status == "WillRetry");
    // AsNoTracking reads the row as stored now; the retry counter must have gone from 3 to 0.
    Assert.Equal(0, db.Files.AsNoTracking().Single(f => f.Id == download.Id).NumberOfRetries);
  }

  [Fact]
  public async Task WithoutAProviderAppTheSystemConnectedAppIsUsed() {
    org.Put($"WE_{Guid.NewGuid():N}.ZIP", "data");
    // app: "" registers no app, so the connection depends on the system credential, which is set
    // only further down.
    var conn = await Salesforce.AddConnectionAsync(host.Invoker, org.Url, (await org.SignInAsync()).RefreshToken, app: "");
    // Without a provider app and with no system credential stored, the refresh call is refused.
    await Assert.ThrowsAsync<RpcException>(() => Salesforce.RefreshAsync(host.Invoker, conn.Id, c => true));
    // Stores the org's client credentials under the service's system credential id; the host lives
    // for the whole class, so this stays set for later tests.
    await Salesforce.SetAppAsync(host.Invoker, SalesforceDataExport.CREDENTIAL_ID);
    await Salesforce.RefreshAsync(host.Invoker, conn.Id, c => c.Downloads.Count > 0);
  }

  [Fact]
  public async Task RefreshFailsWithTheReasonOfALoginRedirectOrAnHtmlPage() {
    // Access tokens of this org expire at once, and the test expects the service to report a login
    // redirect when it asks for the export index.
    using var stale = new SalesforceOrg("--AccessTokenSeconds=0");
    await using var page = WebApplication.CreateSlimBuilder().Build();
    var pageUrl = $"http://127.0.0.1:{ServiceHost.FreePort()}";
    page.Urls.Add(pageUrl);
    // The token endpoint accepts any request and points instance_url back at this app, so the
    // service's next call reaches the HTML page below.
    page.MapPost("/services/oauth2/token", () => Results.Json(new { access_token = "token", instance_url = pageUrl }));
    // Answers the export index request with an HTML page rather than a file index.
    page.MapGet("/servlet/servlet.OrgExport", () => Results.Content("<html><body>Down for maintenance</body></html>", "text/html"));
    await page.StartAsync();

    // Each case gives the connection's base URL, its refresh token and the text the failure must
    // carry.
    foreach (var (url, token, reason) in new[] {
      (stale.Url, (await stale.SignInAsync()).RefreshToken, "Salesforce login redirect detected"),
      (pageUrl, "token", "HTML content instead of file index") }) {
      var conn = await Salesforce.AddConnectionAsync(host.Invoker, url, token);
      // Awaiting ResponseAsync surfaces the failed call as RpcException; its status detail must
      // hold the reason.
      var e = await Assert.ThrowsAsync<RpcException>(() => client.PerformConnectionActionAsync(new ConnectionActionRequest { Id = conn.Id, Action = ConnectionAction.Refresh }).ResponseAsync);
      Assert.Contains(reason, e.Status.Detail);
      var log = await client.GetConnectionLogAsync(new ConnectionLogRequest { Connectionid = conn.Id, Limit = 20 });
      // Exactly one QUEUEFAIL entry must be among the connection's last 20 log entries, with the
      // same reason.
      Assert.Contains(reason, log.Logs.Single(l => l.Key == "QUEUEFAIL").Message);
    }
  }
}

/// <summary>
/// Shares the InProcessService fixture of its xUnit collection, whose classes do not run in
/// parallel; the service runs in this process, so its DI container and static fields are reachable.
/// </summary>
[Collection(nameof(InProcessService))]
public class SalesforceDownloadTests : IClassFixture<RotatingSalesforceOrg> {
  private readonly InProcessService service;
  private readonly SalesforceOrg org;
  private readonly ConnectionChannel.ConnectionChannelClient client;

  public SalesforceDownloadTests(InProcessService service, RotatingSalesforceOrg org) {
    this.service = service;
    this.org = org;
    client = new ConnectionChannel.ConnectionChannelClient(service.Invoker);
  }

  /// <summary>
  /// Puts one Guid-named export in the org, gives the connection a new temporary download folder,
  /// adds it with a fresh sign-in and refreshes until the export is listed.
  /// </summary>
  private async Task<(Connection, DownloadOp, string)> ListedExportAsync(string content) {
    var name = $"WE_{Guid.NewGuid():N}.ZIP";
    org.Put(name, content);
    var folder = Directory.CreateTempSubdirectory("pelrolor-sf-").FullName;
    var conn = await Salesforce.AddConnectionAsync(service.Invoker, org.Url, (await org.SignInAsync()).RefreshToken, folder);
    var listed = await Salesforce.RefreshAsync(service.Invoker, conn.Id, c => c.Downloads.Any(d => d.Title == name));
    return (conn, listed.Downloads.Single(d => d.Title == name), folder);
  }

  /// <summary>
  /// Queues the download and polls up to 30 s for Complete; any other last status fails through
  /// Salesforce.PollAsync.
  /// </summary>
  private async Task DownloadAsync(Connection conn, DownloadOp download) {
    await client.PerformDownloadActionAsync(new DownloadActionRequest { Connectionid = conn.Id, Id = download.Id, Action = DownloadAction.Queue });
    await Salesforce.PollAsync(async () => (await client.GetConnectionsAsync(new ConnectionRequest())).Connections.Single(c => c.Id == conn.Id)
      .Downloads.Single(d => d.Id == download.Id).Status, s => s == "Complete");
  }

  [Fact]
  public async Task DownloadRenewsAStaleSessionSavesTheRotatedTokenAndWritesTheFile() {
    var (conn, download, folder) = await ListedExportAsync("export data");
    // The refresh's session outlives its two-second access token before the download starts.
    await Task.Delay(2500);
    await DownloadAsync(conn, download);

    // The file lands in the connection's download folder under its listed title.
    Assert.Equal("export data", File.ReadAllText(Path.Combine(folder, download.Title)));
    using var scope = service.Services.CreateScope();
    // Reads the refresh token the service holds for the connection after the download.
    var stored = await scope.ServiceProvider.GetRequiredService<ICredentialStore>().GetCredential(conn.Id);
    var rotated = new SalesforceAuthenticationClient(org.Url, null, SalesforceOrg.ClientId, SalesforceOrg.ClientSecret);
    // TokenRefreshAsync throws on a refused token, so this call completing is the check that the
    // stored token is one the rotating org still accepts.
    await rotated.TokenRefreshAsync(stored.Secret);
    Directory.Delete(folder, true);
  }

  [Fact]
  public async Task ASecondDownloadOfAConnectionWaitsForTheDownloadDelay() {
    var (conn, download, folder) = await ListedExportAsync("second");
    // The connection's last download started 58 s ago: the delay of at least 60 s leaves a few seconds.
    var lastStarts = (ConcurrentDictionary<string, DateTime>)typeof(SalesforceDataExport).GetField("delayRefs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    // With a 60 s delay, a start recorded 58 s ago leaves about 2 s to wait; the check below
    // allows 1.9 s for the time spent between here and the queue call.
    lastStarts[conn.Id] = DateTime.UtcNow.AddSeconds(-58);
    var start = DateTime.UtcNow;
    await DownloadAsync(conn, download);
    Assert.True(DateTime.UtcNow - start >= TimeSpan.FromSeconds(1.9));
    Directory.Delete(folder, true);
  }
}
