using System.Net.Http.Headers;

namespace PelroLor.Downloader.ServiceDefinitions.Common;

public static class HttpRequestHeadersExtensions
{
    private const string USER_AGENT_PRODUCT = "PelroLorDownloader";

    /// <summary>
    /// The version of this assembly, which ships with the service and the App.
    /// </summary>
    private static readonly string userAgentVersion = typeof(HttpRequestHeadersExtensions).Assembly.GetName().Version?.ToString() ?? "1.0";

    /// <summary>
    /// Adds a User-Agent that names the downloader and its version, e.g. "PelroLorDownloader/1.0.0.0".
    /// </summary>
    public static void AddDownloaderUserAgent(this HttpRequestHeaders headers)
    {
        headers.UserAgent.Add(new ProductInfoHeaderValue(USER_AGENT_PRODUCT, userAgentVersion));
    }
}
