/*
 * Downloads Salesforce data export files for a connection by reading the export index page,
 * tracking which files appeared or disappeared, and fetching each file through the HTTP download
 * base. Requests authenticate with a sid cookie that holds an access token, obtained by exchanging
 * the connection's stored refresh token. Tokens and per-connection throttle times are kept in
 * static dictionaries shared by every instance. A request that comes back with an error status or
 * a login page clears the session and is retried once, and downloads are spaced by at least the
 * configured delay, never less than 60 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Utilities;
using PelroLor.Downloader.ServiceDefinitions.Common;
using HtmlAgilityPack;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PelroLor.Downloader.Service.ConnectionProviders
{
    public class SalesforceDataExport : HttpDownloadBase
    {
        public const string CREDENTIAL_ID = "SYS_SFCONNECTED";
        
        /// <summary>
        /// Access tokens keyed by connection id; ClearCookies removes them so the next
        /// CreateCookies asks for a fresh one.
        /// </summary>
        private static ConcurrentDictionary<string, string> salesforceSessions = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Per connection, the UTC time from which the most recent download's delay is counted.
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> delayRefs = new ConcurrentDictionary<string, DateTime>();

        private const string dataExportUrl = "/servlet/servlet.OrgExport";

        /// <summary>
        /// Seconds; a smaller configured SalesforceDownloadDelay is raised to this.
        /// </summary>
        private const int MINIMUM_DELAY = 60;
        private const int PROGRESS_UPDATE_INTERVAL_MS = 1000;

        private INotificationService notificationService;
        private readonly IOptionsMonitor<DownloaderSettings> optionsMonitor;

        public override string ProviderType => ProviderFactory.TypeSalesforce;

        public SalesforceDataExport(ILogger<SalesforceDataExport> logger, 
            Authentication.ICredentialStore credentialService, 
            INotificationService notificationService,
            IOptionsMonitor<DownloaderSettings> optionsMonitor)
            : base(logger, credentialService)
        {
            this.notificationService = notificationService;
            this.optionsMonitor = optionsMonitor;
        }

        /// <summary>
        /// Index lines that start with the export servlet path are file URLs relative to BaseUrl.
        /// Pending files missing from the index become NotAvailable and are logged and sent as
        /// notifications. Known files that reappear after being NotAvailable go back to WillRetry,
        /// and unseen URLs are added as Wait. Returns the number of files added.
        /// </summary>
        public override async Task<int> RefreshAvailableFilesAsync(DownloadConnection connection, CancellationToken cancellationToken)
        {
            _ = connection ?? throw new ArgumentNullException(nameof(connection));
            CheckProviderType(connection.ProviderType);

            using var response = await GetHttpResponseAsync(connection, dataExportUrl, cancellationToken);
            var content = await response.Content.ReadAsStringAsync();

            var fileUrls = content.Split("\n").ToList().Where(f => !string.IsNullOrWhiteSpace(f) && f.StartsWith(dataExportUrl));
            // Stored URLs are absolute, so BaseUrl's length is cut off before comparing them with
            // the relative index lines.
            var noLongerAvailable = connection.Files.Where(f => f.IsPending && !fileUrls.Contains(f.FileUrl.Substring(connection.BaseUrl.Length)));
            foreach (var nla in noLongerAvailable)
            {
                nla.StatusCode = DownloadStatusCode.NotAvailable;
                connection.RelatedLogs.Add(new ConnectionLogMessage(connection.Id).GetDownloadNlaMessage(nla));
                notificationService.Send(NotificationMessage.DownloadNla(nla));
                logger.LogInformation($"{connection.Name}: download {nla.FileUrl} no longer available.");
            }

            var newFiles = 0;
            foreach (var fileUrl in fileUrls)
            {
                // The lookup is by the full absolute URL, matching how new files are stored below.
                var existingFile = connection.Files.FirstOrDefault(f => f.FileUrl != null && f.FileUrl.Equals($"{connection.BaseUrl}{fileUrl}"));

                // A file marked NotAvailable that appears again goes back to WillRetry with its
                // retry count reset, and is not counted as new.
                if (existingFile != null && existingFile.StatusCode == DownloadStatusCode.NotAvailable)
                {
                    existingFile.StatusCode = DownloadStatusCode.WillRetry;
                    existingFile.NumberOfRetries = 0;
                    connection.RelatedLogs.Add(new ConnectionLogMessage(connection.Id).GetDownloadAvailableRetryMessage(existingFile));
                    logger.LogInformation($"{connection.Name}: previously failed download {existingFile.FileUrl} available again, will retry.");
                    continue;
                }

                // Files already known in any other state are left untouched; only unseen URLs are
                // added as Wait.
                if (existingFile == null)
                {
                    var download = new DownloadFile
                    {
                        FileUrl = $"{connection.BaseUrl}{fileUrl}",
                        FriendlyName = FormatDisplayName($"{connection.BaseUrl}{fileUrl}"),
                        StatusCode = DownloadStatusCode.Wait
                    };

                    connection.Files.Add(download);
                    newFiles++;
                    connection.RelatedLogs.Add(new ConnectionLogMessage(connection.Id).GetNewDownloadAvailableMessage(download));
                    logger.LogInformation($"{connection.Name}: found new download {download.FileUrl}.");
                }
            }

            logger.LogDebug($"{connection.Name}: refreshed available downloads, {newFiles} new.");

            return newFiles;
        }

        /// <summary>
        /// The friendly name is taken from the text after fileName= in the last path segment of the
        /// URL.
        /// </summary>
        public override string FormatDisplayName(string fileUrl)
        {
            var match = new Regex("fileName=(.*)[&|$]").Match(System.IO.Path.GetFileName(fileUrl));
            if (match.Groups.Count == 2)
            {
                return match.Groups[1].ToString();
            }
            else
            {
                return System.IO.Path.GetFileName(fileUrl);
            }
        }

        /// <summary>
        /// The throttle wait runs before the transfer, and the reference time is set at the start
        /// of a download, so the delay is measured between download starts, not from the end of the
        /// previous one.
        /// </summary>
        public override async Task DownloadFileAsync(DownloadFile download, System.IO.FileStream fileStream, IProgress<int> progress, CancellationToken cancellationToken)
        {
            await PerformLimitDelay(download.Connection, cancellationToken, progress);

            await base.DownloadFileAsync(download, fileStream, progress, cancellationToken);
        }

        /// <summary>
        /// The first response is checked leniently. If it fails, the cached session and cookies are
        /// cleared and the request is repeated once with strict checking, so the caller gets a
        /// valid response or an exception. A 429 throws at once without a retry.
        /// </summary>
        protected override async Task<HttpResponseMessage> GetHttpResponseAsync(DownloadConnection connection, string requestUrl, CancellationToken cancellationToken)
        {
            var response = await base.GetHttpResponseAsync(connection, requestUrl, cancellationToken);

            if (!await IsValidHttpResponseAsync(response))
            {
                logger.LogDebug($"GetHttpResponseAsync: invalid response, refreshing Session to try again.");

                ClearCookies(connection.Id);
                response.Dispose();
                response = await base.GetHttpResponseAsync(connection, requestUrl, cancellationToken);

                // With the flag set, any invalid response throws, so the result needs no check.
                await IsValidHttpResponseAsync(response, true);
            }

            return response;
        }

        /// <summary>
        /// Worked case: the sid cookie is created with an expiry one day ahead, so expiry minus one
        /// day is about when the session was made. A credential updated after that, or a missing
        /// credential (treated as DateTime.MaxValue), clears the cached session so a new one is
        /// built from the current refresh token.
        /// </summary>
        protected override async Task<CookieContainer> GetCookies(DownloadConnection connection)
        {
            try
            {
                if (requestCookies.ContainsKey(connection.Id))
                {
                    var currentCookies = requestCookies[connection.Id];
                    var uri = new Uri(connection.BaseUrl);

                    var sidCookie = currentCookies.GetCookies(uri)["sid"];
                    var credential = await this.credentialService.GetCredential(connection.Id);
                    if ((credential?.LastUpdated ?? DateTime.MaxValue) > sidCookie.Expires.AddDays(-1))
                    {
                        ClearCookies(connection.Id);
                    }
                }

            }
            catch (Exception initEx)
            {
                // A missing sid cookie or a failed credential lookup lands here and also forces a
                // new session.
                logger.LogError(initEx, $"RefreshSalesforceSessionAsync: error checking refresh state of authentication credentials for Org {connection.Id}, will reload.");
                ClearCookies(connection.Id);
            }

            return await base.GetCookies(connection);
        }

        /// <summary>
        /// Adds the Salesforce access token as a sid cookie for the connection's host on top of the
        /// base cookies, and throws rather than returning cookies without a session id.
        /// </summary>
        protected override async Task<CookieContainer> CreateCookies(DownloadConnection connection)
        {
            var cookies = await base.CreateCookies(connection);

            var sessionId = await GetSalesforceSessionIdAsync(connection);
            if (sessionId == null)
            {
                logger.LogError($"CreateCookies: cannot establish Salesforce session for Org {connection.Id}.");
                throw new Exception($"Cannot establish Salesforce session");
            }

            Uri uri = new Uri(connection.BaseUrl);
            var cookie = new Cookie("sid", sessionId, "/", uri.DnsSafeHost);
            // GetCookies compares credential updates against this one-day expiry.
            cookie.Expires = DateTime.Now.AddDays(1);

            cookies.Add(cookie);

            return cookies;
        }

        /// <summary>
        /// Drops the cached access token and then the base cookies for this connection; the base
        /// call runs only when a token was removed.
        /// </summary>
        protected override bool ClearCookies(string connectionId)
        {
            return salesforceSessions.TryRemove(connectionId, out _)
                   && base.ClearCookies(connectionId);
        }

        /// <summary>
        /// Worked case: with SalesforceDownloadDelay 30, the delay becomes 60. If the last
        /// reference was 20 s ago, this waits 40 s and reports progress 0 each second. It first
        /// moves the reference to now plus 40 s, so a concurrent or later call measures from this
        /// download's start. With no reference, or with 60 s or more elapsed, the reference is set
        /// to now and there is no wait.
        /// </summary>
        private async Task PerformLimitDelay(DownloadConnection connection, CancellationToken cancellationToken, IProgress<int> progress)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            int delay = Math.Max(optionsMonitor.CurrentValue.SalesforceDownloadDelay, MINIMUM_DELAY);

            if (delayRefs.ContainsKey(connection.Id))
            {
                int elapsed = (int)Math.Floor(DateTime.UtcNow.Subtract(delayRefs[connection.Id]).TotalSeconds);
                if (elapsed < delay)
                {
                    var delaySeconds = delay - elapsed;

                    logger.LogInformation($"{nameof(DownloadFileAsync)}: [{connection.Name}] waiting {delaySeconds} seconds to satisfy Salesforce download delay (last file at {delayRefs[connection.Id]} UTC).");

                    var thisDownloadStart = DateTime.UtcNow.AddSeconds(delaySeconds);
                    delayRefs[connection.Id] = thisDownloadStart;

                    while (!cancellationToken.IsCancellationRequested && DateTime.UtcNow < thisDownloadStart)
                    {
                        progress.Report(0);
                        // Cancellation during the wait throws from Task.Delay rather than ending
                        // the loop quietly.
                        await Task.Delay(PROGRESS_UPDATE_INTERVAL_MS, cancellationToken);
                    }
                    return;
                }
            }

            delayRefs[connection.Id] = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the cached token when present. Otherwise it refreshes the token and caches only
        /// a non-blank result, so a failed refresh returns null and is tried again on the next
        /// call.
        /// </summary>
        private async Task<string> GetSalesforceSessionIdAsync(DownloadConnection connection)
        {
            if (salesforceSessions.ContainsKey(connection.Id)) {
                return salesforceSessions[connection.Id];
            }

            string sessionId = await RefreshSalesforceSessionAsync(connection);
            if (!string.IsNullOrWhiteSpace(sessionId))
            {
                salesforceSessions[connection.Id] = sessionId;
            }

            return sessionId;
        }

        /// <summary>
        /// Exchanges the connection's stored refresh token (the credential's Secret) for an access
        /// token, using the connected app credential named by ProviderApp, or the SYS_SFCONNECTED
        /// credential when none is set. Every failure is logged and returns null rather than
        /// throwing.
        /// </summary>
        private async Task<string> RefreshSalesforceSessionAsync(DownloadConnection connection)
        {
            Credential credential;

            try
            {
                credential = await credentialService.GetCredential(connection.Id);
                if (credential == null)
                {
                    throw new Exception("Authentication token not found");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"RefreshSalesforceSessionAsync: failed to load authentication refresh token for Org {connection.Id}.");
                return null;
            }

            SalesforceAuthenticationClient auth;

            try
            {
                Credential app;

                if (!string.IsNullOrEmpty(connection.ProviderApp))
                {
                    app = await credentialService.GetAppCredential(connection.ProviderApp);

                    if (app == null)
                    {
                        throw new System.ApplicationException("Connected App " + connection.ProviderApp + " does not exist.");
                    }
                }
                else 
                {
                    app = await credentialService.GetCredential(CREDENTIAL_ID);
                }

                auth = new SalesforceAuthenticationClient(connection.BaseUrl, null, app.Username, app.Secret);
                await auth.TokenRefreshAsync(credential.Secret);

                // When the server issues a new refresh token, it is saved so the next refresh uses
                // it; an unchanged token is left as stored.
                if (credential.Secret != auth.RefreshToken)
                {
                    logger.LogInformation($"Authentication refresh token has been rotated for Org {connection.Id} [{credential.Username}], saving new value.");
                    await credentialService.SetCredential(connection.Id, credential.Username, auth.RefreshToken, null);
                }

                return auth.AccessToken;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"RefreshSalesforceSessionAsync: failed to refresh connection for Org {connection.Id}.");
                return null;
            }
        }

        /// <summary>
        /// Non-success statuses return false unless the strict flag is set or the status is 429,
        /// which always throws. HTML content is never accepted as valid: a login redirect returns
        /// false in lenient mode and throws in strict mode, and any other HTML throws.
        /// </summary>
        private async Task<bool> IsValidHttpResponseAsync(HttpResponseMessage response, bool throwExceptionOnTemporaryFailure = false)
        {
            if (!response.IsSuccessStatusCode)
            {
                if (throwExceptionOnTemporaryFailure || response.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    logger.LogError($"{nameof(IsValidHttpResponseAsync)}: failed with response {(int)response.StatusCode} {response.ReasonPhrase}.");
                    throw new HttpRequestException($"Request failed - {(int)response.StatusCode} {response.ReasonPhrase}");
                }
                else
                {
                    logger.LogDebug($"{nameof(IsValidHttpResponseAsync)}: failed with response {(int)response.StatusCode} {response.ReasonPhrase}.");
                    return false;
                }
            }

            if ((response.Content.Headers.ContentType?.MediaType ?? string.Empty).Equals("text/html"))
            {
                try
                {
                    var rawHtml = await response.Content.ReadAsStringAsync();
                    ThrowExceptionForHtmlContent(rawHtml);
                }
                catch (UnauthorizedAccessException ex)
                {
                    if (throwExceptionOnTemporaryFailure)
                    {
                        logger.LogError(ex, $"{nameof(IsValidHttpResponseAsync)}: encountered login redirect.");
                        throw;
                    }
                    logger.LogDebug($"{nameof(IsValidHttpResponseAsync)}: encountered login redirect.");
                    return false;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"{nameof(IsValidHttpResponseAsync)}: invalid response.");
                    throw;
                }
            }

            return true;
        }

        private void ThrowExceptionForHtmlContent(string rawHtml)
        {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(rawHtml);

            // A page made only of text nodes cannot be classified and falls through to the last
            // throw; every path out of this method throws.
            var containsNonText = !htmlDoc.DocumentNode.Descendants().All(n => n.NodeType == HtmlNodeType.Text);
            if (containsNonText)
            {
                var scripts = htmlDoc.DocumentNode.SelectNodes("//script");
                // A script containing redirectOnLoad marks a login redirect. One that also
                // mentions verification is reported as a likely MFA challenge instead, which
                // IsValidHttpResponseAsync rethrows rather than retrying.
                var containsRedirect = scripts != null && scripts.Any(n => n.InnerText.Contains("redirectOnLoad"));
                if (containsRedirect)
                {
                    if (scripts.Any(n => n.InnerText.Contains("verification")))
                    {
                        throw new NotSupportedException("unexpected response, possible MFA challenge - please check High Assurance is disabled");
                    }
                    throw new UnauthorizedAccessException("Salesforce login redirect detected");
                }
                throw new NotSupportedException("unexpected response, HTML content instead of file index");
            }
            throw new NotSupportedException("unexpected response, unable to parse HTML");
        }
    }
}
