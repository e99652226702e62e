/*
 * Serves gRPC calls that read, validate and save downloader and mail settings, test mail delivery,
 * list and check server directories, manage system access lists, report and change the license,
 * and read or store credentials. Most handlers open a fresh dependency-injection scope per call to
 * resolve the mapper, options snapshots, data service, mail service or credential store, and
 * dispose it when the call ends. The instance itself holds only the logger, the scope factory and
 * the license service. Incoming protobuf messages are mapped to settings models, checked with
 * IsValid and written through SettingsHelper.SaveToFile. Failures are logged and rethrown as
 * RpcException with a status code, and handlers with a dedicated RpcException catch pass their own
 * deliberate statuses through unchanged.
 */
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Authorization;
using PelroLor.Downloader.Service.ConnectionServices;
using PelroLor.Downloader.Service.Extensions;
using PelroLor.Downloader.Service.Helpers;
using Grpc.Core;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelroLor.Downloader.ServiceDefinitions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

// ReSharper disable once CheckNamespace
namespace PelroLor.Downloader.Service.Protos;

public class SystemChannelService : PelroLor.Downloader.ServiceDefinitions.SystemChannel.SystemChannelBase
{
    private readonly ILogger<SystemChannelService> logger;
    private readonly IServiceScopeFactory serviceScopeFactory;
    /// <summary>
    /// Held for the instance's lifetime rather than resolved per scope; the license handlers call
    /// it without any try/catch, so whatever it throws leaves those handlers unwrapped.
    /// </summary>
    private readonly LicenseService licenseService;

    public SystemChannelService(ILogger<SystemChannelService> logger,
        IServiceScopeFactory serviceScopeFactory, LicenseService licenseService)
    {
        this.logger = logger;
        this.serviceScopeFactory = serviceScopeFactory;
        this.licenseService = licenseService;
    }

    /// <summary>
    /// The options snapshot is resolved inside the new scope, so it reflects the settings as
    /// configured for this request; it is mapped to the protobuf message, and any failure becomes
    /// Internal with the exception text appended.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override Task<ServiceDefinitions.SystemSettings> GetSystemSettings(SystemRequest request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var messageMapper = scope.Get<IMessageMapper>();
            var settings = scope.Get<IOptionsSnapshot<DownloaderSettings>>().Value;

            var response = messageMapper.Map<DownloaderSettings, ServiceDefinitions.SystemSettings>(settings);
            return Task.FromResult(response);
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "GetSystemSettings: failed to get settings.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to get settings: " + exc.Message));
        }
    }

    /// <summary>
    /// Validation runs on a separately mapped copy before anything is changed, so an invalid
    /// request leaves both the snapshot and the settings file untouched and ends with
    /// InvalidArgument carrying the message from IsValid.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override Task<Ack> SetSystemSettings(ServiceDefinitions.SystemSettings request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var messageMapper = scope.Get<IMessageMapper>();

            var newSetting = messageMapper.Map<ServiceDefinitions.SystemSettings, DownloaderSettings>(request);
            if (!newSetting.IsValid(out string message))
                throw new RpcException(new Status(StatusCode.InvalidArgument, message));

            var currentSetting = scope.Get<IOptionsSnapshot<DownloaderSettings>>().Value;
            // The request is mapped onto the current settings instance rather than saving the
            // validated copy, so members the mapping does not set keep their current values when
            // the whole object is written to file.
            messageMapper.Map(request, currentSetting);

            SettingsHelper.SaveToFile(currentSetting);

            return Task.FromResult(new Ack());
        }
        catch (RpcException)
        {
            throw;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "SetSystemSettings: failed to update settings.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to save settings: " + exc.Message));
        }
    }

    /// <summary>
    /// Uses the same mapping and IsValid check as SetSystemSettings but only reports the outcome:
    /// invalid settings give Success false with the message in Errors, not an error status, and
    /// nothing is saved.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override Task<ValidationResponse> ValidateSystemSettings(ServiceDefinitions.SystemSettings request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var messageMapper = scope.Get<IMessageMapper>();
            var newSetting = messageMapper.Map<ServiceDefinitions.SystemSettings, DownloaderSettings>(request);

            var success = newSetting.IsValid(out string message);
            var response = new ValidationResponse { Success = success, Errors = message };

            return Task.FromResult(response);
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "ValidateSystemSettings: failed to validate settings.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to validate settings: " + exc.Message));
        }
    }

    /// <summary>
    /// The mail settings come from the EmailSettings snapshot, and the username is filled in
    /// separately from the mail service's stored credential; a null username becomes an empty
    /// string because protobuf string fields reject null. The password is not filled in here.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override async Task<MailSettings> GetMailSettings(SystemRequest request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var settings = scope.Get<IMessageMapper>().Map<EmailSettings, MailSettings>(scope.Get<IOptionsSnapshot<EmailSettings>>().Value);

            var mailService = scope.Get<IMailService>();
            settings.Mailuser = await mailService.GetCredentialUsernameAsync() ?? "";
            return settings;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "GetMailSettings: failed to get settings.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to get settings: " + exc.Message));
        }
    }

    /// <summary>
    /// The settings file is written before the credential is stored, so if SetCredentialAsync
    /// throws, the call ends with Internal after the file has already been updated.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override async Task<Ack> SetMailSettings(MailSettings request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var settings = scope.Get<IOptionsSnapshot<EmailSettings>>().Value;
            scope.Get<IMessageMapper>().Map(request, settings);
            SettingsHelper.SaveToFile(settings);

            var mailService = scope.Get<IMailService>();
            await mailService.SetCredentialAsync(request.Mailuser, request.Mailpass);

            return new Ack();
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "SetMailSettings: failed to update settings.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to save settings: " + exc.Message));
        }
    }

    /// <summary>
    /// The request's settings are mapped to EmailSettings and handed to the mail service together
    /// with the Sendmessage flag and a credential choice; a null or whitespace result from
    /// VerifySettingsAsync counts as success, and any other text is returned as the error.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override async Task<ValidationResponse> TestMailService(TestMailRequest request, ServerCallContext context)
    {
        try
        {
            // short cut if mail notification is disabled but let the front-end know that its okay to save the settings
            if (!request.Settings.Enablemailnotification)
            {
                return new ValidationResponse { Success = true, Errors = "" };
            }

            using var scope = serviceScopeFactory.CreateScope();

            var messageMapper = scope.Get<IMessageMapper>();
            var mailService = scope.Get<IMailService>();

            var settings = messageMapper.Map<MailSettings, EmailSettings>(request.Settings);

            // Three cases are possible: user and password both set gives useExisting true with
            // those credentials; both empty gives useExisting true with credentials null; exactly
            // one set, for example user "a" and an empty password, matches neither branch and
            // leaves useExisting false and credentials null.
            var useExisting = false;
            Credential? credentials = null;
            if (!string.IsNullOrEmpty(request.Settings.Mailuser) && !string.IsNullOrEmpty(request.Settings.Mailpass))
            {
                credentials = new Credential
                {
                    Username = request.Settings.Mailuser,
                    Secret = request.Settings.Mailpass
                };
                useExisting = true;
            }
            else if (string.IsNullOrEmpty(request.Settings.Mailuser) && string.IsNullOrEmpty(request.Settings.Mailpass))
            {
                useExisting = true;
            }

            var msg = await mailService.VerifySettingsAsync(settings, request.Sendmessage, useExisting, credentials);
            var success = string.IsNullOrWhiteSpace(msg);
            // Errors gets an empty string for a null message because the protobuf string field
            // cannot hold null.
            var response = new ValidationResponse { Success = success, Errors = msg ?? "" };

            return response;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "TestMailService: error testing mail settings.");
            throw new RpcException(new Status(StatusCode.Internal, "Error testing mail settings: " + exc.Message));
        }
    }

    /// <summary>
    /// Carries no Authorize attribute; the caller's ClaimsPrincipal is passed to FilesystemHelper,
    /// which produces the listing. ArgumentException, which the catch order means also covers its
    /// subclasses, maps to InvalidArgument, UnauthorizedAccessException maps to PermissionDenied,
    /// and both are logged only at debug level; anything else is logged as an error and returned as
    /// Unknown.
    /// </summary>
    public override Task<RemoteDirectoryList> GetDirectoryListing(RemoteDirectory request, ServerCallContext context)
    {
        try
        {
            var subdirs = FilesystemHelper.GetDirectoryListing(request.Path, context.GetHttpContext().User);
            var response = new RemoteDirectoryList();
            // Each subdirectory path string is wrapped in its own RemoteDirectory message.
            response.Subdirs.AddRange(subdirs.Select(d => new ServiceDefinitions.RemoteDirectory { Path = d }));
            return Task.FromResult(response);
        }
        catch (ArgumentException exc)
        {
            logger.LogDebug($"{nameof(GetDirectoryListing)}: {request.Path} {exc.Message}");
            throw new RpcException(new Status(StatusCode.InvalidArgument, exc.Message));
        }
        catch (UnauthorizedAccessException exc)
        {
            logger.LogDebug($"{nameof(GetDirectoryListing)}: {request.Path} {exc.Message}");
            throw new RpcException(new Status(StatusCode.PermissionDenied, exc.Message));
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to retrieve directory listing for {request.Path}.");
            throw new RpcException(new Status(StatusCode.Unknown, exc.Message));
        }
    }

    /// <summary>
    /// A false result from IsDirectoryWritable is turned into an UnauthorizedAccessException so
    /// that it passes through the same catch as real access errors and reaches the client as
    /// PermissionDenied with "Access denied".
    /// </summary>
    public override Task<Ack> CheckDirectoryAccess(RemoteDirectory request, ServerCallContext context)
    {
        try
        {
            if (!FilesystemHelper.IsDirectoryWritable(request.Path, context.GetHttpContext().User))
                throw new UnauthorizedAccessException("Access denied");

            return Task.FromResult(new Ack());
        }
        catch (ArgumentException exc)
        {
            logger.LogDebug($"{nameof(CheckDirectoryAccess)}: {request.Path} {exc.Message}");
            throw new RpcException(new Status(StatusCode.InvalidArgument, exc.Message));
        }
        catch (UnauthorizedAccessException exc)
        {
            logger.LogDebug($"{nameof(CheckDirectoryAccess)}: {request.Path} {exc.Message}");
            throw new RpcException(new Status(StatusCode.PermissionDenied, exc.Message));
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to check directory access for {request.Path}.");
            throw new RpcException(new Status(StatusCode.Unknown, exc.Message));
        }
    }

    /// <summary>
    /// The numeric key is cast directly to the SysKeys enum. When no record is stored for it, an
    /// empty list is built, and whether that matches the caller is decided by
    /// AccessControlList.IsMatch. A denial is rethrown as PermissionDenied; other errors become
    /// Unknown.
    /// </summary>
    public override async Task<Ack> CheckSystemAccess(SystemAccessRequest request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();
            var dataService = scope.Get<IDataService>();

            var access = await dataService.GetSystemAccessAsync((SystemAccess.SysKeys)request.Key);
            var acl = new AccessControlList(access?.AccessList ?? new List<string>());
            if (!acl.IsMatch(context.GetHttpContext().User))
                throw new RpcException(new Status(StatusCode.PermissionDenied, "Access denied"));

            return new Ack();
        }
        catch (RpcException)
        {
            throw;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"System access check for {request.Key.ToString()} failed.");
            throw new RpcException(new Status(StatusCode.Unknown, $"System access check for {request.Key.ToString()} failed: {exc.Message}."));
        }
    }

    /// <summary>
    /// The entry is built from the given name and rejected with NotFound when it is not valid; the
    /// scope is created only after that check, and only to map a valid entry to the response.
    /// </summary>
    public override Task<AccessEntry> ValidatePrincipal(ValidatePrincipalRequest request, ServerCallContext context)
    {
        try
        {
            var ace = new AccessControlEntry(request.Name);
            if (!ace.IsValid)
                throw new RpcException(new Status(StatusCode.NotFound, $"User or group {request.Name} not found."));

            using var scope = serviceScopeFactory.CreateScope();
            var messageMapper = scope.Get<IMessageMapper>();
            var response = messageMapper.Map<AccessControlEntry, AccessEntry>(ace);
            return Task.FromResult(response);
        }
        catch (RpcException)
        {
            throw;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to validate user or group {request.Name}.");
            throw new RpcException(new Status(StatusCode.Unknown, $"Failed to validate user or group {request.Name}: {exc.Message}."));
        }
    }

    /// <summary>
    /// A key with no stored record yields an empty list in the response rather than a NotFound
    /// error.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override async Task<AccessList> GetAccessControlList(SystemAccessRequest request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var dataService = scope.Get<IDataService>();
            var messageMapper = scope.Get<IMessageMapper>();

            var access = await dataService.GetSystemAccessAsync((SystemAccess.SysKeys)request.Key);
            var acl = new AccessControlList(access?.AccessList ?? new List<string>());
            var response = messageMapper.Map<AccessControlList, AccessList>(acl);
            return response;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to retrieve system ACL {request.Key.ToString()}.");
            throw new RpcException(new Status(StatusCode.Unknown, $"Failed to retrieve system ACL {request.Key.ToString()}: {exc.Message}."));
        }
    }

    /// <summary>
    /// The new list must still match the calling user, otherwise PermissionDenied is returned and
    /// nothing is saved. After that, an existing record for the key is updated in place, or a new
    /// one is added when none exists.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override async Task<Ack> SetAccessControlList(SystemAccessSetRequest request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var dataService = scope.Get<IDataService>();
            var messageMapper = scope.Get<IMessageMapper>();

            var acl = messageMapper.Map<AccessList, AccessControlList>(request.Accesslist);
            if (!acl.IsMatch(context.GetHttpContext().User))
                throw new RpcException(new Status(StatusCode.PermissionDenied, "Current user cannot be excluded by ACL."));

            var access = await dataService.GetSystemAccessAsync((SystemAccess.SysKeys)request.Key);
            if (access != null)
            {
                // Only the SIDs returned by GetSids are stored on the record.
                access.AccessList = acl.GetSids();
                if (!await dataService.UpdateSystemAccessAsync(access))
                    throw new Exception($"Failed to save updated system ACL {request.Key.ToString()}.");
            }
            else
            {
                access = new SystemAccess { SysKey = (SystemAccess.SysKeys)request.Key, AccessList = acl.GetSids() };
                if (!await dataService.AddSystemAccessAsync(access))
                    throw new Exception($"Failed to save updated system ACL {request.Key.ToString()}.");
            }

            return new Ack();
        }
        catch (RpcException)
        {
            throw;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to set system ACL {request.Key.ToString()}.");
            throw new RpcException(new Status(StatusCode.Unknown, $"Failed to set system ACL {request.Key.ToString()}: {exc.Message}."));
        }
    }

    /// <summary>
    /// No try/catch here, so a failure in either license call propagates from the handler directly;
    /// validity and information are fetched in two separate awaits.
    /// </summary>
    public override async Task<LicenseStatus> GetLicenseStatus(SystemRequest request, ServerCallContext context)
    {
        var isValid = await licenseService.IsLicensed();
        var info = await licenseService.GetLicenseInformation();
        return new LicenseStatus { Valid = isValid, Info = info };
    }

    public override async Task<LicenseCustomerResponse> GetLicenseCustomer(SystemRequest request, ServerCallContext context)
    {
        var customerId = await licenseService.GetCurrentCustomerId();
        // A null customer id becomes an empty string because the protobuf field cannot hold null.
        return new LicenseCustomerResponse { Customerid = customerId ?? string.Empty };
    }

    /// <summary>
    /// The license service returns null on success and error text otherwise; that text goes into
    /// Errors, with an empty string when there is none.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override async Task<ValidationResponse> UpdateLicense(LicenseUpdateRequest request, ServerCallContext context)
    {
        var message = await licenseService.UpdateLicense(request.Key);
        return new ValidationResponse { Success = message == null, Errors = message ?? string.Empty };
    }

    /// <summary>
    /// Calls DeactivateLicense synchronously and applies the same convention of null meaning
    /// success.
    /// </summary>
    [Authorize(Policy = Policies.SystemSettings)]
    public override Task<ValidationResponse> DeactivateLicense(SystemRequest request, ServerCallContext context)
    {
        var message = licenseService.DeactivateLicense();
        return Task.FromResult(new ValidationResponse { Success = message == null, Errors = message ?? string.Empty });
    }

    /// <summary>
    /// The credential store first checks that clients are allowed to read this id; a disallowed id
    /// gives InvalidArgument before any lookup, and a missing credential gives NotFound, both
    /// rethrown unchanged by the RpcException catch.
    /// </summary>
    public override async Task<SysCredentialResponse> GetSysCredential(SysCredentialRequest request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var credentialStore = scope.Get<ICredentialStore>();
            if (!credentialStore.IsClientAllowedSysCredential(request.Id))
                throw new RpcException(new Status(StatusCode.InvalidArgument, "Invalid credential Id " + request.Id + "."));

            var credential = await credentialStore.GetCredential(request.Id);
            if (credential == null)
                throw new RpcException(new Status(StatusCode.NotFound, $"Credential for {request.Id} not found."));

            var messageMapper = scope.Get<IMessageMapper>();
            var response = messageMapper.Map<Credential, SysCredentialResponse>(credential);
            return response;
        }
        catch (RpcException)
        {
            throw;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to get credential {request.Id}.");
            throw new RpcException(new Status(StatusCode.Unknown, $"Failed to get credential {request.Id}: {exc.Message}."));
        }
    }

    /// <summary>
    /// Unlike GetSysCredential, no allow check runs before the lookup; a missing credential gives
    /// NotFound, and other errors become Unknown.
    /// </summary>
    public override async Task<SysCredentialResponse> GetAppCredential(SysCredentialRequest request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();

            var credentialStore = scope.Get<ICredentialStore>();
            var credential = await credentialStore.GetAppCredential(request.Id);
            if (credential == null)
                throw new RpcException(new Status(StatusCode.NotFound, $"App Credential for {request.Id} not found."));

            var messageMapper = scope.Get<IMessageMapper>();
            var response = messageMapper.Map<Credential, SysCredentialResponse>(credential);
            return response;
        }
        catch (RpcException)
        {
            throw;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to get App credential {request.Id.ToString()}.");
            throw new RpcException(new Status(StatusCode.Unknown, $"Failed to get App credential {request.Id.ToString()}: {exc.Message}."));
        }
    }

    /// <summary>
    /// The SysCredentialResponse message is used here as input; its id, username, secret and label
    /// are passed straight to the credential store.
    /// </summary>
    public override async Task<Ack> SetAppCredential(SysCredentialResponse request, ServerCallContext context)
    {
        try
        {
            using var scope = serviceScopeFactory.CreateScope();
            var credentialStore = scope.Get<ICredentialStore>();
            await credentialStore.SetAppCredential(request.Id, request.Username, request.Secret, request.Label);
            return new Ack();
        }
        catch (RpcException)
        {
            throw;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, $"Failed to save App credential {request.Id}.");
            throw new RpcException(new Status(StatusCode.Unknown, $"Failed to save App credential {request.Id}: {exc.Message}."));
        }
    }

    /// <summary>
    /// The result list is created before the try; the stored app credentials are mapped and
    /// appended, so a store with no credentials returns an empty list.
    /// </summary>
    public override async Task<SysCredentialList> GetAppCredentialList(SystemRequest request, ServerCallContext context)
    {
        var credentialsMessage = new SysCredentialList();
        try
        {
            using var scope = serviceScopeFactory.CreateScope();
            var dataService = scope.Get<IDataService>();
            var messageMapper = scope.Get<IMessageMapper>();

            var credentials = await dataService.GetAppCredentialsAsync();
            credentialsMessage.Credentials.AddRange(messageMapper.Map<IEnumerable<Credential>, IEnumerable<SysCredentialResponse>>(credentials));
            return credentialsMessage;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "Failed to retrieve App Credentials.");
            throw new RpcException(new Status(StatusCode.Unknown, "Failed to retrieve App Credentials: " + exc.Message + "."));
        }
    }
}
