using System.Net;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using Chronic;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Utilities;
using PelroLor.Downloader.Service.ConnectionServices;

namespace PelroLor.Downloader.Service.ConnectionProviders
{
    /// <summary>
    /// Provider for an HTML index URL without any authentication.
    /// </summary>
    public class HtmlIndex : HttpDownloadBase
    {
        /// <summary>
        /// Name of the configuration file for specifying extensions to always ignore - files with these file extensions will
        /// not be available for download. The file is expected in the same folder as the executable.
        /// </summary>
        private const string IGNOREEXT_FILE = "IgnoreLinkExtensions.txt";

        private readonly IDataService downloadRepository;

        private readonly INotificationService notificationService;

        /// <summary>
        /// List of file extensions to exclude (such as pdf, docx, png) from available downloads.
        /// </summary>
        private List<string> ignoreExtensions;

        /// <summary>
        /// Provider type, should match that in ProviderFactory configuration.
        /// </summary>
        public override string ProviderType => ProviderFactory.TypeHtmlIndex;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public HtmlIndex(ILogger<HttpDownloadBase> logger, ICredentialStore credentialService, IDataService downloadRepository, INotificationService notificationService) : base(logger, credentialService)
        {
            this.downloadRepository = downloadRepository;
            this.notificationService = notificationService;
            ignoreExtensions = LoadIgnoreExtensions();
        }

        /// <summary>
        /// Use http GET requests to obtain the list of downloads available from the specified index URL.
        /// </summary>
        /// <param name="connection">DownloadConnection entity.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns>Number of new downloads added</returns>
        /// <exception cref="ArgumentNullException">If connection is null</exception>
        /// <exception cref="HttpRequestException">If the connection provider type does not match this provider's type</exception>
        /// <exception cref="HttpRequestException">If the request fails (ie response is not 200).</exception>
        public override async Task<int> RefreshAvailableFilesAsync(DownloadConnection connection, CancellationToken cancellationToken)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            CheckProviderType(connection.ProviderType);

            // BaseUrl must be an absolute URI; it also serves as the base for resolving relative
            // links found on the page.
            var url = new Uri(connection.BaseUrl);

            // Redirects are not followed by the client, so a 301 or 302 arrives here as a failure
            // rather than as the target page.
            using var response = await GetHttpResponseAsync(connection, url.OriginalString, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                var reason = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                // For a redirect the Location header is appended to the error text so the log
                // shows where the index moved.
                if (response.StatusCode == HttpStatusCode.Found || response.StatusCode == HttpStatusCode.Moved)
                {
                    if (response.Headers.Location != null)
                    {
                        reason += ": " + response.Headers.Location.ToString();
                    }
                }

                logger.LogError($"RefreshAvailableFilesAsync: request failed with status {reason}");
                throw new HttpRequestException(reason);
            }

            // The body is read as a string only after the status check, so failed responses never
            // reach the parser.
            var rawHtml = await response.Content.ReadAsStringAsync();
            return ParseHTMLForFileLinks(rawHtml, url, connection);
        }

        /// <summary>
        /// Parse the provided raw HTML to get a list of files available,
        /// then populate the Downloads collection for the specified connection.
        /// </summary>
        /// <param name="rawHtml">Raw HTML from the specified baseUrl</param>
        /// <param name="baseUrl">URL of the loaded page - files may be specified with relative URLs</param>
        /// <param name="connection">DownloadConnection entity.</param>
        /// <returns></returns>
        private int ParseHTMLForFileLinks(string rawHtml, Uri baseUrl, DownloadConnection connection)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(rawHtml);
            var newDownloads = 0;
            // SelectNodes returns null rather than an empty collection when the page has no
            // anchors; in that case nothing is added and no file is marked unavailable.
            var links = doc.DocumentNode.SelectNodes("//a");
            if (links != null)
            {
                List<string> availableUrls = new List<string>();
                foreach (var node in links.Where(n => n.Attributes.Contains("href")))
                {
                    var link = node.Attributes["href"].Value;
                    // Only hrefs with a file extension count as downloads, so folder links and
                    // pages without one are skipped. Extensions are compared without the dot, e.g.
                    // "report.PDF" gives "pdf", lower-cased like the ignore list.
                    if (!string.IsNullOrEmpty(link) && Path.HasExtension(link)
                        && !ignoreExtensions.Contains(Path.GetExtension(link).Replace(".", "").ToLower()))
                    {
                        Uri? validatedUrl = null;
                        try
                        {
                            // An absolute link is accepted only when its host equals the index
                            // host; links to other hosts are dropped.
                            validatedUrl = new Uri(link);
                            if (!validatedUrl.Host.Equals(baseUrl.Host))
                            {
                                validatedUrl = null;
                            }
                        }
                        catch (UriFormatException)
                        {
                            validatedUrl = new Uri(baseUrl, link);
                        }

                        if (validatedUrl != null)
                        {
                            // Every listed URL is collected, including ones already downloaded, so
                            // the vanish check below only flags files truly absent from the page.
                            availableUrls.Add(validatedUrl.ToString());
                            var timestamp = ExtractDateTime(RawHtmlContainer(node));
                            var metaData = downloadRepository.SerializeMetaData(new Dictionary<string, object>() { { "timestamp", timestamp } });
                            // The timestamp lets a file already downloaded be matched again only
                            // if the page still shows the same or an older date; a newer date
                            // yields no match and so a new download record.
                            var existing = MatchDownload(validatedUrl.ToString(), connection.Files, timestamp);
                            // Only records not yet saved locally are updated; a match that already
                            // has a LocalFilename is left untouched.
                            if (existing != null && existing.LocalFilename == null)
                            {
                                existing.MetaData = metaData;
                                // A file previously marked NotAvailable that is listed again is
                                // put back to WillRetry so it is retried.
                                if (existing.StatusCode == DownloadStatusCode.NotAvailable)
                                {
                                    connection.RelatedLogs.Add(new ConnectionLogMessage(connection.Id).GetDownloadAvailableRetryMessage(existing));
                                    logger.LogInformation(
                                        $"{connection.Name}: previously failed download {existing.FileUrl} available again, will retry.");
                                    existing.StatusCode = DownloadStatusCode.WillRetry;
                                }
                                else
                                {
                                    logger.LogDebug(
                                    $"{connection.Name}: updated metadata on waiting download {existing.FileUrl}.");
                                }
                            }
                            else if (existing == null)
                            {
                                // New entries start as Wait, not WillRetry.
                                var newDownload = new DownloadFile()
                                {
                                    FileUrl = validatedUrl.ToString(),
                                    FriendlyName = FormatDisplayName(validatedUrl.ToString()),
                                    MetaData = metaData,
                                    StatusCode = DownloadStatusCode.Wait
                                };

                                connection.Files.Add(newDownload);
                                newDownloads++;
                                connection.RelatedLogs.Add(new ConnectionLogMessage(connection.Id).GetNewDownloadAvailableMessage(newDownload));
                                logger.LogInformation($"{connection.Name}: found new download {newDownload.FileUrl}.");
                            }
                        }
                    }
                }

                // This runs after the whole page is scanned, because a file can only be judged
                // missing once every link is known. Only pending files are checked, and each
                // missing one gets a log entry and a notice.
                foreach (var pending in connection.Files.Where(f => f.IsPending && !availableUrls.Contains(f.FileUrl)))
                {
                    pending.StatusCode = DownloadStatusCode.NotAvailable;
                    connection.RelatedLogs.Add(new ConnectionLogMessage(connection.Id).GetDownloadNlaMessage(pending));
                    notificationService.Send(NotificationMessage.DownloadNla(pending));
                    logger.LogInformation($"{connection.Name}: download {pending.FileUrl} no longer available.");
                }
            }

            logger.LogDebug($"{connection.Name}: refreshed available downloads, {newDownloads} new.");
            return newDownloads;
        }

        private DownloadFile? MatchDownload(string url, ICollection<DownloadFile> existingDownloads, DateTime? newTimestamp)
        {
            // Records not yet saved locally sort first, then the highest Id, so a waiting record
            // is preferred over a finished one with the same URL.
            DownloadFile? matched = existingDownloads.Where(d => !string.IsNullOrWhiteSpace(d.FileUrl) && d.FileUrl.Equals(url))
                .OrderByDescending(d => d.LocalFilename == null ? 1 : 0).ThenByDescending(d => d.Id).FirstOrDefault();
            // Without a new timestamp, or when the match is still waiting, the match is returned
            // as is.
            if (newTimestamp != null && matched != null && matched.LocalFilename != null)
            {
                try
                {
                    var oldMetaData = downloadRepository.DeserializeMetaData(matched.MetaData);
                    // A missing, non-DateTime or older stored timestamp means the listing is newer
                    // than the saved copy, so no match is returned and the file is offered again.
                    if (!oldMetaData.ContainsKey("timestamp") || (!(oldMetaData["timestamp"] is DateTime) || (DateTime)oldMetaData["timestamp"] < newTimestamp))
                    {
                         matched = null;
                    }
                }
                catch (Exception)
                {
                    matched = null;
                }
            }

            return matched;
        }

        /// <summary>
        /// Get the HTML content that directly contains the specified html node.
        /// This content is scanned for any timestamp that may be related to the file, ie. by placing in same blob of html.
        /// Different approaches are needed when the node has no outer HTML/markup.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        /// <example>
        ///     Directory listing (IIS): ListBucket/ prefix contains many nodes with same element type (<a>) in same location.
        ///     Just return the single a node's outer HTML.
        ///
        ///     Web page with <br /> tags separating elements: this resembles a text file, multiple downloads
        ///     in a single block of HTML with no markup to separate but <br /> splits elements into lines.
        ///     Return the line that contains the anchor.
        ///     
        ///     Web page with <pre> elements: text content similaly needs to be split across line breaks.
        /// </example>
        private string RawHtmlContainer(HtmlNode node)
        {
            // The XPath "//" searches the whole document, not just the parent, so the branch is
            // taken whenever the page has more than one element of this name.
            if (node.ParentNode.SelectNodes("//" + node.Name).Count > 1)
            {
                var blockOfHtml = node.ParentNode.InnerHtml;
                // Splits on <br>, <br/> and <br /> in any case, so each line holds one listing
                // entry.
                var lines = Regex.Split(blockOfHtml, @"\<br ?(/)?\>", RegexOptions.IgnoreCase);
                foreach (var line in lines)
                {
                    // A line is used only if it holds this anchor and no other element of the same
                    // name, so a date from a neighbouring entry is not picked up.
                    if (line.Contains(node.OuterHtml) && !line.Replace(node.OuterHtml, "").Contains("<" + node.Name))
                    {
                        return line;
                    }
                }

                if (node.Ancestors().Any(n => n.Name.ToLower().Equals("pre")))
                {
                    // Inside <pre> the entries are separated by newlines instead of <br>.
                    lines = blockOfHtml.Split("\n");
                    foreach (var line in lines)
                    {
                        if (line.Contains(node.OuterHtml) && !line.Replace(node.OuterHtml, "").Contains("<" + node.Name))
                        {
                            return line;
                        }
                    }
                }

                // With no single-entry line, only the anchor itself is scanned, which may hold no
                // date.
                return node.OuterHtml;
            }

            return node.ParentNode.InnerHtml;
        }

        /// <summary>
        /// Try to find a datetime value in the specified raw text.  Passes the date part (first match) to the Chronic library,
        /// which then "figures it out" from whatever remains (ie. tries to parse any time component after the date).
        /// </summary>
        /// <param name="rawText"></param>
        /// <returns>DateTime if it could be determined, else NULL.</returns>
        private DateTime? ExtractDateTime(string rawText)
        {
            // Matches a numeric date such as "03/14/2021" or "3/4/21"; the first match in the text
            // wins.
            var dateMatch = Regex.Match(rawText, @"[0-3]?[0-9]/[0-3]?[0-9]/(?:[0-9]{2})?[0-9]{2}");
            if (dateMatch.Success)
            {
                var fullDateString = dateMatch.Value;
                // Only the text after the date is searched for a time, and the time must come
                // right after it.
                rawText = rawText.Substring(rawText.IndexOf(fullDateString) + fullDateString.Length).Trim();

                // Accepts "13:05", "1:05:09 pm" and similar; the time is joined to the date before
                // parsing.
                var timeMatch = Regex.Match(rawText, @"^[0-2]?[0-9]\:[0-5][0-9](?:\:[0-5][0-9])? ?(?:[ap]m)?", RegexOptions.IgnoreCase);
                if (timeMatch.Success)
                {
                    fullDateString += " " + timeMatch.Value;
                }

                var parser = new Parser();
                var result = parser.Parse(fullDateString);
                // Chronic returns null when it cannot parse, which gives a null timestamp.
                return result?.Start;
            }

            return null;
        }

        /// <summary>
        /// Load file extensions from a text file in the same folder as the executable.
        /// One extension per line.
        /// </summary>
        /// <returns></returns>
        private List<string> LoadIgnoreExtensions()
        {
            List<string> extensions = new List<string>();
            try
            {
                var filePath = Path.Combine(AppContext.BaseDirectory, IGNOREEXT_FILE);
                var fileContents = System.IO.File.ReadAllText(filePath);
                // Entries are trimmed and lower-cased, which also strips "\r" from Windows line
                // endings. An empty line adds an empty entry.
                extensions.AddRange(fileContents.Split("\n").Select(e => e.Trim().ToLower()));
            }
            catch (Exception ex)
            {
                // If the file is missing or unreadable, no extensions are ignored and the provider
                // still starts.
                logger.LogError(ex, "Failed to load IgnoreLinkExtensions.txt.");
            }

            return extensions;
        }
    }
}
