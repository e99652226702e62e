using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace PelroLor.Downloader.Tests;

/// <summary>
/// A local web site for HTML index connections: an index page (also as index.html) that lists the files of a folder
/// with their dates, IIS style ("3/14/2021 10:22 AM 1234 &lt;a href=...&gt;"), and the files
/// themselves; behind HTTP basic authentication when a credential is given.
/// </summary>
public sealed class IndexSite : IDisposable {
  private readonly WebApplication app;

  public string Folder { get; } = Directory.CreateTempSubdirectory("pelrolor-site-").FullName;
  public string Url { get; }
  /// <summary>Extra raw HTML put on the index page, e.g. a link to another host.</summary>
  public string ExtraHtml { get; set; } = "";
  /// <summary>When set, every request answers with this status code.</summary>
  public HttpStatusCode? FailWith { get; set; }

  public IndexSite(NetworkCredential credential = null) {
    int port = ServiceHost.FreePort();
    Url = $"http://127.0.0.1:{port}/files/";
    var builder = WebApplication.CreateSlimBuilder();
    builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
    app = builder.Build();
    string expected = credential == null ? null
      : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credential.UserName}:{credential.Password}"));
    app.Run(async context => {
      if (FailWith != null || (expected != null && context.Request.Headers.Authorization != expected)) {
        context.Response.StatusCode = (int)(FailWith ?? HttpStatusCode.Unauthorized);
        if (FailWith == null) context.Response.Headers.WWWAuthenticate = "Basic realm=\"files\"";
        return;
      }
      var name = context.Request.Path.Value?.Substring("/files/".Length) ?? "";
      if (name is "" or "index.html") {
        var page = new StringBuilder("<html><body><pre>");
        foreach (var f in new DirectoryInfo(Folder).GetFiles().OrderBy(f => f.Name))
          page.Append($"{f.LastWriteTime:M/d/yyyy h:mm tt} {f.Length} <a href=\"{f.Name}\">{f.Name}</a><br>");
        await context.Response.WriteAsync(page.Append(ExtraHtml).Append("</pre></body></html>").ToString());
      } else if (File.Exists(Path.Combine(Folder, name))) {
        await context.Response.SendFileAsync(Path.Combine(Folder, name));
      } else {
        context.Response.StatusCode = 404;
      }
    });
    app.StartAsync().GetAwaiter().GetResult();
  }

  /// <summary>Writes a file into the listed folder with the given last-write time.</summary>
  public void Put(string name, string content, DateTime? time = null) {
    var path = Path.Combine(Folder, name);
    File.WriteAllText(path, content);
    File.SetLastWriteTime(path, time ?? DateTime.Now.AddMinutes(-5));
  }

  public void Dispose() {
    app.StopAsync().GetAwaiter().GetResult();
    Directory.Delete(Folder, true);
  }
}
