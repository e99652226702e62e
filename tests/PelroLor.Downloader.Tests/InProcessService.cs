/*
 * Runs the service's real host inside the test process as an xUnit collection fixture, so the
 * static test-licence flag can be set before start-up and the licensed download paths can run. The
 * constructor sets the flag, points NTLM at the stub user file, deletes the old database, starts
 * the host on a free port, signs in, and builds a gRPC invoker that adds the token to each call.
 * Dispose stops the host and clears the flag again.
 */
using System.Runtime.InteropServices;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using Microsoft.Extensions.Hosting;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.Service;
using PelroLor.Downloader.Service.ConnectionServices;
using Xunit;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// Parallel runs are off for this collection because the licence flag and the database file are
/// shared process state.
/// </summary>
[CollectionDefinition(nameof(InProcessService), DisableParallelization = true)]
public class InProcessCollection : ICollectionFixture<InProcessService> { }

/// <summary>
/// The service's own host (Program.CreateHostBuilder) run inside the test process, so that a test
/// may set LicenseService.IsTestLicense itself; the paths that need a licence run here.
/// </summary>
public sealed class InProcessService : IDisposable {
  [DllImport("libc")]
  private static extern int setenv(string name, string value, int overwrite);

  private readonly IHost host;

  public string Url { get; }
  public string Token { get; }
  public CallInvoker Invoker { get; }
  public IServiceProvider Services => host.Services;

  public InProcessService() {
    LicenseService.IsTestLicense = true;
    // setenv changes the process environment, so the host built below sees this NTLM user file;
    // the 1 replaces any existing value.
    setenv("NTLM_USER_FILE", Path.Combine(ServiceHost.RepoRoot, "stubs", "ntlm_users"), 1);
    // Deleting the database file before the host starts means it begins with no stored
    // connections.
    File.Delete(Path.Combine(AppContext.BaseDirectory, "PelroLor.Downloader.db"));
    int port = ServiceHost.FreePort();
    Url = $"https://localhost:{port}";
    // The free port reaches the host as a command-line configuration override.
    host = Program.CreateHostBuilder(new[] { $"--DownloaderSettings:ServicePort={port}" }).Build();
    host.Start();
    Token = ServiceHost.SignInAsync(Url, ServiceHost.TestUser).GetAwaiter().GetResult();
    Invoker = GrpcChannel.ForAddress(Url, new GrpcChannelOptions { HttpHandler = SslCertificateHelper.CreateHttpHandler() })
      .Intercept(new ServiceAuthInterceptor(Token));
  }

  public void Dispose() {
    host.StopAsync().GetAwaiter().GetResult();
    host.Dispose();
    // Resetting the flag to null after shutdown keeps the test licence from carrying over to hosts
    // created later in the run.
    LicenseService.IsTestLicense = null;
  }
}
