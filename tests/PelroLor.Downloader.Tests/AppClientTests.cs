/*
 * Tests the App's ServiceClient against a started service. AppServices builds a
 * dependency-injection container like the App's: three typed gRPC clients that share one address,
 * one ServiceAuthInterceptor factory over the given token, and unlimited message sizes. Each test
 * resolves ServiceClient from that container. AddSiteAsync, DownloadAsync and Until create a
 * connection over an IndexSite, read its single download row and poll for a condition, and
 * AppClientInProcessTests reuses them. The tests cover sign-in and a blank token, the connection
 * subscription, download status moves, settings validation, a service that goes away, and saving a
 * completed download over an existing file.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using Grpc.Net.ClientFactory;
using Microsoft.Extensions.DependencyInjection;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using Serilog;
using Xunit;
using static PelroLor.Downloader.ServiceDefinitions.ConnectionChannel;
using static PelroLor.Downloader.ServiceDefinitions.SystemChannel;
using static PelroLor.Downloader.ServiceDefinitions.UpdateChannel;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// The App's ServiceClient, registered as App.ConfigureServices does, against the started service.
/// </summary>
public class AppClientTests : IClassFixture<ServiceHost> {
  private readonly ServiceHost host;

  public AppClientTests(ServiceHost host) {
    this.host = host;
  }

  /// <summary>The App's container for a signed-in service (App.ConfigureServices).</summary>
  internal static ServiceProvider AppServices(string url, string token) {
    var services = new ServiceCollection();
    // A Serilog logger created with no sinks, so whatever ServiceClient logs is dropped.
    services.AddSingleton<ILogger>(new LoggerConfiguration().CreateLogger());
    // A factory rather than one instance, as AddInterceptor asks for. Every interceptor it makes
    // carries the same token, and an empty token gives calls with no credentials (the blank-token
    // test).
    Func<Interceptor> interceptor = () => new ServiceAuthInterceptor(token);
    // int.MaxValue lifts gRPC's default limits on message size, in both directions.
    Action<GrpcChannelOptions> channelOpts = opt => { opt.MaxReceiveMessageSize = int.MaxValue; opt.MaxSendMessageSize = int.MaxValue; };
    // Registers one typed client with the shared address, the size options, SslCertificateHelper's
    // handler and the client-scoped interceptor.
    void AddClient<T>() where T : class =>
      services.AddGrpcClient<T>(o => { o.Address = new Uri(url); o.ChannelOptionsActions.Add(channelOpts); })
        .ConfigureChannel(o => { o.HttpHandler = SslCertificateHelper.CreateHttpHandler(); o.DisposeHttpClient = true; })
        .AddInterceptor(InterceptorScope.Client, interceptor);
    AddClient<ConnectionChannelClient>();
    AddClient<UpdateChannelClient>();
    AddClient<SystemChannelClient>();
    // Scoped, but resolved from the root provider in these tests, so each container hands out one
    // ServiceClient.
    services.AddScoped<ServiceClient>();
    return services.BuildServiceProvider();
  }

  /// <summary>
  /// Passes the check to ServiceHost.PollAsync with the identity predicate. If the polled result is
  /// not true, the test fails with the message given in what.
  /// </summary>
  internal static async Task Until(Func<Task<bool>> done, string what) =>
    Assert.True(await ServiceHost.PollAsync(done, d => d), what);

  /// <summary>
  /// The Guid keeps each connection's name distinct. The empty username and secret suit an
  /// IndexSite with no credential, and downloadPath stays empty unless a caller gives one.
  /// </summary>
  internal static Task<Connection> AddSiteAsync(ServiceClient client, IndexSite site, string downloadPath = "") =>
    client.AuthenticateConnectionAsync(new Connection { Name = "App " + Guid.NewGuid(), Baseurl = site.Url, Username = "", Secret = "", Providertype = "HtmlIndex", Providerapp = "", Downloadpath = downloadPath });

  /// <summary>
  /// Returns null while the connection has no download yet. It throws if the id matches no
  /// connection or the connection has more than one download.
  /// </summary>
  internal static async Task<DownloadOp> DownloadAsync(ServiceClient client, string connectionId) =>
    (await client.GetConnectionListAsync()).Connections.Single(c => c.Id == connectionId).Downloads.SingleOrDefault();

  [Fact]
  public async Task SignedInClientListsConnectionsAndABlankTokenIsRefusedWithoutServiceFailed() {
    var token = await ServiceHost.SignInAsync(host.Url, ServiceHost.TestUser);
    using (var app = AppServices(host.Url, token)) {
      Assert.NotNull(await app.GetRequiredService<ServiceClient>().GetConnectionListAsync());
    }

    // A second container, so the anonymous client gets channels of its own.
    using var anonymous = AppServices(host.Url, "");
    var client = anonymous.GetRequiredService<ServiceClient>();
    bool failed = false;
    client.ServiceFailed += (_, _) => failed = true;
    var e = await Assert.ThrowsAsync<RpcException>(client.GetConnectionListAsync);
    Assert.Equal(StatusCode.Unauthenticated, e.StatusCode);
    Assert.False(failed);
  }

  [Fact]
  public async Task AnAddedHttpConnectionArrivesOnTheConnectionSubscription() {
    using var site = new IndexSite();
    site.Put("report.csv", "a,b");
    // Not disposed: the App's subscription reads on in async void methods that need the container.
    var client = AppServices(host.Url, host.Token).GetRequiredService<ServiceClient>();
    var added = await AddSiteAsync(client, site);
    Assert.False(string.IsNullOrEmpty(added.Id));

    // RunContinuationsAsynchronously keeps TrySetResult from running the test's continuation
    // inside the subscription's event handler.
    var arrived = new TaskCompletionSource<Connection>(TaskCreationOptions.RunContinuationsAsynchronously);
    // Earlier updates, such as one sent before the refresh lists report.csv, are skipped until the
    // download shows up.
    client.ConnectionUpdated += (_, c) => { if (c.Id == added.Id && c.Downloads.Count == 1) arrived.TrySetResult(c); };
    client.SubscribeServiceEvents(ServiceClient.SubscriptionType.Connection);
    try {
      // Refreshed until the update arrives: the stream may not be open yet at the first refresh.
      await Until(async () => {
        // Each round asks for a new refresh and then waits up to 2 seconds for the update.
        await client.PerformConnectionActionAsync(added, ConnectionAction.Refresh);
        return await Task.WhenAny(arrived.Task, Task.Delay(2000)) == arrived.Task;
      }, "no connection update");
      var update = await arrived.Task;
      Assert.Equal(added.Name, update.Name);
      Assert.Equal("report.csv", update.Downloads[0].Title);
    } finally {
      // Unsubscribes even when an assertion fails, so the subscription does not outlive the test.
      client.UnsubscribeServiceEvents(ServiceClient.SubscriptionType.Connection);
    }
  }

  [Fact]
  public void ASecondSubscribeAndAFailedUnsubscribeRaiseNothing() {
    // Synchronous, so that the test runner takes up what the App's async void methods raise
    var client = AppServices($"https://127.0.0.1:{ServiceHost.FreePort()}", "").GetRequiredService<ServiceClient>();
    client.SubscribeServiceEvents(ServiceClient.SubscriptionType.Connection);
    client.SubscribeServiceEvents(ServiceClient.SubscriptionType.Connection);
    client.UnsubscribeServiceEvents(ServiceClient.SubscriptionType.Connection);
  }

  [Fact]
  public async Task QueuedDownloadGoesBackToWaitUnlicensedAndIgnoreThenRequeueFollowTheStatusRules() {
    using var site = new IndexSite();
    site.Put("export.zip", "zip");
    using var app = AppServices(host.Url, host.Token);
    var client = app.GetRequiredService<ServiceClient>();
    var connection = await AddSiteAsync(client, site);
    await client.PerformConnectionActionAsync(connection, ConnectionAction.Refresh);
    await Until(async () => await DownloadAsync(client, connection.Id) != null, "no download after refresh");
    var download = await DownloadAsync(client, connection.Id);
    Assert.Equal("Wait", download.Status);

    // Download now: queued, then back to Wait, as the unlicensed service downloads nothing.
    await client.StartDownloadAsync(download);
    // The host's "not started" output is the sign that the download was queued. The Wait status
    // alone would already hold before the start.
    await Until(async () => host.Output.Contains($"download {site.Url}export.zip not started")
      && (await DownloadAsync(client, connection.Id)).Status == "Wait", "not queued and back to Wait");

    await client.IgnoreDownloadAsync(download);
    Assert.Equal("Ignore", (await DownloadAsync(client, connection.Id)).Status);
    await client.StartDownloadAsync(download); // not from Ignore
    Assert.Equal("Ignore", (await DownloadAsync(client, connection.Id)).Status);
    await client.RetryDownloadAsync(download);
    Assert.Equal("WillRetry", (await DownloadAsync(client, connection.Id)).Status);
  }

  [Fact]
  public async Task SystemSettingsAreReadAndValidated() {
    using var app = AppServices(host.Url, host.Token);
    var client = app.GetRequiredService<ServiceClient>();
    var settings = await client.GetSystemSettingsAsync();
    Assert.Equal(60, settings.Autoupdateinterval);
    Assert.Equal(4, settings.Maximumretries);
    Assert.True((await client.ValidateSystemSettingsAsync(settings)).Success);

    settings.Maximumretries = 11;
    var result = await client.ValidateSystemSettingsAsync(settings);
    Assert.False(result.Success);
    Assert.Contains("MaximumRetries", result.Errors);
  }

  [Fact]
  public async Task AServiceThatGoesAwayRaisesServiceFailed() {
    using var other = new ServiceHost();
    using var app = AppServices(other.Url, other.Token);
    var client = app.GetRequiredService<ServiceClient>();
    await client.GetConnectionListAsync();
    ServiceClient.ServiceFailedEventArgs failed = null;
    // Setting Cancel makes the failed call end in OperationCanceledException, while the handler
    // still receives the underlying exception.
    client.ServiceFailed += (_, e) => { failed = e; e.Cancel = true; };

    other.Dispose();
    await Assert.ThrowsAsync<OperationCanceledException>(client.GetConnectionListAsync);
    Assert.Equal(StatusCode.Unavailable, Assert.IsType<RpcException>(failed.Exception).StatusCode);
  }
}

/// <summary>The App's save-file job over a completed download, in the licensed in-process service.</summary>
[Collection(nameof(InProcessService))]
public class AppClientInProcessTests {
  private readonly InProcessService service;

  public AppClientInProcessTests(InProcessService service) {
    this.service = service;
  }

  [Fact]
  public async Task SaveFileReplacesALargerExistingFileWithTheDownloadedBytes() {
    using var site = new IndexSite();
    site.Put("saved.txt", "new");
    using var app = AppClientTests.AppServices(service.Url, service.Token);
    var client = app.GetRequiredService<ServiceClient>();
    // A new temporary folder as Downloadpath, which the licensed service uses to save the
    // downloaded file.
    var connection = await AppClientTests.AddSiteAsync(client, site, Directory.CreateTempSubdirectory("pelrolor-dl-").FullName);
    await client.PerformConnectionActionAsync(connection, ConnectionAction.Refresh);
    await client.StartDownloadAsync(await AppClientTests.DownloadAsync(client, connection.Id));
    await AppClientTests.Until(async () => (await AppClientTests.DownloadAsync(client, connection.Id)).Status == "Complete", "not downloaded");

    var target = Path.GetTempFileName();
    File.WriteAllText(target, "older and longer");
    await client.DownloadFileAsync(await AppClientTests.DownloadAsync(client, connection.Id), target, CancellationToken.None);
    Assert.Equal("new", File.ReadAllText(target));
  }
}
