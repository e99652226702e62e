using System;
using System.Collections.Generic;
using System.Net;

namespace PelroLor.Downloader.Service
{
    public class DownloaderSettings
    {
        /// <summary>
        /// The TCP port that the the gRPC service will listen on.
        /// </summary>
        public int ServicePort { get; set; } = 5005;

        /// <summary>
        /// The IP address that the the gRPC service will listen on.
        /// </summary>
        public string ListenAddress { get; set; } = "localhost";

        /// <summary>
        /// How often to refresh all connections (in minutes, 0 to disable).
        /// </summary>
        public int AutoUpdateInterval { get; set; } = 60;

        /// <summary>
        /// The maximum number of times a download will be attempted before marking as failed.
        /// </summary>
        public int MaximumRetries { get; set; } = 4;

        /// <summary>
        /// The maximum number of downloads to run in parallel.
        /// </summary>
        public int MaxConcurrentDownloads { get; set; } = 3;

        /// <summary>
        /// The number of days to keep the connection activity log. 
        /// </summary>
        public int MaxDaysToKeepConnectionLogs { get; set; } = 30;

        /// <summary>
        /// The length of time after which to notify of persistent issues with a feed.
        /// </summary>
        public int NotifyFailureAfterHours { get; set; } = 24;

        /// <summary>
        /// The delay in seconds secs between repeated Salesforce download requests.
        /// </summary>
        public int SalesforceDownloadDelay { get; set; } = 61;

        #region Methods

        public bool IsValid(out string error)
        {
            var errors = new List<string>();

            // Validation only reports ranges; defaults (60, 4, 3, 30, 24) all pass, so a missing
            // config section yields a valid object.
            if (AutoUpdateInterval is < 0 or > 1440)
                errors.Add("AutoUpdateInterval minutes must be between 0 (disabled) and 1440 (1 day)");

            if (MaximumRetries is < 0 or > 10)
                errors.Add("MaximumRetries must be between 0 and 10");

            if (MaxConcurrentDownloads is < 1 or > 10)
                errors.Add("MaxConcurrentDownloads must be between 1 and 10");

            if (MaxDaysToKeepConnectionLogs is < 1 or > 365)
                errors.Add("MaxDaysToKeepConnectionLogs must be between 1 and 365");

            if (NotifyFailureAfterHours is < 0 or > 168)  // 0 or 7 days
                errors.Add("NotifyFailureAfterHours must be between 0 (disabled) and 168 (7 days)");

            // All failures are joined with ", " so the caller gets every problem at once; error is
            // "" when valid.
            error = String.Join(", ", errors);
            return errors.Count == 0;
        }

        public bool IsListenLocal()
        {
            return ListenAddress.ToLower().Trim().Equals("localhost") || IPAddress.Loopback.ToString().Equals(ListenAddress);
        }

        /// <summary>
        /// Splits on ';' and resolves each entry; duplicates are kept, and a DNS failure throws out
        /// of this method.
        /// </summary>
        internal static List<IPAddress> ParseListenIPs(string listenAddress)
        {
            var addresses = new List<IPAddress>();

            // semi-colon separated
            foreach (var addr in listenAddress.Split(";", StringSplitOptions.TrimEntries))
            {
                // "*" wins over every other entry: earlier addresses are discarded and later ones
                // are never read.
                if (addr.Equals("*"))
                {
                    // Any IPv4
                    addresses.Clear();
                    addresses.Add(IPAddress.Any);
                    break;
                }

                // Entries are trimmed, so spaces around ';' are allowed.
                if (addr.ToLower().Trim().Equals("localhost"))
                {
                    // IPv4 for gRPC current client / server compatibility
                    addresses.Add(IPAddress.Loopback);
                    continue;
                }

                // Anything that is not a literal IP is treated as a host name and may add several
                // IPv4 and IPv6 addresses.
                if (!IPAddress.TryParse(addr, out var ipAddress))
                {
                    // host or IP4/6 address resolution
                    var entry = Dns.GetHostEntry(addr);
                    foreach (IPAddress address in entry.AddressList)
                    {
                        // include all found addresses
                        addresses.Add(address);
                    }
                }
                else
                {
                    addresses.Add(ipAddress);
                }
            }

            return addresses;
        }
        #endregion
    }
}
