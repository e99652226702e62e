/*
 * Checks a freshly started service through one shared ServiceHost: sign-in gives a token only for
 * the right password, gRPC calls need that token, a new service lists no connections and every
 * download status, its certificate passes the App's check, and an unresolvable listen address ends
 * a second start with an error message.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Grpc.Core;
using Grpc.Net.Client;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.ServiceDefinitions;
using Xunit;

namespace PelroLor.Downloader.Tests;

public class ServiceStartTests : IClassFixture<ServiceHost> {
  private readonly ServiceHost host;

  public ServiceStartTests(ServiceHost host) {
    this.host = host;
  }

  [Fact]
  public async Task SignInGivesATokenOnlyForTheRightPassword() {
    Assert.False(string.IsNullOrWhiteSpace(host.Token));
    var wrong = new NetworkCredential(ServiceHost.TestUser.UserName, "wrong", ServiceHost.TestUser.Domain);
    // SignInAsync throws HttpRequestException on any non-success status.
    await Assert.ThrowsAnyAsync<HttpRequestException>(() => ServiceHost.SignInAsync(host.Url, wrong));
  }

  [Fact]
  public async Task ChannelsRefuseCallsWithoutAToken() {
    // No interceptor, so these calls carry no token.
    var channel = GrpcChannel.ForAddress(host.Url, new GrpcChannelOptions { HttpHandler = SslCertificateHelper.CreateHttpHandler() });
    var e = await Assert.ThrowsAsync<RpcException>(() => new ConnectionChannel.ConnectionChannelClient(channel).GetConnectionsAsync(new ConnectionRequest()).ResponseAsync);
    Assert.Equal(StatusCode.Unauthenticated, e.StatusCode);
  }

  [Fact]
  public async Task SignedInCallsListNoConnectionsAndTheNineStatuses() {
    var client = new ConnectionChannel.ConnectionChannelClient(host.Invoker);
    Assert.Empty((await client.GetConnectionsAsync(new ConnectionRequest())).Connections);
    var statuses = (await client.GetStatusesAsync(new ConnectionRequest())).Statuses;
    // Both sides are sorted, so only the set of codes must match the names of DownloadStatusCode.
    Assert.Equal(Enum.GetNames<Data.Models.DownloadStatusCode>().Order(), statuses.Select(s => s.Code).Order());
    Assert.All(statuses, s => Assert.False(string.IsNullOrWhiteSpace(s.Label)));
  }

  [Fact]
  public async Task ThePresentedCertificateIsTheOneTheAppAccepts() {
    X509Certificate2 presented = null;
    using var handler = new HttpClientHandler {
      ServerCertificateCustomValidationCallback = (m, c, ch, e) => { presented = new X509Certificate2(c); return true; }
    };
    using var client = new HttpClient(handler);
    await client.GetAsync(host.Url + "/auth");
    Assert.True(SslCertificateHelper.ValidateDownloaderServiceCertificate(null, presented, null, SslPolicyErrors.None));
  }

  [Fact]
  public void AListenAddressThatResolvesToNothingStopsTheStart() {
    var output = new StringBuilder();
    // Starts a second service from the host's folder on another port; the .invalid domain never
    // resolves.
    using var p = ServiceHost.Start(host.Folder, $"--DownloaderSettings:ServicePort={ServiceHost.FreePort()} --DownloaderSettings:ListenAddress=nothing.invalid", output);
    Assert.True(p.WaitForExit(60000));
    // After the timed wait succeeds, the untimed WaitForExit also waits until the redirected
    // output has been read, so the buffer is complete.
    p.WaitForExit();
    Assert.Contains("Unable to start gRPC service", output.ToString());
  }
}
