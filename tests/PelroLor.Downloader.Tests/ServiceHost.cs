/*
 * Runs the built downloader service as a child process for xUnit fixtures. The constructor copies
 * the build output without databases to a fresh temp folder, starts the service on a probed free
 * port, waits until the port takes TCP connections, signs in at /auth and wraps a gRPC channel in
 * an interceptor that carries the token. Console lines from both streams gather in a locked buffer
 * read through Output. The static helpers FreePort, PollAsync, Start and SignInAsync serve other
 * fixtures and tests as well.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// Starts the built service as its users do: copied to a temporary folder with its own settings,
/// database and certificate, on a free port, signing in with the test user of stubs/ntlm_users.
/// One instance serves a whole test class.
/// </summary>
public class ServiceHost : IDisposable {
  /// <summary>
  /// Start points the service at stubs/ntlm_users through NTLM_USER_FILE; sign-in expects this
  /// credential to be accepted there.
  /// </summary>
  public static readonly NetworkCredential TestUser = new("tester", "Tester-Pass-1", "PELROLOR");

  private readonly Process process;
  /// <summary>
  /// Filled from the process's output event threads; every read and write locks it.
  /// </summary>
  private readonly StringBuilder output = new();

  public string Folder { get; }
  public string Url { get; }
  public string Token { get; }
  public CallInvoker Invoker { get; }

  public ServiceHost() : this(null) { }

  /// <summary>
  /// The order matters: the folder must hold the service before it starts, the port must answer
  /// before sign-in, and the token must exist before the invoker.
  /// </summary>
  protected ServiceHost(string extraArgs) {
    Folder = Directory.CreateTempSubdirectory("pelrolor-service-").FullName;
    // Files ending in .db are skipped, so each host starts without a copied database.
    CopyFolder(ServiceBuildFolder, Folder);
    int port = FreePort();
    Url = $"https://localhost:{port}";
    // extraArgs follow the port option, so callers such as MailingServiceHost can add
    // configuration overrides.
    process = Start(Folder, $"--DownloaderSettings:ServicePort={port} {extraArgs}", output);
    WaitForPort(port);
    // Blocks on the async sign-in, since a constructor cannot await.
    Token = SignInAsync(Url, TestUser).GetAwaiter().GetResult();
    // The handler checks the server certificate as the App does, and the interceptor adds the
    // token to each call.
    Invoker = GrpcChannel.ForAddress(Url, new GrpcChannelOptions { HttpHandler = SslCertificateHelper.CreateHttpHandler() })
      .Intercept(new ServiceAuthInterceptor(Token));
  }

  /// <summary>What the service printed so far (its console log).</summary>
  public string Output { get { lock (output) return output.ToString(); } }

  public static string RepoRoot {
    get {
      // Walks up from the test base directory to the first folder holding the solution file.
      var dir = new DirectoryInfo(AppContext.BaseDirectory);
      while (!File.Exists(Path.Combine(dir.FullName, "PelroLor.Downloader.slnx"))) dir = dir.Parent;
      return dir.FullName;
    }
  }

  /// <summary>
  /// E.g. .../tests/PelroLor.Downloader.Tests/bin/Debug/&lt;tfm&gt;/ becomes
  /// .../PelroLor.Downloader.Service/bin/Debug/&lt;tfm&gt;/.
  /// </summary>
  public static string ServiceBuildFolder =>
    AppContext.BaseDirectory.Replace(Path.Combine("tests", "PelroLor.Downloader.Tests"), "PelroLor.Downloader.Service");

  /// <summary>Signs in at /auth as the App's AuthenticationHelper does and returns the token.</summary>
  public static async Task<string> SignInAsync(string url, ICredentials credentials) {
    // PreAuthenticate lets the handler send the credentials on later requests without waiting for
    // a challenge; the certificate check is the App's own.
    using var handler = new HttpClientHandler { Credentials = credentials, PreAuthenticate = true, ServerCertificateCustomValidationCallback = SslCertificateHelper.ValidateDownloaderServiceCertificate };
    using var client = new HttpClient(handler);
    var resp = await client.GetAsync(url + "/auth");
    // A refused sign-in throws with its status code; on success the body is the token.
    if (!resp.IsSuccessStatusCode) throw new HttpRequestException(resp.ReasonPhrase, null, resp.StatusCode);
    return await resp.Content.ReadAsStringAsync();
  }

  public static Process Start(string folder, string args, StringBuilder output) {
    var info = new ProcessStartInfo("dotnet", $"PelroLor.Downloader.Service.dll {args}") {
      WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
    };
    info.Environment["NTLM_USER_FILE"] = Path.Combine(RepoRoot, "stubs", "ntlm_users");
    var p = new Process { StartInfo = info };
    // Lines from stdout and stderr go into one buffer in arrival order.
    p.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
    p.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
    p.Start();
    p.BeginOutputReadLine();
    p.BeginErrorReadLine();
    return p;
  }

  /// <summary>Reads a value until it is done or the time runs out, and returns the last one.</summary>
  public static async Task<T> PollAsync<T>(Func<Task<T>> get, Func<T, bool> done, int seconds = 30) {
    var until = DateTime.Now.AddSeconds(seconds);
    T value;
    while (!done(value = await get()) && DateTime.Now < until) await Task.Delay(200);
    return value;
  }

  public static int FreePort() {
    // Port 0 lets the OS pick a free loopback port; the listener is stopped so the caller can bind
    // that port.
    var l = new TcpListener(IPAddress.Loopback, 0);
    l.Start();
    int port = ((IPEndPoint)l.LocalEndpoint).Port;
    l.Stop();
    return port;
  }

  private void WaitForPort(int port) {
    var until = DateTime.Now.AddSeconds(60);
    // Tries a TCP connect every 200 ms for up to 60 s, stopping early if the service has exited;
    // the captured output goes into the exception.
    while (DateTime.Now < until && !process.HasExited) {
      try {
        using var c = new TcpClient();
        c.Connect(IPAddress.Loopback, port);
        return;
      } catch (SocketException) {
        Thread.Sleep(200);
      }
    }
    throw new Exception("The service did not start:\n" + Output);
  }

  private static void CopyFolder(string from, string to) {
    // Creates the folder tree first, so each file copy has its target folder.
    foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
      Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, dir)));
    foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
      if (!file.EndsWith(".db")) File.Copy(file, Path.Combine(to, Path.GetRelativePath(from, file)), true);
  }

  public void Dispose() {
    if (!process.HasExited) process.Kill(true);
    process.WaitForExit();
    // A failed deletion is ignored; the process has exited by then.
    try { Directory.Delete(Folder, true); } catch (IOException) { }
  }
}
