/*
 * Keeps the app's license state for the service, loading the stored license once through the
 * LicenseSpring manager and then running an online check when the last check is old or the license
 * has expired. IsLicensed is the entry point: GetLicenseInformation and GetCurrentCustomerId call
 * it before reading the shared license field, and UpdateLicense and DeactivateLicense replace or
 * clear that field. Each IsLicensed call also starts the unlicensed notification without awaiting
 * it. A valid license still fails unless local listening is configured or the license carries the
 * enterprise feature. Scoped services (credential store, data service, options, notifier) are
 * resolved from a fresh scope per operation.
 */
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Extensions;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Utilities;
using LicenseSpring;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace PelroLor.Downloader.Service.ConnectionServices
{
    public sealed class LicenseService
    {
        #region Constants

        public const string CREDENTIAL_ID_PAYMENT = "SYS_STRIPE";
        private const string CREDENTIAL_ID = "SYS_LICENSESPRING";
        private const string PRODUCT_CODE = "YOUR_PRODUCT_CODE";
        private const string FEATURE_CODE_ENTERPRISE = "YOUR_ENTERPRISE_FEATURE_CODE";
        private const string APP_NAME = "PelroLor Downloader";
        private const string LICENSE_FILENAME = "license.key";
        private const int NOTIFY_REPEAT_DAYS = 5;
        private const int CHECK_DAYS = 2;
        private const int MAX_DAYS_WITHOUT_CHECK = 10;

        #endregion

        #region Fields

        /// <summary>
        /// Read from the executing assembly on every access and passed to the license manager as
        /// the app version.
        /// </summary>
        private string appVersion {  get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }      
        /// <summary>
        /// Null until loaded, and null again after a successful deactivation or after CheckLicense
        /// drops a license that has gone too long without a successful check.
        /// </summary>
        private ILicense license;
        private bool isInit;
        private ILogger<LicenseService> logger;
        private IServiceScopeFactory scopeFactory;
        /// <summary>
        /// Set only by CheckLicense and cleared at the start of each IsLicensed call, so
        /// GetLicenseInformation reports the error from the most recent check only.
        /// </summary>
        private string licenseCheckError;
        private Credential apiCredential;

        #endregion

        #region Initialization

        public LicenseService(ILogger<LicenseService> logger, IServiceScopeFactory scopeFactory)
        {
            this.logger = logger;
            this.scopeFactory = scopeFactory;
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Static, so it applies to every instance; once it has a value, IsLicensed and
        /// GetLicenseInformation return fixed results without touching the license manager.
        /// </summary>
        public static bool? IsTestLicense { get; internal set; }

        public async Task<bool> IsLicensed()
        {
            licenseCheckError = null;
            if (IsTestLicense.HasValue) return IsTestLicense.Value;
            // The stored license is read only once; GetLicense sets isInit, and later calls reuse
            // the license field.
            if (!isInit)
            {
                logger.LogDebug("Loading application license.");
                license = await GetLicense();

                if (license != null)
                    logger.LogInformation($"License found: {license.Status()}.");
                else
                    logger.LogInformation("License not found.");
            }

            if (license != null)
            {
                // With CHECK_DAYS = 2, a license last checked 3 days ago is checked online again;
                // an expired license whose last check is on or before its validity end is also
                // rechecked, so a renewal made after expiry can be picked up.
                if (license.DaysPassedSinceLastCheck() >= CHECK_DAYS || (license.IsExpired() && license.LastCheckDateUTC() <= license.ValidityPeriodUTC()))
                    license = await CheckLicense();
            }

            // Not awaited: the notification runs in the background while the result is computed.
            PerformLicenseNotification();
            bool isvalid = license?.IsValid() ?? false;
            if(isvalid)
                isvalid = IsLicenseTypeAllowed(out string _);
            return isvalid;
        }

        public async Task<string> GetLicenseInformation()
        {
            if (IsTestLicense.HasValue)
                return IsTestLicense.Value ? "Test Licensed" : "Test NOT Licensed";
            bool isValid = license?.IsValid() ?? false;
            // On the first call isValid comes from IsLicensed, which already includes the type
            // check, so a disallowed license then falls through to the expired or "Invalid"
            // messages rather than the type reason.
            if (!isInit) isValid = await IsLicensed();

            if(!string.IsNullOrEmpty(licenseCheckError))
                return "Verification failed: " + licenseCheckError;

            if (isValid)
            {
                if(!IsLicenseTypeAllowed(out string reason))
                    return reason;
                return $"Current, {license.DaysRemaining()} days until renewal."; 
            }
            if (license != null && license.IsExpired())
                return "Expired on " + license.ValidityPeriod().ToShortDateString() + ".";
            if (license != null)
                return "Invalid - " + license.Status() + ".";

            return "License not found.";
        }

        public async Task<string> GetCurrentCustomerId()
        {
            await IsLicensed();
            return license?.Owner().Reference;
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Returns null on success and the exception message on failure.
        /// </summary>
        public async Task<string> UpdateLicense(string key)
        {
            try
            {
                // Trimmed so pasted keys with surrounding whitespace match the active key.
                key = key.Trim();
                if (license != null && license.Status().IsActive())
                {
                    if (license.Key().Equals(key)) return null; // do nothing
                    
                    DeactivateLicense(); //de-activate (ignore any error as its likely expired or network error for remote)
                }

                var mgr = await GetLicenseManager();
                LicenseID id = LicenseID.FromKey(key);
                license = mgr.ActivateLicense(id);
                logger.LogInformation($"Activated License: {license.Status()}.");
                return null;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "UpdateLicense: failed to activate license.");
                return ex.Message;
            }
        }

        public string DeactivateLicense()
        {
            string result;
            // The license is cleared only when Deactivate succeeds; on failure it stays in place
            // and the message is returned.
            if (license != null && license.Status().IsActive())
            {
                try
                {
                    license.Deactivate(true);
                    logger.LogInformation($"De-activated License: {license.Status()}.");
                    license = null;
                    result = null;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"UpdateLicense: failed to deactivate license.");
                    result = ex.Message;
                }
            }
            else
            {
                logger.LogDebug("No active license to deactivate.");
                return "No active license to deactivate.";
            }
            
            return result;
        }

        #endregion

        #region Helpers

        private async Task<Credential> GetApiCredential()
        {
            // Cached after the first non-null result; a null from the store leads to another
            // lookup on the next call.
            if (apiCredential == null)
            {
                using var scope = scopeFactory.CreateScope();
                var credStore = scope.Get<ICredentialStore>();

                apiCredential = await credStore.GetCredential(CREDENTIAL_ID);
            }
            return apiCredential;
        }

        private async Task<ILicenseManager> GetLicenseManager()
        {
            using var scope = scopeFactory.CreateScope();
            // Despite the name, this is the full path of the license file under the app's base
            // directory.
            var dir = Path.Combine(AppContext.BaseDirectory, LICENSE_FILENAME);
            var opts = new ExtendedOptions() { LicenseFilePath = dir };
            var credStore = scope.Get<ICredentialStore>();

            Credential cred = await GetApiCredential();
            var settings = new Configuration(cred?.Username, cred?.Secret, PRODUCT_CODE, APP_NAME, appVersion, opts);
            // The shared manager instance is initialized again with fresh settings on each call.
            var manager = LicenseManager.GetInstance();
            manager.Initialize(settings);
            return manager;
        }

        private async Task<ILicense> GetLicense()
        {
            LicenseSpring.ILicenseManager mgr = await GetLicenseManager();
            var current = mgr.CurrentLicense();
            // Marks loading as done even when no license was found, so IsLicensed will not reload
            // from file.
            isInit = true;
            return current;
        }

        private async Task<ILicense> CheckLicense()
        {
            licenseCheckError = null;
            if (license != null)
            {
                logger.LogDebug($"License last checked {license.DaysPassedSinceLastCheck()} days ago, performing online check now.");
                Exception checkException = null;
                // A failed online check is kept rather than thrown, so the re-read below decides
                // whether the license survives.
                try
                {
                    license.Check();
                }
                catch (Exception e)
                {
                    checkException = e;
                }
                
                var lc = await GetLicense();

                // With MAX_DAYS_WITHOUT_CHECK = 10, a failed check 12 days after the last success
                // drops the license and records the error; after 4 days the license is kept.
                if (lc != null && lc.DaysPassedSinceLastCheck() >= MAX_DAYS_WITHOUT_CHECK)
                {
                    licenseCheckError = checkException?.Message ?? "unknown error";
                    logger.LogError(checkException, $"License check failed and {lc.DaysPassedSinceLastCheck()} since last check, disabling.");
                    lc = null;
                }
                else if (lc != null)
                    logger.LogInformation($"License found: {lc.Status()}.");
                else
                    logger.LogInformation("License not found.");

                return lc;
            }

            logger.LogError("No license present, online check not possible.");
            return null;
        }

        /// <summary>
        /// Runs without being awaited by its caller, so its exceptions never reach IsLicensed.
        /// </summary>
        private async void PerformLicenseNotification()
        {
            bool isValid = license?.IsValid() ?? false;
            if (!isValid)
            {
                using var scope = scopeFactory.CreateScope();
                var repository = scope.Get<IDataService>();
                var last = await repository.GetLastConnectionLogByKeyAsync("SYSTEM", DownloadLog.MessageKeys.LICENSENOTIFY.ToString());
                // Sends at most one email every NOTIFY_REPEAT_DAYS (5) days, based on the last
                // LICENSENOTIFY log entry. With no entry at all, it sends straight away.
                if (last == null || last.LogTime < DateTime.Now.AddDays(0-NOTIFY_REPEAT_DAYS))
                {
                    logger.LogDebug("Last license notification " + (last?.LogTime.ToShortDateString() ?? "not found") + ", sending notification now.");
                    var sys = await repository.GetSystemAccessAsync(SystemAccess.SysKeys.Configure);
                    var accessList = sys?.AccessList ?? new System.Collections.Generic.List<string>();
                    // Called after loading has run, so it builds the message from the current
                    // license state without running IsLicensed again.
                    string licenseError = await GetLicenseInformation();
                    var msg = NotificationMessage.SystemNotification("Un-licensed", "Your Downloader service is not currently licensed: " + licenseError + ".\r\n" +
                        "The Downloader service will operate in evaluation mode, which means that file downloads will not occur.\r\n"
                        + "To resume automatic downloads, please purchase an updated license via the Downloader app.", accessList);
                    var ns = scope.Get<INotificationService>();
                    ns.Send(msg);

                    logger.LogDebug($"Recording license notification sent.");
                    // Writing the LICENSENOTIFY entry restarts the five-day window checked above.
                    await repository.ReplaceConnectionLogByIdAndKeyAsync(new ConnectionLogMessage("SYSTEM").GetLicenseNotifyMessage(), null);
                }
            }
        }

        /// <summary>
        /// Validates the current license, and checks if the type is permitted based on the options.
        /// </summary>
        private bool IsLicenseTypeAllowed(out string reason)
        {
            reason = string.Empty;
            bool isValid = license?.IsValid() ?? false;
            if (!isValid)
            {
                reason = "License is not valid";
                return false;
            }
            using var scope = scopeFactory.CreateScope();
            var opts = scope.Get<IOptionsSnapshot<DownloaderSettings>>();
            var settings = opts.Value;

            // Local listening needs no enterprise feature, so any valid license is accepted.
            if (settings.IsListenLocal()) return true;

            try
            {
                // Any exception from the feature lookup is treated as the license lacking the
                // enterprise feature.
                var feature = license.Feature(FEATURE_CODE_ENTERPRISE);
                // exists, valid
                return true;
            }
            catch (Exception)
            {
                logger.LogWarning("Network operation requires an Enterprise license, current license is Standard.");
                reason = "Network operation requires an Enterprise license";
                return false;
            }
        }
        #endregion
    }
}
