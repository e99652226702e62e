/*
 * View model for a settings page. Its constructor starts loading the system settings, mail
 * settings, license status, access lists and app credentials from ServiceClient. Bindable
 * properties read from and write straight into the loaded SystemSettings and MailSettings objects.
 * Each accepted edit asks the service to validate or test those objects and raises
 * SystemSettingsValidated or MailSettingsValidated with the outcome. Save methods send the whole
 * edited object back and return true or false. License, purchase and portal-link actions combine
 * ServiceClient calls with PaymentService. Failures are logged and shown to the user through
 * NotificationHelper rather than thrown to callers.
 */
namespace PelroLor.Downloader.App.ViewModels;

using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using Grpc.Core;
using Microsoft.UI.Xaml;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static PelroLor.Downloader.App.Services.PaymentService;

public class SettingsViewModel : BindableBase
{
    #region Properties

    /// <summary>
    /// Returns null until system settings have loaded. The setter ignores text that does not parse
    /// as an int, so "abc" leaves the stored value alone and triggers no validation. A parsable
    /// value is written through the null-forgiving field, so it assumes the settings are loaded.
    /// The other numeric settings below follow the same pattern.
    /// </summary>
    public string? AutoUpdateInterval
    {
        get { return this.systemSettings?.Autoupdateinterval.ToString(); }
        set { if (int.TryParse(value, out int interval)) { this.systemSettings!.Autoupdateinterval = interval; this.ValidateSystemSettings(); } }
    }

    public string? MaximumRetries
    {
        get { return this.systemSettings?.Maximumretries.ToString(); }
        set { if (int.TryParse(value, out int retries)) { this.systemSettings!.Maximumretries = retries; this.ValidateSystemSettings(); } }
    }

    public string? MaxConcurrentDownloads
    {
        get { return this.systemSettings?.Maxconcurrentdownloads.ToString(); }
        set { if (int.TryParse(value, out int downloads)) { this.systemSettings!.Maxconcurrentdownloads = downloads; this.ValidateSystemSettings(); } }
    }

    public string? MaxDaysToKeepConnectionLogs
    {
        get { return this.systemSettings?.Maxdaystokeepconnectionlogs.ToString(); }
        set { if (int.TryParse(value, out int days)) { this.systemSettings!.Maxdaystokeepconnectionlogs = days; this.ValidateSystemSettings(); } }
    }

    public string? NotifyFailureAfterHours
    {
        get { return this.systemSettings?.Notifyfailureafterhours.ToString(); }
        set { if (int.TryParse(value, out int hours)) { this.systemSettings!.Notifyfailureafterhours = hours; this.ValidateSystemSettings(); } }
    }

    public string? SalesforceDownloadDelay
    {
        get { return this.systemSettings?.Salesforcedownloaddelay.ToString(); }
        set { if (int.TryParse(value, out int seconds)) { this.systemSettings!.Salesforcedownloaddelay = seconds; this.ValidateSystemSettings(); } }
    }

    /// <summary>
    /// Set only by ValidateSystemSettings, from the service's error text or an exception message.
    /// </summary>
    public string? SystemValidationError { get; private set; }

    /// <summary>
    /// Enable or disable email notifications, then test the mail settings.
    /// </summary>
    public bool EnableEmailNotification
    {
        // Reads false before mail settings load. Every mail setter below writes into mailSettings
        // and then runs a non-interactive mail test.
        get { return this.mailSettings?.Enablemailnotification ?? false; }
        set { this.mailSettings!.Enablemailnotification = value; this.TestMailSettings(false); }
    }

    /// <summary>
    /// Email from address - used for sending completion notifications.
    /// </summary>
    public string? MailFrom
    {
        get { return this.mailSettings?.Mailfrom; }
        set { this.mailSettings!.Mailfrom = value; this.TestMailSettings(false); }
    }

    /// <summary>
    /// Email to addresses - used for sending completion notifications.
    /// </summary>
    public string? MailTo
    {
        get { return this.mailSettings?.Mailto; }
        set { this.mailSettings!.Mailto = value; this.TestMailSettings(false); }
    }

    /// <summary>
    /// Email server and port - used for sending completion notifications.
    /// eg Insecure: localhost:25
    /// eg Implicit TLS: smtp-relay.gmail.com:465 MailTlsRequired = false
    /// eg Explicit TLS: smtp.office365.com:587 MailTlsRequired = true
    /// </summary>
    public string? MailServer
    {
        get { return this.mailSettings?.Mailserver; }
        // Host and Port are both derived by splitting this string, so their change notifications
        // are raised here.
        set { this.mailSettings!.Mailserver = value; this.OnPropertyChanged(nameof(this.MailServerHost)); this.OnPropertyChanged(nameof(this.MailServerPort)); this.TestMailSettings(false); }
    }

    public string? MailServerHost
    {
        // Splits at the first colon into at most two parts, so "smtp.office365.com:587" gives
        // "smtp.office365.com". A null server gives an empty string.
        get { return this.MailServer?.Split(':', 2)[0] ?? string.Empty; }
        // If the new host has no colon and a port is already known, the port is appended, so
        // "localhost" with port 25 stores "localhost:25". A value that already holds a colon is
        // stored as typed. Blank input stores an empty string only when no port is set; otherwise
        // it stores ":25".
        set { var newValue = string.IsNullOrWhiteSpace(value) ? string.Empty : value; if (!newValue.Contains(':') && !string.IsNullOrWhiteSpace(this.MailServerPort)) { newValue += ':' + this.MailServerPort; } this.MailServer = string.IsNullOrWhiteSpace(newValue) ? string.Empty : newValue; }
    }

    public string? MailServerPort
    {
        // ElementAtOrDefault(1) yields null when there is no colon, so "localhost" gives null and
        // "localhost:25" gives "25".
        get { return this.MailServer?.Split(':', 2)?.ElementAtOrDefault(1) ?? null; }
        // Rebuilds the server from the current host. Text that is not an int drops the port, so
        // host "localhost" with "x" stores "localhost". Parsing also normalises the number, so
        // "025" becomes "25".
        set { var newValue = this.MailServerHost; if (int.TryParse(value, out int port)) { newValue += ':' + port.ToString(); } this.MailServer = newValue; }
    }

    /// <summary>
    /// True if the MailServer requires authentication to send email - eg TLS (explicit MailTlsRequired = true)
    /// or false if the MailServer uses anonymous email - eg TLS (implicit MailTlsRequired = false)
    /// </summary>
    public bool MailTlsRequired
    {
        get { return this.mailSettings?.Mailtlsrequired ?? false; }
        set { this.mailSettings!.Mailtlsrequired = value; this.TestMailSettings(false); }
    }

    public string? MailUser
    {
        get { return this.mailSettings?.Mailuser; }
        set { this.mailSettings!.Mailuser = value; this.TestMailSettings(false); }
    }

    public string? MailPass
    {
        get { return this.mailSettings?.Mailpass; }
        set { this.mailSettings!.Mailpass = value; this.TestMailSettings(false); }
    }

    public string? MailValidationError { get; private set; }

    /// <summary>
    /// Filled by GetLicenseStatusAsync from the service's response.
    /// </summary>
    public bool IsLicenseValid { get; private set; }

    public string? LicenseStatus { get; private set; }

    private string? _licenseKey;

    public string? LicenseKey
    {
        get
        {
            return this._licenseKey;
        }
        set
        {
            // Storing the key also recomputes AllowApplyLicenseKey, which is true for any
            // non-empty string, including whitespace.
            this._licenseKey = value;

            OnPropertyChanged(nameof(this.LicenseKey));

            this.AllowApplyLicenseKey = (this._licenseKey?.Length ?? 0) > 0;

            OnPropertyChanged(nameof(this.AllowApplyLicenseKey));
        }
    }

    public bool AllowApplyLicenseKey { get; private set; }

    public string? LicenseValidationError { get; private set; }

    /// <summary>
    /// Keys are minute counts written as strings, the same text form AutoUpdateInterval returns.
    /// "0" means disabled and "1440" is 24 × 60 minutes.
    /// </summary>
    public Dictionary<string, string> AutoUpdateOptions = new()
    {
        { "0", "Disabled" },
        { "20", "Every 20 minutes" },
        { "60", "Hourly" },
        { "1440", "Daily" }
    };

    /// <summary>
    /// Holds the three fixed entries added in the constructor. GetAclsAsync and SaveSystemAclAsync
    /// update these entries in place.
    /// </summary>
    public ObservableCollection<SystemAclViewModel> SystemAcls { get; private set; } = new ObservableCollection<SystemAclViewModel>();

    public ObservableCollection<AppCredentialViewModel> AppCredentials { get; private set; } = new ObservableCollection<AppCredentialViewModel>();

    #endregion

    #region Events

    /// <summary>
    /// Raised after each validation round trip with the success flag and the error text.
    /// </summary>
    public event EventHandler<ValidationEventArgs>? SystemSettingsValidated = default;

    public event EventHandler<ValidationEventArgs>? MailSettingsValidated = default;

    public event EventHandler<EventArgs>? SystemSettingsSaved = default;

    public event EventHandler<EventArgs>? MailSettingsSaved = default;

    #endregion

    #region Constructor

    private readonly Serilog.ILogger logger;

    private readonly ServiceClient serviceClient;

    private readonly PaymentService paymentService;

    private SystemSettings? systemSettings;

    private MailSettings? mailSettings;

    /// <summary>
    /// Stays false until one second after the settings first load. While false,
    /// ValidateSystemSettings returns at once. Nothing resets it, and if the load fails it never
    /// becomes true.
    /// </summary>
    private bool IsSystemSettingsReady;

    private bool IsMailSettingsReady;

    /// <summary>
    /// The five loader calls are async void and not awaited, so the constructor returns before any
    /// data arrives. Each loader raises its own property changes when its result comes back.
    /// </summary>
    public SettingsViewModel(ILogger logger, ServiceClient serviceClient, PaymentService paymentService)
    {
        this.logger = logger;

        this.serviceClient = serviceClient;

        this.paymentService = paymentService;

        // These entries must exist before GetAclsAsync is started below, because it iterates this
        // collection to decide which lists to fetch.
        SystemAcls.Add(new SystemAclViewModel { Key = SystemAccessKey.Service, Label = "Connect to Downloader Service" });
        SystemAcls.Add(new SystemAclViewModel { Key = SystemAccessKey.Settings, Label = "Configure Settings" });
        SystemAcls.Add(new SystemAclViewModel { Key = SystemAccessKey.DownloadDefaults, Label = "Connection Defaults" });

        this.GetLicenseStatusAsync();

        this.GetSystemSettingsAsync();

        this.GetMailSettingsAsync();

        this.GetAclsAsync();

        this.GetAppCredentialsAsync();
    }

    /// <summary>
    /// Also called after a license is applied or deactivated to refresh the status. A cancelled
    /// call is ignored silently; other errors are logged and shown.
    /// </summary>
    public async void GetLicenseStatusAsync()
    {
        try
        {
            var response = await serviceClient.GetLicenseStatusAsync();

            this.IsLicenseValid = response.Valid;
            this.LicenseStatus = response.Info;

            OnPropertyChanged(nameof(this.IsLicenseValid));
            OnPropertyChanged(nameof(this.LicenseStatus));
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to retrieve license status");

            await NotificationHelper.ShowMessageAsync("Failed to get license status: " + ex.Message);
        }
    }

    public async void GetSystemSettingsAsync()
    {
        try
        {
            // Replaces the whole settings object, so edits that were not saved are discarded.
            this.systemSettings = await serviceClient.GetSystemSettingsAsync();

            OnPropertyChanged(nameof(this.AutoUpdateInterval));
            OnPropertyChanged(nameof(this.MaximumRetries));
            OnPropertyChanged(nameof(this.MaxConcurrentDownloads));
            OnPropertyChanged(nameof(this.MaxDaysToKeepConnectionLogs));
            OnPropertyChanged(nameof(this.NotifyFailureAfterHours));
            OnPropertyChanged(nameof(this.SalesforceDownloadDelay));

            // Validation is enabled only after PauseThenTrue's one-second delay, so setter calls
            // within that window do not validate.
            this.IsSystemSettingsReady = await PauseThenTrue();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to retrieve system settings");

            await NotificationHelper.ShowMessageAsync("Failed to get system settings: " + ex.Message);
        }
    }

    public async void GetMailSettingsAsync()
    {
        try
        {
            this.mailSettings = await serviceClient.GetMailSettingsAsync();

            OnPropertyChanged(nameof(this.EnableEmailNotification));
            OnPropertyChanged(nameof(this.MailFrom));
            OnPropertyChanged(nameof(this.MailTo));
            OnPropertyChanged(nameof(this.MailServer));
            OnPropertyChanged(nameof(this.MailServerHost));
            OnPropertyChanged(nameof(this.MailServerPort));
            OnPropertyChanged(nameof(this.MailTlsRequired));
            OnPropertyChanged(nameof(this.MailUser));
            OnPropertyChanged(nameof(this.MailPass));

            // Same gating as for system settings, but for TestMailSettings.
            this.IsMailSettingsReady = await PauseThenTrue();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to retrieve mail settings");

            await NotificationHelper.ShowMessageAsync("Failed to get mail settings: " + ex.Message);
        }
    }

    #endregion

    #region Save

    /// <summary>
    /// Sends the current object as it is, without checking the last validation result. Unlike the
    /// loaders, it also turns cancellation into a shown error and returns false.
    /// </summary>
    public async Task<bool> SaveSystemSettingsAsync()
    {
        try
        {
            // The SystemSettingsSaved event below fires only after this call completes without
            // throwing.
            await this.serviceClient.SetSystemSettingsAsync(this.systemSettings);

            this.SystemSettingsSaved?.Invoke(this, new());
            return true;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to save system settings.");

            await NotificationHelper.ShowMessageAsync("Failed to save system settings: " + ex.Message);

            return false;
        }
    }

    public async Task<bool> SaveMailSettingsAsync()
    {
        try
        {
            await this.serviceClient.SetMailSettingsAsync(this.mailSettings);

            this.MailSettingsSaved?.Invoke(this, new());
            return true;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to save mail settings.");

            await NotificationHelper.ShowMessageAsync("Failed to save mail settings: " + ex.Message);

            return false;
        }
    }

    #endregion

    #region License

    public async Task DeactivateLicenseAsync()
    {
        try
        {
            // Clears the previous error before the call, so an old message does not stay on screen
            // during a new attempt.
            this.LicenseValidationError = "";
            OnPropertyChanged(nameof(this.LicenseValidationError));

            var result = await this.serviceClient.DeactivateLicenseAsync();

            if (result.Success)
            {
                // GetLicenseStatusAsync is fire-and-forget, so this task completes before the
                // refreshed status arrives.
                this.GetLicenseStatusAsync();
            }
            else
            {
                this.LicenseValidationError = result.Errors;

                OnPropertyChanged(nameof(this.LicenseValidationError));
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to de-activate license.");

            await NotificationHelper.ShowMessageAsync("Failed to de-activate license: " + ex.Message);
        }
    }

    public async Task UpdateLicenseKeyAsync()
    {
        try
        {
            this.LicenseValidationError = "";
            OnPropertyChanged(nameof(this.LicenseValidationError));

            // Sends whatever key is currently set. The button state from AllowApplyLicenseKey is
            // the only check on it here.
            var result = await serviceClient.UpdateLicenseAsync(LicenseKey!);

            if (result.Success)
            {
                this.GetLicenseStatusAsync();
            }
            else
            {
                this.LicenseValidationError = result.Errors;
                OnPropertyChanged(nameof(this.LicenseValidationError));
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to apply license key.");

            await NotificationHelper.ShowMessageAsync("Failed to apply license key: " + ex.Message);
        }
    }

    /// <summary>
    /// Makes no service call and returns whatever PaymentService produces for the license type.
    /// </summary>
    public string? GetPurchaseLink(LicenseType licenseType)
    {
        return this.paymentService.GetPaymentLink(licenseType);
    }

    /// <summary>
    /// Looks up the license's customer id first, then asks PaymentService for a portal link. A
    /// blank customer throws into the catch, so the user sees a message and the method returns
    /// null. Any failure returns null.
    /// </summary>
    public async Task<string?> GetSubscriptionManageLink()
    {
        try
        {
            var customer = await serviceClient.GetLicenseCustomerAsync();

            if (string.IsNullOrWhiteSpace(customer))
            {
                throw new Exception("Unable to match customer from License details");
            }

            return await this.paymentService.GetPortalLinkAsync(customer);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to get subscription details.");

            await NotificationHelper.ShowMessageAsync("Failed to get subscription details: " + ex.Message);
        }

        return null;
    }

    public async Task ApplyPurchasedLicenseAsync(PaymentResponse response)
    {
        try
        {
            // Assigning through the property also updates AllowApplyLicenseKey.
            LicenseKey = await paymentService.GetLicenseKeyAsync(response);

            if (string.IsNullOrWhiteSpace(LicenseKey))
            {
                throw new Exception("License key not found in subscription data");
            }

            // UpdateLicenseKeyAsync catches its own errors, so a rejected key shows up in
            // LicenseValidationError rather than in the support dialog below.
            await UpdateLicenseKeyAsync();
        }
        catch (Exception ex)
        {
            logger.Error(ex, $"License key retrieval failed for payment: {response}");

            var message = "Purchase successful, but failed to retrieve license key.\r\nPlease check your email for a message with a license key. If you don't receive an email, please contact PelroLor support.\r\nError details: " + ex.Message;

            ((App)App.Current).ShowErrorWithSupportMail(message);
        }
    }

    #endregion

    #region System Settings

    /// <summary>
    /// Called from every numeric setter. Overlapping calls can run at once, and whichever finishes
    /// last sets the error text shown.
    /// </summary>
    public async void ValidateSystemSettings()
    {
        if (!this.IsSystemSettingsReady)
        {
            return;
        }

        // Defaults to false, so a cancelled or failed call reports invalid settings. On
        // cancellation the previous error text is kept, but the event is still raised.
        var success = false;

        try
        {
            var result = await this.serviceClient.ValidateSystemSettingsAsync(systemSettings!);

            success = result.Success;
            this.SystemValidationError = result.Errors;
        }
        catch (OperationCanceledException)
        {
            // system app was closed
        }
        catch (Exception ex)
        {
            this.logger.Error(ex, "Error validating system settings.");
            this.SystemValidationError = ex.Message;
        }

        OnPropertyChanged(nameof(this.SystemValidationError));

        this.SystemSettingsValidated?.Invoke(this, new(success, this.SystemValidationError));
    }

    #endregion

    #region Mail Settings

    /// <summary>
    /// Property setters pass false; only interactive calls produce a popup message. Unlike system
    /// validation, there is no separate cancellation branch, so cancellation is logged and shown as
    /// error text.
    /// </summary>
    public async void TestMailSettings(bool interactive)
    {
        if (!this.IsMailSettingsReady)
        {
            return;
        }

        var success = false;
        string? infoMessage = null;

        try
        {
            var result = await this.serviceClient.TestMailServiceAsync(this.mailSettings!, interactive);

            success = result.Success;
            this.MailValidationError = result.Errors;

            if (interactive)
            {
                // On success the user sees "Test message sent"; otherwise they see the service's
                // error text.
                infoMessage = result.Success ? "Test message sent" : result.Errors;
            }
        }
        catch (Exception ex)
        {
            this.logger.Error(ex, "Error testing mail settings.");
            this.MailValidationError = ex.Message;

            if (interactive)
            {
                infoMessage = ex.Message;
            }
        }

        OnPropertyChanged(nameof(this.MailValidationError));

        // Listeners are told the outcome before the popup is awaited.
        this.MailSettingsValidated?.Invoke(this, new(success, this.MailValidationError));

        if (infoMessage is not null)
        {
            await NotificationHelper.ShowMessageAsync(infoMessage);
        }
    }

    #endregion

    #region Service ACLs

    /// <summary>
    /// Fetches each list in turn. An error marks that entry as Error and moves on to the next.
    /// Cancellation returns at once and leaves the current and later entries without a status
    /// update.
    /// </summary>
    private async void GetAclsAsync()
    {
        foreach (var acl in SystemAcls)
        {
            // Stays Error unless the fetch succeeds.
            var status = SystemAclViewModel.AclStatus.Error;

            try
            {
                var response = await this.serviceClient.GetAccessControlListAsync(acl.Key);

                acl.Entries = response.Entries;
                // An empty list from the service means no restriction, which is shown as AllowAll.
                status = response.Entries.Count > 0 ? SystemAclViewModel.AclStatus.Restricted : SystemAclViewModel.AclStatus.AllowAll;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (RpcException ex)
            {
                // RPC errors show the status detail and are not logged; other exceptions are
                // logged first.
                await NotificationHelper.ShowMessageAsync($"Failed to get {acl.Label} access settings: " + ex.Status.Detail);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex, $"Failed to get {acl.Key} access settings");

                await NotificationHelper.ShowMessageAsync($"Failed to get {acl.Label} access settings: " + ex.Message);
            }

            acl.Status = status;
            acl.TriggerPropertiesChanged();
        }
    }

    /// <summary>
    /// Returns null when no entry has the key.
    /// </summary>
    public SystemAclViewModel? GetSystemAcl(SystemAccessKey aclKey)
    {
        return this.SystemAcls.FirstOrDefault(acl => acl.Key == aclKey);
    }

    /// <summary>
    /// Local entries and status change only after the service accepts the new list. On failure the
    /// entry is left as it was and a message is shown.
    /// </summary>
    public async Task SaveSystemAclAsync(SystemAclViewModel aclInfo, IEnumerable<AccessEntry> newAccessEntries)
    {

        try
        {
            await this.serviceClient.SetAccessControlListAsync(aclInfo.Key, newAccessEntries);

            aclInfo.Entries = newAccessEntries;

            // removing all entries will retore access to anonymous users
            aclInfo.Status = newAccessEntries.Count() > 0 ? SystemAclViewModel.AclStatus.Restricted : SystemAclViewModel.AclStatus.AllowAll;

            aclInfo.TriggerPropertiesChanged();
        }
        catch (RpcException ex)
        {
            await NotificationHelper.ShowMessageAsync(ex.Status.Detail);
        }
        catch (Exception ex)
        {
            this.logger.Error(ex, $"Failed to save system ACL {aclInfo.Key}.");

            await NotificationHelper.ShowMessageAsync("Failed to save access list: " + ex.Message);
        }
    }

    #endregion

    #region App Credentials

    /// <summary>
    /// Appends to AppCredentials without clearing it. The service Username is shown as ConsumerKey,
    /// and no secret is loaded.
    /// </summary>
    private async void GetAppCredentialsAsync()
    {
        try
        {
            var credentialList = await this.serviceClient.GetAppCredentialListAsync();

            foreach (var credential in credentialList.Credentials)
            {
                this.AppCredentials.Add(new AppCredentialViewModel
                {
                    Id = credential.Id,
                    ConsumerKey = credential.Username,
                    Label = credential.Label
                });
            }
        }
        catch (RpcException ex)
        {
            await NotificationHelper.ShowMessageAsync("Failed to get OAuth2 App info: " + ex.Status.Detail);
        }
        catch (Exception ex)
        {
            this.logger.Error(ex, "Failed to get OAuth2 App info");

            await NotificationHelper.ShowMessageAsync("Failed to get OAuth2 App info: " + ex.Message);
        }
    }

    public AppCredentialViewModel? GetAppCredential(string id)
    {
        return this.AppCredentials.FirstOrDefault(c => c.Id == id);
    }

    /// <summary>
    /// Sends label, consumer key and secret. Afterwards it updates the local entry with the same Id
    /// in place, or adds the passed object if none exists. The secret is not copied into an
    /// existing entry. Returns false on failure, with the local list unchanged.
    /// </summary>
    public async Task<bool> SaveAppCredentialAsync(AppCredentialViewModel appCredential)
    {
        try
        {
            var response = new SysCredentialResponse
            {
                Id = appCredential.Id,
                Label = appCredential.Label,
                Username = appCredential.ConsumerKey,
                Secret = appCredential.ConsumerSecret
            };

            await this.serviceClient.SetAppCredentialAsync(response);

            var credential = GetAppCredential(appCredential.Id);

            if (credential != null)
            {
                credential.Label = appCredential.Label;
                credential.ConsumerKey = appCredential.ConsumerKey;
            }
            else
            {
                AppCredentials.Add(appCredential);
            }

            return true;
        }
        catch (RpcException ex)
        {
            await NotificationHelper.ShowMessageAsync(ex.Status.Detail);
        }
        catch (Exception ex)
        {
            this.logger.Error(ex, "Failed to save App Credentials.");

            await NotificationHelper.ShowMessageAsync("Failed to save App Credentials: " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Uses the same SetAppCredentialAsync call as saving, but sends only the Id and an empty
    /// Username. The local entry is removed only after the call succeeds.
    /// </summary>
    public async Task<bool> DeleteAppCredentialAsync(AppCredentialViewModel appCredential)
    {
        try
        {
            var response = new SysCredentialResponse
            {
                Id = appCredential.Id,
                Username = string.Empty
            };

            await this.serviceClient.SetAppCredentialAsync(response);

            var credential = GetAppCredential(appCredential.Id);

            if (credential != null)
            {
                AppCredentials.Remove(credential);
            }

            return true;
        }
        catch (RpcException ex)
        {
            await NotificationHelper.ShowMessageAsync(ex.Status.Detail);
        }
        catch (Exception ex)
        {
            this.logger.Error(ex, "Failed to save App Credentials.");

            await NotificationHelper.ShowMessageAsync("Failed to save App Credentials: " + ex.Message);
        }

        return false;
    }

    #endregion

    #region Utils

    /// <summary>
    /// Carries the outcome of one validation or mail test to the Validated events. Both fields are
    /// read-only and set once.
    /// </summary>
    public class ValidationEventArgs : EventArgs
    {
        public readonly bool IsValid;

        public readonly string? ErrorText;

        public ValidationEventArgs(bool success, string? errors)
        {
            IsValid = success;
            ErrorText = errors;
        }
    }

    /// <summary>
    ///  Wait for a while before setting state to true. Prevents infinite spinner glitch on load.
    /// </summary>
    private async Task<bool> PauseThenTrue()
    {
        // A fixed 1000 ms delay before the result is returned.
        await Task.Delay(1000);

        return true;
    }

    #endregion
}
