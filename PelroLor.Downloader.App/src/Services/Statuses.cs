/*
 * Caches the service's code-to-label table for statuses and answers questions about status codes.
 * The constructor starts Load, which fetches the list through ServiceClient and refills the
 * dictionary that LabelFor reads. The Is... checks compare a code with the StatusCodes member
 * names and don't use the loaded list.
 */
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.ServiceDefinitions;
using Microsoft.UI.Xaml.Controls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelroLor.Downloader.App.Services
{
    /// <summary>
    /// Class to load and check Statuses
    /// </summary>
    public class Statuses
    {
        private ServiceClient? serviceClient;
        private ILogger? logger;

        private Dictionary<string, string> statusDefs = new Dictionary<string, string>();

        public Statuses(ServiceClient serviceClient, ILogger logger)
        {
            this.serviceClient = serviceClient;
            this.logger = logger;
            
            // The load is started without waiting, so LabelFor returns empty strings until the
            // fetch completes.
            Load();
        }


        /// <summary>
        /// The dictionary is cleared only after the list arrives, so a failed fetch keeps the
        /// previous labels. Cancellation is ignored silently, and other errors are logged. A code
        /// listed twice makes Add throw, which is logged, and the labels added before it are kept.
        /// </summary>
        public async Task Load()
        {
            try
            {
                StatusList statusList = await serviceClient.GetStatusListAsync();
                statusDefs.Clear();
                foreach (StatusDef def in statusList.Statuses)
                {
                    statusDefs.Add(def.Code, def.Label);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                logger!.Error(ex, "Statuses: failed to load status list.");
            }
        }


        /// <summary>
        /// Unknown codes, including every code before Load finishes, give an empty string rather
        /// than throwing.
        /// </summary>
        public string LabelFor(string code)
        {
            if (!statusDefs.ContainsKey(code))
            {
                return String.Empty;
            }
            else
            {
                return statusDefs[code];
            }
        }

        /// <summary>
        /// Comparison is ordinal and case-sensitive against member names: "WillRetry" matches, but
        /// "willretry" does not.
        /// </summary>
        public bool IsWaitOrRetry(string code)
        {
            return (code.Equals(Statuses.StatusCodes.Wait.ToString()) ||
                code.Equals(Statuses.StatusCodes.WillRetry.ToString()));
        }

        public bool IsFailedOrIgnore(string code)
        {
            return (code.Equals(Statuses.StatusCodes.Failed.ToString()) ||
                code.Equals(Statuses.StatusCodes.Ignore.ToString()));
        }

        public bool IsInProgressOrQueued(string code)
        {
            return (code.Equals(Statuses.StatusCodes.InProgress.ToString()) ||
              code.Equals(Statuses.StatusCodes.Queued.ToString()));
        }

        /// <summary>
        /// The service's codes are compared with these member names, not with their numeric values.
        /// </summary>
        public enum StatusCodes
        {
            Wait, Queued, InProgress, Failed, WillRetry, Complete, Ignore
        }
    }


}
