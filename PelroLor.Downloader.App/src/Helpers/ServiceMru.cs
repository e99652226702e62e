/*
 * Keeps a most-recently-used list of service host and port pairs in a text file in the app data
 * directory, with one "host:port" line per entry. Get reads and validates the lines, skipping bad
 * ones, and returns localhost:5005 when no file exists yet. AddLatest reads that list, moves the
 * given pair to the front and writes back at most 10 lines. Both log failures instead of throwing.
 */
using PelroLor.Downloader.App.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelroLor.Downloader.App.Helpers
{
    /// <summary>
    /// Implements a small MRU list of last URL host names and ports to suggest on the Startup Connect dialog
    /// </summary>
    public class ServiceMRU
    {
        public const string MRU_FILENAME = "Downloader_MRU.txt"; 
        public const string DEFAULT_SERVICE_HOST = "localhost";
        public const int DEFAULT_SERVICE_PORT = 5005;

        //struct to hold a Host name and Port number
        public struct ServiceHost
        {
            public String HostName { get; set; }
            public Int32 PortNumber { get; set; }
        }


        /// <summary>
        /// An existing but empty file gives an empty list, not the default entry. A read error is
        /// logged, and the entries parsed before it are returned.
        /// </summary>
        public static List<ServiceHost> Get()
        {
            //return an MRU list of ServiceHosts.  If the MRU file is not present then return default test values.

            List<ServiceHost> list = new List<ServiceHost>();
            ILogger logger = ((App)App.Current).GetServiceOrCreateInstance<ILogger>();

            string file = GetFullPath();
            if (File.Exists(file))
            {
                try
                {
                    // Splitting on "\n" and then trimming handles both LF and CRLF files, because
                    // Trim removes the leftover "\r"; blank lines are dropped.
                    string[] lines = File.ReadAllText(file).Split("\n").Select(l => l.Trim()).Where(l => !String.IsNullOrWhiteSpace(l)).ToArray();
                    foreach (var line in lines)
                    {
                        // A line must have exactly one colon and an all-digit port: "host:5005" is
                        // kept, while "host", "host:" and any IPv6 literal containing colons are
                        // skipped. A digit string too long for Int32 makes Parse throw, which ends
                        // the read at the outer catch.
                        string[] entry = line.Split(":");
                        if (entry.Length != 2 || String.IsNullOrWhiteSpace(entry[0]) || !Regex.IsMatch(entry[1], "^\\d+$"))
                        {
                            logger.Error("ServiceMRU: MRU entry " + line + " is not valid.");
                            continue;
                        }
                        
                        list.Add(new ServiceHost() { HostName = entry[0], PortNumber = Int32.Parse(entry[1]) });
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "ServiceMRU: unable to read MRU list from file " + file + ".");
                }
            }
            else
            {
                list.Add(new ServiceHost() { HostName = DEFAULT_SERVICE_HOST, PortNumber = DEFAULT_SERVICE_PORT });
            }

            return list;
        }

        /// <summary>
        /// The host match is case-sensitive, so "LocalHost" and "localhost" stay separate entries.
        /// When no file exists yet, Get's default localhost entry is written behind the new one.
        /// </summary>
        public static void AddLatest(string hostName, Int32 port)
        {
            try
            {
                var list = Get();

                var entry = list.FirstOrDefault(l => l.HostName.Equals(hostName) && l.PortNumber == port);
                // ServiceHost is a struct, so FirstOrDefault returns a default value (null host,
                // port 0) on no match; comparing against default(ServiceHost) tells the two cases
                // apart.
                if (!entry.Equals(default(ServiceHost)))
                    list.Remove(entry);

                list.Insert(0, new ServiceHost() { HostName = hostName, PortNumber = port });

                //keep up to 10 entries in the list
                var lines = list.Take(10).Select(l => l.HostName + ":" + l.PortNumber.ToString()).ToArray();
                File.WriteAllLines(GetFullPath(), lines);
            }
            catch (Exception ex)
            {
                var logger = ((App)App.Current).GetServiceOrCreateInstance<ILogger>();
                logger.Error(ex, "ServiceMRU: failed to update MRU list.");
            }
        }

        private static string GetFullPath()
      {
            return Path.Combine(AppConfig.GetDataDirPath(), MRU_FILENAME);
      }
    }
}
