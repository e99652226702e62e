/*
 * Tests the service's system channel against a started service. SystemChannelTests share one
 * ServiceHost and check settings and mail settings round trips into appsettings.json and the
 * credential store, range validation, SMTP tests against an SmtpSink, access lists, principal
 * lookup, folder listing and write checks, licence calls and app credentials. MailingServiceHost
 * starts the service with mail settings on its command line that point at its own SmtpSink, and
 * SystemNotificationTests read what that sink receives. SmtpSink runs a Python aiosmtpd script and
 * gathers its output lines for WaitFor to search.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Grpc.Core;
using Microsoft.Data.Sqlite;
using PelroLor.Downloader.ServiceDefinitions;
using Xunit;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// The system channel that serves the App's Settings page and dialogs, through the started service.
/// </summary>
public class SystemChannelTests : IClassFixture<ServiceHost> {
  private readonly ServiceHost host;
  private readonly SystemChannel.SystemChannelClient client;

  public SystemChannelTests(ServiceHost host) {
    this.host = host;
    client = new SystemChannel.SystemChannelClient(host.Invoker);
  }


  /// <summary>
  /// Parsed anew on each use, so each read sees the file as the service last wrote it.
  /// </summary>
  private JsonElement SettingsFile => JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Folder, "appsettings.json"))).RootElement;

  [Fact]
  public async Task SystemSettingsAreWrittenToTheSettingsFileAndReadBack() {
    var settings = await client.GetSystemSettingsAsync(new SystemRequest());
    // The values a fresh host reports before any change.
    Assert.Equal((60, 4, 3, 30, 24, 61), (settings.Autoupdateinterval, settings.Maximumretries, settings.Maxconcurrentdownloads,
      settings.Maxdaystokeepconnectionlogs, settings.Notifyfailureafterhours, settings.Salesforcedownloaddelay));

    settings.Maximumretries = 11;
    // 11 is outside the accepted retries range, so the save is refused as InvalidArgument and the
    // file keeps 4.
    var e = await Assert.ThrowsAsync<RpcException>(() => client.SetSystemSettingsAsync(settings).ResponseAsync);
    Assert.Equal(StatusCode.InvalidArgument, e.StatusCode);
    Assert.Equal(4, SettingsFile.GetProperty("DownloaderSettings").GetProperty("MaximumRetries").GetInt32());

    settings.Maximumretries = 5;
    settings.Autoupdateinterval = 7;
    await client.SetSystemSettingsAsync(settings);
    // Polled until the new interval reads back; the whole message must then equal what was sent.
    var read = await ServiceHost.PollAsync(() => client.GetSystemSettingsAsync(new SystemRequest()).ResponseAsync, s => s.Autoupdateinterval == 7);
    Assert.Equal(settings, read);
    Assert.Equal(5, SettingsFile.GetProperty("DownloaderSettings").GetProperty("MaximumRetries").GetInt32());
    // the other sections stay as they were
    Assert.Equal("Information", SettingsFile.GetProperty("Logging").GetProperty("LogLevel").GetProperty("Default").GetString());
    Assert.True(SettingsFile.GetProperty("EmailSettings").TryGetProperty("MailServer", out _));
    // the background refresh follows the new interval
    await ServiceHost.PollAsync(() => Task.FromResult(host.Output), o => o.Contains("Configured background updates at 7 minute intervals."));
    Assert.Contains("Configured background updates at 7 minute intervals.", host.Output);
  }

  [Fact]
  public async Task ValidationReportsEveryRangeErrorAtOnce() {
    // Each value is one past its range edge; Salesforcedownloaddelay is left 0 and must not be
    // reported.
    var bad = new SystemSettings { Autoupdateinterval = 1441, Maximumretries = -1, Maxconcurrentdownloads = 0, Maxdaystokeepconnectionlogs = 366, Notifyfailureafterhours = 169 };
    var response = await client.ValidateSystemSettingsAsync(bad);
    Assert.False(response.Success);
    foreach (var name in new[] { "AutoUpdateInterval", "MaximumRetries", "MaxConcurrentDownloads", "MaxDaysToKeepConnectionLogs", "NotifyFailureAfterHours" })
      Assert.Contains(name, response.Errors);
    // Errors are joined by ", ", so five parts mean no error beyond the five named.
    Assert.Equal(5, response.Errors.Split(", ").Length);

    // Values at the edges pass: AutoUpdateInterval 1440 passes where 1441 failed, and
    // MaxConcurrentDownloads 1 where 0 failed.
    var edge = new SystemSettings { Autoupdateinterval = 1440, Maximumretries = 10, Maxconcurrentdownloads = 1, Maxdaystokeepconnectionlogs = 365, Notifyfailureafterhours = 0 };
    Assert.Equal(new ValidationResponse { Success = true, Errors = "" }, await client.ValidateSystemSettingsAsync(edge));
  }

  [Fact]
  public async Task MailSettingsGoToTheFileAndTheCredentialToTheStore() {
    // A mail server of this test's own on a free port, stopped when the test ends.
    using var smtp = new SmtpSink();
    var mail = new MailSettings { Enablemailnotification = true, Mailfrom = "service@example.com", Mailto = "admin@example.com", Mailserver = smtp.Server, Mailuser = SmtpSink.User, Mailpass = SmtpSink.Password };
    // The first save stores user and password.
    await client.SetMailSettingsAsync(mail);
    // saved again without the password, as the App does: the stored one stays
    mail.Mailpass = "";
    await client.SetMailSettingsAsync(mail);

    var read = await ServiceHost.PollAsync(() => client.GetMailSettingsAsync(new SystemRequest()).ResponseAsync, m => m.Mailserver == smtp.Server);
    // mail now has an empty password, so the read settings must not hand the stored password back.
    Assert.Equal(mail, read);
    // MailTlsRequired was not set in the request, so false is written to the file.
    Assert.False(SettingsFile.GetProperty("EmailSettings").GetProperty("MailTlsRequired").GetBoolean());
    // The mail save leaves DownloaderSettings as they were, SalesforceDownloadDelay still 61.
    Assert.Equal(61, SettingsFile.GetProperty("DownloaderSettings").GetProperty("SalesforceDownloadDelay").GetInt32());
    // The pattern *.db* also takes files whose names continue after .db, next to the database.
    foreach (var db in Directory.GetFiles(host.Folder, "*.db*"))
      Assert.DoesNotContain(SmtpSink.Password, Encoding.UTF8.GetString(ReadShared(db)));

    // no user name and password given: the stored credential signs in
    mail.Mailuser = "";
    // Sendmessage asks for a real message, so success means sign-in with the stored credential and
    // delivery.
    var test = await client.TestMailServiceAsync(new TestMailRequest { Settings = mail, Sendmessage = true });
    Assert.True(test.Success, test.Errors);
    // The sink prints one line per message with the recipients and the flattened headers, so both
    // parts are matched on that line.
    Assert.True(smtp.WaitFor("to=admin@example.com", "Subject: Test notification message"));
  }

  private static byte[] ReadShared(string path) {
    // FileShare.ReadWrite lets the file be read while the service holds it open for writing.
    using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    using var copy = new MemoryStream();
    stream.CopyTo(copy);
    return copy.ToArray();
  }

  [Fact]
  public async Task TestMailServiceConnectsSignsInAndReportsErrors() {
    using var smtp = new SmtpSink();
    // A probed free port with nothing listening on it.
    var mail = new MailSettings { Mailfrom = "service@example.com", Mailto = "admin@example.com", Mailserver = $"127.0.0.1:{ServiceHost.FreePort()}" };
    // notifications off: passes without contact
    Assert.True((await client.TestMailServiceAsync(new TestMailRequest { Settings = mail })).Success);

    mail.Enablemailnotification = true;
    // With notifications on, the closed port fails the test.
    Assert.False((await client.TestMailServiceAsync(new TestMailRequest { Settings = mail })).Success);

    // TLS required: the server must offer STARTTLS, which this one does not
    mail.Mailserver = smtp.Server;
    // The sink offers no STARTTLS, so requiring TLS fails and the error names it.
    mail.Mailtlsrequired = true;
    var tls = await client.TestMailServiceAsync(new TestMailRequest { Settings = mail });
    Assert.False(tls.Success);
    Assert.Contains("STARTTLS", tls.Errors);

    mail.Mailtlsrequired = false;
    mail.Mailuser = SmtpSink.User;
    mail.Mailpass = "wrong";
    // A wrong password fails sign-in, and the error text is not empty.
    var wrong = await client.TestMailServiceAsync(new TestMailRequest { Settings = mail, Sendmessage = true });
    Assert.False(wrong.Success);
    Assert.False(string.IsNullOrWhiteSpace(wrong.Errors));

    mail.Mailpass = SmtpSink.Password;
    // Without Sendmessage only connection and sign-in are tried, so the sink prints no MAIL line.
    Assert.True((await client.TestMailServiceAsync(new TestMailRequest { Settings = mail })).Success);
    Assert.DoesNotContain("MAIL", smtp.Received);
  }

  [Fact]
  public async Task EmptyAccessListsAllowEveryone() {
    // For every key: the check passes, an empty list is saved and reads back empty, and the check
    // still passes; each key ends with an empty list.
    foreach (var key in Enum.GetValues<SystemAccessKey>()) {
      await client.CheckSystemAccessAsync(new SystemAccessRequest { Key = key });
      await client.SetAccessControlListAsync(new SystemAccessSetRequest { Key = key, Accesslist = new AccessList() });
      Assert.Empty((await client.GetAccessControlListAsync(new SystemAccessRequest { Key = key })).Entries);
      await client.CheckSystemAccessAsync(new SystemAccessRequest { Key = key });
    }
  }

  [Fact]
  public async Task AnAccessListThatExcludesTheCallerIsRefused() {
    // The test treats this single SID as not the caller's, so saving the list would leave the
    // caller without access.
    var list = new AccessList { Entries = { new AccessEntry { Sid = "S-1-5-21-1-2-3-1001" } } };
    var e = await Assert.ThrowsAsync<RpcException>(() => client.SetAccessControlListAsync(new SystemAccessSetRequest { Key = SystemAccessKey.Settings, Accesslist = list }).ResponseAsync);
    // Windows account lookup does not exist elsewhere: there the check fails with that error
    if (OperatingSystem.IsWindows()) Assert.Equal(StatusCode.PermissionDenied, e.StatusCode);
    else Assert.Contains("not supported on this platform", e.Status.Detail);
    // After the refusal the list is still empty and the caller still passes the check.
    Assert.Empty((await client.GetAccessControlListAsync(new SystemAccessRequest { Key = SystemAccessKey.Settings })).Entries);
    await client.CheckSystemAccessAsync(new SystemAccessRequest { Key = SystemAccessKey.Settings });
  }

  [Fact]
  public async Task AnUnknownPrincipalIsNotFound() {
    // A name the service cannot find; on Windows the answer is NotFound.
    var e = await Assert.ThrowsAsync<RpcException>(() => client.ValidatePrincipalAsync(new ValidatePrincipalRequest { Name = "PELROLOR\\nobody-here" }).ResponseAsync);
    if (OperatingSystem.IsWindows()) Assert.Equal(StatusCode.NotFound, e.StatusCode);
    else Assert.Contains("not supported on this platform", e.Status.Detail);
  }

  [Fact]
  public async Task DirectoryListingGivesTheRootsOrTheParentThenTheSubfolders() {
    // An empty path lists the roots, which include the root of the host's folder.
    var roots = await client.GetDirectoryListingAsync(new RemoteDirectory { Path = "" });
    Assert.Contains(Path.GetPathRoot(host.Folder), roots.Subdirs.Select(d => d.Path));

    var folder = Directory.CreateTempSubdirectory("pelrolor-list-").FullName;
    Directory.CreateDirectory(Path.Combine(folder, "b"));
    Directory.CreateDirectory(Path.Combine(folder, "a"));
    File.WriteAllText(Path.Combine(folder, "c.txt"), "");
    var listing = await client.GetDirectoryListingAsync(new RemoteDirectory { Path = folder });
    // The parent comes first, then the subfolders by name although b was made before a; the file
    // c.txt is not listed.
    Assert.Equal(new[] { Path.GetDirectoryName(folder), Path.Combine(folder, "a"), Path.Combine(folder, "b") }, listing.Subdirs.Select(d => d.Path));

    // Both a relative path and a missing folder are InvalidArgument.
    foreach (var bad in new[] { "relative/path", Path.Combine(folder, "missing") }) {
      var e = await Assert.ThrowsAsync<RpcException>(() => client.GetDirectoryListingAsync(new RemoteDirectory { Path = bad }).ResponseAsync);
      Assert.Equal(StatusCode.InvalidArgument, e.StatusCode);
    }
    Directory.Delete(folder, true);
  }

  [Fact]
  public async Task OnlyAWritableFolderPassesTheAccessCheck() {
    var folder = Directory.CreateTempSubdirectory("pelrolor-write-").FullName;
    await client.CheckDirectoryAccessAsync(new RemoteDirectory { Path = folder });
    // The check leaves nothing behind in the folder it probed, so the non-recursive Delete below
    // succeeds.
    Assert.Empty(Directory.GetFileSystemEntries(folder));
    Directory.Delete(folder);

    // /proc takes no new folders, whoever asks
    var e = await Assert.ThrowsAsync<RpcException>(() => client.CheckDirectoryAccessAsync(new RemoteDirectory { Path = "/proc" }).ResponseAsync);
    Assert.Equal(StatusCode.PermissionDenied, e.StatusCode);
    // The folder deleted above no longer exists, which gives InvalidArgument rather than
    // PermissionDenied.
    e = await Assert.ThrowsAsync<RpcException>(() => client.CheckDirectoryAccessAsync(new RemoteDirectory { Path = folder }).ResponseAsync);
    Assert.Equal(StatusCode.InvalidArgument, e.StatusCode);
  }

  [Fact]
  public async Task TheLicenceIsRefusedAndTheNotificationIsLogged() {
    // A fresh service has no licence: the status says so, the customer id is empty, a key is
    // refused and there is nothing to deactivate.
    Assert.Equal(new LicenseStatus { Valid = false, Info = "License not found." }, await client.GetLicenseStatusAsync(new SystemRequest()));
    Assert.Equal("", (await client.GetLicenseCustomerAsync(new SystemRequest())).Customerid);
    var update = await client.UpdateLicenseAsync(new LicenseUpdateRequest { Key = "ABCD-EFGH-IJKL" });
    Assert.False(update.Success);
    Assert.Contains("refused", update.Errors);
    Assert.Equal(new ValidationResponse { Success = false, Errors = "No active license to deactivate." }, await client.DeactivateLicenseAsync(new SystemRequest()));

    // the startup licence check recorded its notification (one entry, replaced on each send)
    using var db = new SqliteConnection($"Data Source={Path.Combine(host.Folder, "PelroLor.Downloader.db")}");
    db.Open();
    var count = db.CreateCommand();
    count.CommandText = "SELECT COUNT(*) FROM Logs WHERE DownloadConnectionId = $id AND MessageKey = $key";
    count.Parameters.AddWithValue("$id", "SYSTEM");
    count.Parameters.AddWithValue("$key", "LICENSENOTIFY");
    // Polled until exactly one notification entry exists for the SYSTEM id; SQLite returns the
    // COUNT as a long.
    Assert.Equal(1L, await ServiceHost.PollAsync(async () => (long)await count.ExecuteScalarAsync(), n => n == 1));
  }

  [Fact]
  public async Task OnlyTheAppsSystemCredentialsMayBeRead() {
    // The first two ids answer NotFound, the second set, including an empty id, InvalidArgument;
    // none of them is readable here.
    foreach (var id in new[] { "SYS_SFCONNECTED", "SYS_STRIPE" }) {
      var e = await Assert.ThrowsAsync<RpcException>(() => client.GetSysCredentialAsync(new SysCredentialRequest { Id = id }).ResponseAsync);
      Assert.Equal(StatusCode.NotFound, e.StatusCode);
    }
    foreach (var id in new[] { "SYS_MAIL", "SYS_LICENSESPRING", "" }) {
      var e = await Assert.ThrowsAsync<RpcException>(() => client.GetSysCredentialAsync(new SysCredentialRequest { Id = id }).ResponseAsync);
      Assert.Equal(StatusCode.InvalidArgument, e.StatusCode);
    }
  }

  [Fact]
  public async Task AnOAuthAppIsSavedListedAndDeletedByAnEmptyUserName() {
    // A Guid keeps the id unique on the shared host.
    var app = new SysCredentialResponse { Id = "app-" + Guid.NewGuid(), Username = "consumer-key", Secret = "consumer-secret", Label = "My app" };
    await client.SetAppCredentialAsync(app);
    // The full credential, secret included, reads back unchanged.
    Assert.Equal(app, await client.GetAppCredentialAsync(new SysCredentialRequest { Id = app.Id }));
    var listed = (await client.GetAppCredentialListAsync(new SystemRequest())).Credentials.Single(c => c.Id == app.Id);
    Assert.Equal((app.Username, app.Label), (listed.Username, listed.Label));

    // A credential with only its id, so an empty user name, deletes the stored one.
    await client.SetAppCredentialAsync(new SysCredentialResponse { Id = app.Id });
    var e = await Assert.ThrowsAsync<RpcException>(() => client.GetAppCredentialAsync(new SysCredentialRequest { Id = app.Id }).ResponseAsync);
    Assert.Equal(StatusCode.NotFound, e.StatusCode);
    Assert.DoesNotContain((await client.GetAppCredentialListAsync(new SystemRequest())).Credentials, c => c.Id == app.Id);
  }
}

/// <summary>
/// A started service whose e-mail notifications go to a mail server of its own, from its start on.
/// </summary>
public class MailingServiceHost : ServiceHost, IDisposable {
  /// <summary>
  /// The sink this host's service mails to from its start on.
  /// </summary>
  public SmtpSink Mail { get; }

  /// <summary>
  /// The sink is built in this argument, before the base constructor runs, so its Server can go
  /// into the options the service starts with.
  /// </summary>
  public MailingServiceHost() : this(new SmtpSink()) { }

  private MailingServiceHost(SmtpSink mail) : base("--EmailSettings:EnableEmailNotification=true --EmailSettings:MailTlsRequired=false " +
    $"--EmailSettings:MailServer={mail.Server} --EmailSettings:MailFrom=service@example.com --EmailSettings:MailTo=admin@example.com") {
    Mail = mail;
  }

  /// <summary>
  /// Hides ServiceHost.Dispose; the class lists IDisposable again, so calls through the interface,
  /// as xUnit makes for fixtures, reach this method and also stop the sink.
  /// </summary>
  public new void Dispose() {
    base.Dispose();
    Mail.Dispose();
  }
}

/// <summary>
/// One MailingServiceHost serves both tests, so its sink holds the mail of each.
/// </summary>
public class SystemNotificationTests : IClassFixture<MailingServiceHost> {
  private readonly MailingServiceHost host;

  public SystemNotificationTests(MailingServiceHost host) {
    this.host = host;
  }

  [Fact]
  public void TheLicenceNotificationIsMailedToMailTo() {
    // Received is the failure message, showing all mail the sink got.
    Assert.True(host.Mail.WaitFor("to=admin@example.com", "Subject: Un-licensed"), host.Mail.Received);
    Assert.Contains("License not found.", host.Mail.Received);
  }

  [Fact]
  public async Task AFailedRefreshReachesTheSubscribersAndTheConnectionsAddress() {
    // The licence notice of the service's start is sent before it is mailed: wait for it, so it is not the one received here.
    Assert.True(host.Mail.WaitFor("Subject: Un-licensed"), host.Mail.Received);
    var updates = new UpdateChannel.UpdateChannelClient(host.Invoker);
    // A random id names this subscription for the later unsubscribe.
    var request = new IdentifiedRequest { Id = Guid.NewGuid().ToString() };
    using var stream = updates.SubscribeNotifications(request);
    // MoveNext is started before the refresh so the notification cannot be missed; it completes
    // when the first message arrives.
    var next = stream.ResponseStream.MoveNext();

    using var site = new IndexSite();
    var connections = new ConnectionChannel.ConnectionChannelClient(host.Invoker);
    // Emailnotify with Emailto sends the connection's failure mail to its own address as well.
    var connection = await connections.AuthenticateConnectionAsync(new Connection {
      Name = "Notify", Baseurl = site.Url, Providertype = "HtmlIndex", Downloadpath = site.Folder, Emailnotify = true, Emailto = "owner@example.com"
    });
    await Task.Delay(500); // the subscription has no answer of its own to wait for
    // From here on the site answers with status 500, so the refresh is expected to fail.
    site.FailWith = System.Net.HttpStatusCode.InternalServerError;
    try {
      // The refresh call may throw itself; only the notification and the mail are checked.
      await connections.PerformConnectionActionAsync(new ConnectionActionRequest { Id = connection.Id, Action = ConnectionAction.Refresh });
    } catch (RpcException) { }

    // True when a message arrived within 30 s.
    Assert.True(await next.WaitAsync(TimeSpan.FromSeconds(30)));
    Assert.Equal(("Connection refresh failed", connection.Id), (stream.ResponseStream.Current.Subject, stream.ResponseStream.Current.Connectionid));
    Assert.True(host.Mail.WaitFor("to=owner@example.com", "Subject: Connection refresh failed"), host.Mail.Received);
    await updates.UnSubscribeNotificationsAsync(request);
  }
}

/// <summary>
/// Debian's aiosmtpd as a mail server on a free port. It signs in only User with Password (and
/// takes mail without signing in too), and prints a line for each message: "MAIL to=... headers".
/// </summary>
public sealed class SmtpSink : IDisposable {
  /// <summary>
  /// The login the sink accepts, given to the script as its second argument.
  /// </summary>
  public const string User = "mailer";
  public const string Password = "mail-secret-5150";

  /// <summary>
  /// The script takes port, user and password from argv[1..3]; each message becomes one printed
  /// line starting "MAIL to=" with the recipients and the content, line breaks turned to spaces.
  /// AUTH succeeds only for the given login and password and is allowed without TLS. READY is
  /// printed once the server runs, and reading stdin keeps the script alive while the redirected
  /// input stays open.
  /// </summary>
  private const string Script = """
    import sys
    from aiosmtpd.controller import Controller
    from aiosmtpd.smtp import AuthResult
    class Sink:
        async def handle_DATA(self, server, session, envelope):
            text = envelope.content.decode('utf8', 'replace').replace('\r', '').replace('\n', ' ')
            print('MAIL to=' + ','.join(envelope.rcpt_tos), text, flush=True)
            return '250 OK'
    def check(server, session, envelope, mechanism, data):
        return AuthResult(success=data.login == sys.argv[2].encode() and data.password == sys.argv[3].encode(), handled=False)
    controller = Controller(Sink(), hostname='127.0.0.1', port=int(sys.argv[1]), authenticator=check, auth_require_tls=False)
    controller.start()
    print('READY', flush=True)
    sys.stdin.read()
    """;

  private readonly Process process;
  private readonly StringBuilder received = new();

  /// <summary>
  /// In host:port form, as the service's MailServer setting takes it.
  /// </summary>
  public string Server { get; }

  public SmtpSink() {
    int port = ServiceHost.FreePort();
    Server = $"127.0.0.1:{port}";
    // Needs python3 at /usr/bin; stdin is redirected so the script keeps blocking on it.
    var info = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
    // ArgumentList passes the multi-line script as one argument without quoting.
    foreach (var arg in new[] { "-c", Script, port.ToString(), User, Password }) info.ArgumentList.Add(arg);
    process = new Process { StartInfo = info };
    process.OutputDataReceived += (_, e) => { lock (received) received.AppendLine(e.Data); };
    process.Start();
    process.BeginOutputReadLine();
    // Waits up to 30 s for the script's READY line.
    if (!WaitFor("READY")) throw new Exception("The mail server did not start.");
  }

  public string Received { get { lock (received) return received.ToString(); } }

  /// <summary>Waits up to 30 s for a line that holds every part.</summary>
  public bool WaitFor(params string[] parts) {
    var until = DateTime.Now.AddSeconds(30);
    while (!Has(parts) && DateTime.Now < until) Thread.Sleep(100);
    return Has(parts);
  }

  /// <summary>
  /// Every part must appear on the same output line of a snapshot of Received split on '\n'.
  /// </summary>
  private bool Has(string[] parts) => Received.Split('\n').Any(line => parts.All(line.Contains));

  public void Dispose() {
    // Kill ends only the script itself; waiting afterwards keeps Dispose from returning while it
    // still runs.
    if (!process.HasExited) process.Kill();
    process.WaitForExit();
    process.Dispose();
  }
}
