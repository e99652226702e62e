using System.Collections.Concurrent;
using System.Net;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Extensions;
using PelroLor.Downloader.ServiceDefinitions.Common;

namespace PelroLor.Downloader.Service.ConnectionProviders
{
    /// <summary>
    /// Generic provider for http-based connections, can be inherited or used directly.
    /// </summary>
    public abstract class HttpDownloadBase : IConnectionProvider
    {
        protected readonly ILogger<HttpDownloadBase> logger;

        protected readonly ICredentialStore credentialService;

        /// <summary>
        /// Cookies are static and use a connection id as key because each request creates a new HttpClient inheriting cookies from the container.
        /// This can stick around while the service is running (ei. mup to date cookies required for authentication).
        /// </summary>
        protected static ConcurrentDictionary<string, CookieContainer> requestCookies = new ConcurrentDictionary<string, CookieContainer>();

        /// <summary>
        /// This property is used only if multiple providers are registered (ie. in ProviderFactory). Should
        /// return a string matching a key in ProviderFactory's list of registered providers.
        /// </summary>
        public abstract string ProviderType { get; }

        public HttpDownloadBase(ILogger<HttpDownloadBase> logger, ICredentialStore credentialService)
        {
            this.logger = logger;
            this.credentialService = credentialService;
        }

        /// <summary>
        /// Abstract method - refresh available downloads
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public abstract Task<int> RefreshAvailableFilesAsync(DownloadConnection connection, CancellationToken cancellationToken);

        /// <summary>
        /// Use an HTTP GET request to download the file at download.FileUrl, report progress to the specified listener,
        /// and write into the specified FileStream.
        /// </summary>
        /// <param name="download">DownloadFile entity.</param>
        /// <param name="fileStream">Filestream to write to.</param>
        /// <param name="progress">Listener for progress (percentage) of download estimated from Content-Length header.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">If a required parameter is null</exception>
        /// <exception cref="HttpRequestException">If the request fails (ie response is not 200).</exception>
        /// <exception cref="HttpRequestException">If the connection provider type does not match this provider's type</exception>
        /// <exception cref="Exception">If the download fails (maybe localized exception)</exception>
        public virtual async Task DownloadFileAsync(DownloadFile download, FileStream fileStream, IProgress<int> progress, CancellationToken cancellationToken)
        {
            // A cancelled call returns without checking its arguments or writing anything.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (download == null)
            {
                throw new ArgumentNullException(nameof(download));
            }

            if (fileStream == null)
            {
                throw new ArgumentNullException(nameof(fileStream));
            }

            // Needs download.Connection to be loaded; the request goes through that connection's
            // cookies and credential.
            CheckProviderType(download.Connection.ProviderType);

            using var response = await GetHttpResponseAsync(download.Connection, download.FileUrl, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogError($"{nameof(DownloadFileAsync)}: request failed with status {(int)response.StatusCode} {response.ReasonPhrase}");
                throw new HttpRequestException($"Request failed - {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
            }

            try
            {
                // The size is filled from Content-Length only when none is known yet and the
                // header gives a positive value; a missing or zero header leaves it unset.
                if (!download.FileSizeInBytes.HasValue || download.FileSizeInBytes.Value == 0)
                {
                    if (response.Content.Headers.ContentLength.HasValue)
                    {
                        if (response.Content.Headers.ContentLength.Value > 0)
                        {
                            download.FileSizeInBytes = response.Content.Headers.ContentLength.Value;
                        }
                    }
                }

                await response.DownloadAsync(fileStream, progress, cancellationToken);
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    logger.LogInformation($"{nameof(DownloadFileAsync)}: download {download.Id} from {download.FileUrl} canceled.");
                }
                else
                {
                    logger.LogError(ex, $"{nameof(DownloadFileAsync)}: download {download.Id} from {download.FileUrl} failed.");
                }

                // Every failure, cancellation included, is rethrown wrapped in a plain Exception,
                // so callers must check InnerException to tell a cancel from an error.
                throw new Exception("Download failed", ex);
            }
        }

        /// <summary>
        /// Generate a display name for a file; simple generic implementation which uses the filename in the URL.
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public virtual string FormatDisplayName(string fileUrl)
        {
            return Path.GetFileName(fileUrl);
        }

        /// <summary>
        /// Send a GET request to the specified URL using a HttpClient created with the necessary cookie and authentication info.
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        protected virtual async Task<HttpResponseMessage> GetHttpResponseAsync(DownloadConnection connection, string requestUrl, CancellationToken cancellationToken)
        {
            // Only a relative URL (e.g. Salesforce's /servlet/...) is taken from BaseUrl
            if (!new Uri(requestUrl, UriKind.RelativeOrAbsolute).IsAbsoluteUri)
            {
                requestUrl = connection.BaseUrl + requestUrl;
            }

            var url = new Uri(requestUrl);

            var cookies = await GetCookies(connection);
            var credential = await GetNetworkCredentials(connection);
            // Auto redirect is off, so callers see 3xx responses directly. The handler and client
            // are not disposed here: the caller reads the response body through them afterwards and
            // disposes the response.
            var handler = new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false, Credentials = credential };
            var httpClient = new HttpClient(handler) { BaseAddress = url };
            httpClient.DefaultRequestHeaders.AddDownloaderUserAgent();
            // ResponseHeadersRead returns once headers arrive, so a large body can be streamed
            // to the file without buffering it in memory.
            var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // A 401 with a WWW-Authenticate challenge is retried once on the same handler,
            // which can answer the challenge with the credential. Without a credential the 401
            // is returned as is.
            if (credential != null && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (response.Headers.WwwAuthenticate != null)
                {
                    response.Dispose();
                    response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                }
            }

            return response;
        }

        /// <summary>
        /// Retrieve cookies from a static cache, use existing or create if none exists.
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<CookieContainer> GetCookies(DownloadConnection connection)
        {
            // Check then set is not atomic, so two parallel first requests may each create a
            // container and the last write wins.
            if (!requestCookies.ContainsKey(connection.Id))
            {
                requestCookies[connection.Id] = await CreateCookies(connection);
            }

            return requestCookies[connection.Id];
        }

        /// <summary>
        /// Clear any static cookies for a connection. This is required when the credential is updated or deleted.
        /// </summary>
        /// <param name="connectionId">DownloadConnection id.</param>
        /// <returns>Boolean indicating whether cookies were cleared (TRUE) or none existed (FALSE).</returns>
        /// <remarks>Call this after updating credentials for a connection.</remarks>
        protected virtual bool ClearCookies(string connectionId)
        {
            // Removing the entry makes the next request build fresh cookies through CreateCookies.
            return requestCookies.Remove(connectionId, out _);
        }

        /// <summary>
        /// Create a CookieContainer to use for the specified DownloadConnection.  No real implementation here, just
        /// returns an empty container.  Override to implement cookie handling (ie for authentication) when used.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        protected virtual Task<CookieContainer> CreateCookies(DownloadConnection connection)
        {
            return Task.Run(() => new CookieContainer());
        }

        /// <summary>
        /// Create a NetworkCredential to use for the specified DownloadConnection from the credential stored for it.
        /// Returns null if no credential is stored for the connection.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        protected virtual async Task<ICredentials?> GetNetworkCredentials(DownloadConnection connection)
        {
            Credential? credential = await credentialService.GetCredential(connection.Id);
            if (credential == null)
            {
                return null;
            }

            // The credential is rebuilt from the store on every request, so stored changes take
            // effect at once; cached cookies stay until cleared.
            return new NetworkCredential(credential.Username, credential.Secret);
        }

        /// <summary>
        /// Check whether the specified provider type is the one expected by this provider instance.
        /// </summary>
        /// <param name="providerType">Provider type string from a DownloadConnection entity.</param>
        /// <exception cref="Exception">If providerType is not equal to this instance's ProviderType.</exception>
        /// <remarks>
        /// This is a safety check for use when Service instance loads connections from the database, they should include
        /// some description of the intended provider in the 'provider_type' column.
        /// </remarks>
        protected virtual void CheckProviderType(string providerType)
        {
            // Comparison is exact and case sensitive; a null providerType throws
            // NullReferenceException instead.
            if (!providerType.Equals(this.ProviderType))
            {
                logger.LogError($"{nameof(CheckProviderType)}: invalid provider type {providerType}, should be {ProviderType}.");
                throw new Exception("Invalid Provider type " + providerType);
            }
        }
    }
}
