/*
 * Wraps the gRPC connection, system and update channels in async methods for the app. Unary calls
 * go through MakeRequest, which resolves a new channel client from a fresh DI scope and passes a
 * shared request cancellation token. On a service-unavailable failure, MakeRequest raises
 * ServiceFailed, whose listener can turn the failure into a cancellation. DownloadFileAsync
 * streams a file's chunks to disk under the caller's own token. Subscriptions open one server
 * stream per SubscriptionType and raise ConnectionUpdated, DownloadUpdated or NotificationReceived
 * for each message. After a stream fails they resubscribe, but stop after repeated quick failures.
 */
using PelroLor.Downloader.ServiceDefinitions;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PelroLor.Downloader.App.Services{
    public class ServiceClient {

        /// <summary>
        /// Passed to ServiceFailed handlers when a unary call fails with Unavailable. A handler
        /// sets Cancel to true to make MakeRequest throw OperationCanceledException wrapping
        /// Exception. Leaving it false rethrows the original RpcException.
        /// </summary>
        public class ServiceFailedEventArgs : EventArgs {
            public bool Cancel { get; set; }
            public Exception Exception { get; set; }
        }
        /// <summary>
        /// Keys the subscriptionCts map, so at most one stream per type is active at once. It also
        /// selects which subscribe and unsubscribe RPCs are used.
        /// </summary>
        public enum SubscriptionType {
            Connection,
            Download,
            Notification
        }

        public const string SF_CONNECTED_APP_CREDENTIAL_ID = "SYS_SFCONNECTED";
        public const string STRIPE_CREDENTIAL_ID = "SYS_STRIPE";

        private ILogger logger;
        /// <summary>
        /// Generated once per instance and sent as the Id of every IdentifiedRequest, so subscribe
        /// and unsubscribe calls from this instance carry the same value.
        /// </summary>
        private string clientId;
        /// <summary>
        /// Shared by all MakeRequest calls and created only in the constructor. After
        /// CancelRequests, every later unary request on this instance fails with
        /// OperationCanceledException before it is sent. DownloadFileAsync and the subscriptions do
        /// not use this source.
        /// </summary>
        private CancellationTokenSource requestCts;
        /// <summary>
        /// Holds one source per active subscription type. An entry exists from the start of a
        /// subscription until its stream has ended, and its presence is what rejects a duplicate
        /// subscribe.
        /// </summary>
        private ConcurrentDictionary<SubscriptionType, CancellationTokenSource> subscriptionCts;
        /// <summary>
        /// Each request or stream creates its own scope and resolves the generated channel client
        /// from it, so a client lives only as long as that one call.
        /// </summary>
        private IServiceScopeFactory serviceScope;

        public event EventHandler<Connection> ConnectionUpdated;
        public event EventHandler<DownloadOp> DownloadUpdated;
        public event EventHandler<Notification> NotificationReceived;
        /// <summary>
        /// Raised only from MakeRequest, for Unavailable failures. It runs synchronously inside the
        /// failing request, before the exception reaches that request's caller.
        /// </summary>
        public event EventHandler<ServiceFailedEventArgs> ServiceFailed;

        public ServiceClient(ILogger logger, IServiceScopeFactory serviceScope){
            this.logger = logger;
            this.serviceScope = serviceScope;
            clientId = Guid.NewGuid().ToString();
            requestCts = new CancellationTokenSource();
            subscriptionCts = new ConcurrentDictionary<SubscriptionType, CancellationTokenSource>();
        }

        /// <summary>
        /// Cancelling is one-way for this instance. A request in flight is cancelled through its
        /// token, and any later request fails at the token check in MakeRequest.
        /// </summary>
        public void CancelRequests(){
            if(!requestCts.IsCancellationRequested){
                requestCts.Cancel();
            }
        }

        #region Connection Requests
        public async Task<ConnectionList> GetConnectionListAsync() {
            // Sends an empty ConnectionRequest. Like every unary method below, it passes the
            // request, a name for logging, and a lambda that calls the generated async stub with
            // no headers or deadline.
            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, ConnectionRequest, ConnectionList>(
                GetConnectionRequest(),
                nameof(GetConnectionListAsync), 
                (client, request, cancellationToken) => client.GetConnectionsAsync(request, null, null, cancellationToken));
        }

        /// <summary>
        /// Returns the Connection message sent back by the service rather than an Ack.
        /// </summary>
        public async Task<Connection> AuthenticateConnectionAsync(Connection connection){
            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, Connection, Connection>(
                connection,
                nameof(AuthenticateConnectionAsync),
                (client, request, cancellationToken) => client.AuthenticateConnectionAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> ReauthenticateConnectionAsync(Connection connection){
            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, Connection, Ack>(
                connection,
                nameof(ReauthenticateConnectionAsync),
                (client, request, cancellationToken) => client.ReauthenticateConnectionAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> UpdateConnectionAsync(Connection connection){
            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, Connection, Ack>(
                connection,
                nameof(UpdateConnectionAsync),
                (client, request, cancellationToken) => client.UpdateConnectionAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> DeleteConnectionAsync(Connection connection){
            // Only the Id is copied from connection. This is the same RPC as
            // PerformConnectionActionAsync with Delete, but logged under its own name.
            var request = new ConnectionActionRequest{
                Id = connection.Id,
                Action = ConnectionAction.Delete
            };

            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, ConnectionActionRequest, Ack>(
                request,
                nameof(DeleteConnectionAsync),
                (client, request, cancellationToken) => client.PerformConnectionActionAsync(request, null, null, cancellationToken));
        }

        /// <summary>
        /// Each download wrapper below maps to one DownloadAction and goes through
        /// PerformDownloadActionAsync, so its log lines carry that method's name.
        /// </summary>
        public async Task<Ack> DeleteDownloadAsync(DownloadOp download){
            return await PerformDownloadActionAsync(download, DownloadAction.Delete);
        }

        public async Task<Ack> StartDownloadAsync(DownloadOp download){
            return await PerformDownloadActionAsync(download, DownloadAction.Queue);
        }

        public async Task<Ack> RetryDownloadAsync(DownloadOp download){
            return await PerformDownloadActionAsync(download, DownloadAction.Retry);
        }

        public async Task<Ack> IgnoreDownloadAsync(DownloadOp download){
            return await PerformDownloadActionAsync(download, DownloadAction.Ignore);
        }

        public async Task<Ack> CancelDownloadAsync(DownloadOp download){
            return await PerformDownloadActionAsync(download, DownloadAction.Cancel);
        }

        /// <summary>
        /// startid and limit are passed through unchanged for paging; no range checks are made
        /// here.
        /// </summary>
        public async Task<ConnectionLogList> GetConnectionLogAsync(string connectionId, long startid, int limit){
            var connectionLogRequest = new ConnectionLogRequest{
                Connectionid = connectionId,
                Startid = startid,
                Limit = limit
            };

            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, ConnectionLogRequest, ConnectionLogList>(
                connectionLogRequest,
                nameof(GetConnectionLogAsync),
                (client, request, cancellationToken) => client.GetConnectionLogAsync(request, null, null, cancellationToken));
        }

        public async Task<StatusList> GetStatusListAsync() {
            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, ConnectionRequest, StatusList>(
                GetConnectionRequest(),
                nameof(GetStatusListAsync), 
                (client, request, cancellationToken) => client.GetStatusesAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> PerformConnectionActionAsync(Connection connection, ConnectionAction action) {
            var request = new ConnectionActionRequest{
                Id = connection.Id,
                Action = action
            };

            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, ConnectionActionRequest, Ack>(
                request,
                nameof(PerformConnectionActionAsync),
                (client, request, cancellationToken) => client.PerformConnectionActionAsync(request, null, null, cancellationToken));
        }

        /// <summary>
        /// Sends both the download Id and its Connectionid. download is dereferenced before any
        /// request, so a null argument faults the returned task.
        /// </summary>
        public async Task<Ack> PerformDownloadActionAsync(DownloadOp download, DownloadAction action){
            var request = new DownloadActionRequest{
                Id = download.Id,
                Connectionid = download.Connectionid,
                Action = action
            };

            return await MakeRequest<ConnectionChannel.ConnectionChannelClient, DownloadActionRequest, Ack>(
                request,
                nameof(PerformDownloadActionAsync),
                (client, request, cancellationToken) => client.PerformDownloadActionAsync(request, null, null, cancellationToken));
        }

        /// <summary>
        /// Does not use MakeRequest. It runs under the caller's token instead of requestCts, so
        /// CancelRequests does not stop it. An Unavailable failure here is logged and rethrown
        /// without raising ServiceFailed.
        /// </summary>
        public async Task DownloadFileAsync(DownloadOp download, string filePath, CancellationToken cancellationToken){
            var request = new DownloadActionRequest{
                Id = download.Id,
                Connectionid = download.Connectionid,
                Action = DownloadAction.GetFile
            };

            using (var scope = serviceScope.CreateScope()) {
                var client = scope.ServiceProvider.GetRequiredService<ConnectionChannel.ConnectionChannelClient>();
                
                // Unlike MakeRequest, which logs only type names, this logs the full request
                // serialized as JSON.
                logger.Debug($"{nameof(ServiceClient)}: making {nameof(ConnectionChannel.ConnectionChannelClient.GetDownloadFile)} request: {JsonConvert.SerializeObject(request)}");
                
                // Declared outside the try so the finally block can close it even when the stream
                // fails midway.
                FileStream localData = null;

                try{
                    // Create replaces any existing file, so no old bytes are left beyond the new length.
                    localData = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                    long bytesWritten = 0;

                    // Opens a server-streaming call whose chunks are appended one at a time, so
                    // the file is written sequentially without holding it all in memory. The using
                    // disposes the call even if a read or write throws.
                    using (var call = client.GetDownloadFile(request, null, null, cancellationToken)) {
                        while(await call.ResponseStream.MoveNext(cancellationToken)) {
                            // ToByteArray copies each chunk's bytes into a new array before the
                            // write.
                            var readBytes = call.ResponseStream.Current.Data.ToByteArray();
                            // The write gets no cancellation token; cancellation is observed only
                            // by MoveNext and by the check after the loop.
                            await localData.WriteAsync(readBytes, default);
                            bytesWritten += readBytes.Length;
                        }
                    }

                    // Covers a loop that ended while the token was set, so the caller sees
                    // OperationCanceledException instead of a normal return.
                    if(cancellationToken.IsCancellationRequested) {
                        logger.Information($"{nameof(ServiceClient)}: GetDownloadFile - download cancelled.");
                        throw new OperationCanceledException("Download cancelled", cancellationToken);
                    }
                    
                    logger.Debug($"{nameof(ServiceClient)}: {nameof(ConnectionChannel.ConnectionChannelClient.GetDownloadFile)} wrote {bytesWritten} bytes to file {localData.Name}.");
                }
                catch(RpcException ex){
                    logger.Error(ex, $"{nameof(ServiceClient)}: {nameof(ConnectionChannel.ConnectionChannelClient.GetDownloadFile)} request failed");
                    throw;
                }
                finally {
                    if(localData != null) {
                        localData.Close();
                    }
                }
            }
        }
        #endregion

        #region System
        /// <summary>
        /// A null path is sent as an empty string, because generated protobuf string fields do not
        /// accept null.
        /// </summary>
        public async Task<RemoteDirectoryList> GetDirectoryListingAsync(string? path){
            var remoteDirectory = new RemoteDirectory{
                Path = path ?? ""
            };

            return await MakeRequest<SystemChannel.SystemChannelClient, RemoteDirectory, RemoteDirectoryList>(
                remoteDirectory,
                nameof(GetDirectoryListingAsync), 
                (client, request, cancellationToken) => client.GetDirectoryListingAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> CheckDirectoryAccessAsync(string path){
            var remoteDirectory = new RemoteDirectory{
                Path = path
            };

            return await MakeRequest<SystemChannel.SystemChannelClient, RemoteDirectory, Ack>(
                remoteDirectory,
                nameof(CheckDirectoryAccessAsync), 
                (client, request, cancellationToken) => client.CheckDirectoryAccessAsync(request, null, null, cancellationToken));
        }

        /// <summary>
        /// GetSystemRequest returns a new empty SystemRequest; some later methods build one inline
        /// instead, with the same result.
        /// </summary>
        public async Task<SystemSettings> GetSystemSettingsAsync(){
            return await MakeRequest<SystemChannel.SystemChannelClient, SystemRequest, SystemSettings>(
                GetSystemRequest(),
                nameof(GetSystemSettingsAsync), 
                (client, request, cancellationToken) => client.GetSystemSettingsAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> SetSystemSettingsAsync(SystemSettings systemSettings){
            return await MakeRequest<SystemChannel.SystemChannelClient, SystemSettings, Ack>(
                systemSettings,
                nameof(SetSystemSettingsAsync), 
                (client, request, cancellationToken) => client.SetSystemSettingsAsync(request, null, null, cancellationToken));
        }

        public async Task<MailSettings> GetMailSettingsAsync(){
            return await MakeRequest<SystemChannel.SystemChannelClient, SystemRequest, MailSettings>(
                GetSystemRequest(),
                nameof(GetMailSettingsAsync), 
                (client, request, cancellationToken) => client.GetMailSettingsAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> SetMailSettingsAsync(MailSettings mailSettings){
            return await MakeRequest<SystemChannel.SystemChannelClient, MailSettings, Ack>(
                mailSettings,
                nameof(SetMailSettingsAsync), 
                (client, request, cancellationToken) => client.SetMailSettingsAsync(request, null, null, cancellationToken));
        }

        public async Task<ValidationResponse> ValidateSystemSettingsAsync(SystemSettings testSettings){
            return await MakeRequest<SystemChannel.SystemChannelClient, SystemSettings, ValidationResponse>(
                testSettings,
                nameof(ValidateSystemSettingsAsync), 
                (client, request, cancellationToken) => client.ValidateSystemSettingsAsync(request, null, null, cancellationToken));
        }

        public async Task<ValidationResponse> TestMailServiceAsync(MailSettings testSettings, bool sendMessage){
            // Wraps the settings under test together with the sendMessage flag in a single
            // TestMailRequest.
            return await MakeRequest<SystemChannel.SystemChannelClient, TestMailRequest, ValidationResponse>(
                new TestMailRequest{
                    Settings = testSettings,
                    Sendmessage = sendMessage
                },
                nameof(TestMailServiceAsync), 
                (client, request, cancellationToken) => client.TestMailServiceAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> CheckSystemAccessAsync(SystemAccessKey key) {
            return await MakeRequest<SystemChannel.SystemChannelClient, SystemAccessRequest, Ack>(
                new SystemAccessRequest(){
                    Key = key
                },
                nameof(CheckSystemAccessAsync), 
                (client, request, cancellationToken) => client.CheckSystemAccessAsync(request, null, null, cancellationToken));
        }

        public async Task<AccessEntry> ValidatePrincipalAsync(string principalName) {
            // The check runs inside the async method. A null, empty or whitespace name therefore
            // faults the returned task with ArgumentException, and no request is sent.
            if(string.IsNullOrWhiteSpace(principalName)){
                throw new ArgumentException($"A principal name is required.", nameof(principalName));
            }

            return await MakeRequest<SystemChannel.SystemChannelClient, ValidatePrincipalRequest, AccessEntry>(
                new ValidatePrincipalRequest {
                    Name = principalName
                },
                nameof(ValidatePrincipalAsync), 
                (client, request, cancellationToken) => client.ValidatePrincipalAsync(request, null, null, cancellationToken));
        }

        public async Task<AccessList> GetAccessControlListAsync(SystemAccessKey aclKey){
            return await MakeRequest<SystemChannel.SystemChannelClient, SystemAccessRequest, AccessList>(
                new SystemAccessRequest(){ Key = aclKey },
                nameof(GetAccessControlListAsync), 
                (client, request, cancellationToken) => client.GetAccessControlListAsync(request, null, null, cancellationToken));
        }

        public async Task<Ack> SetAccessControlListAsync(SystemAccessKey aclKey, IEnumerable<AccessEntry> acl){
            var request = new SystemAccessSetRequest(){ 
                Key = aclKey, 
                Accesslist = new AccessList()
            };
            // Copies every entry of acl into the new list in enumeration order, enumerating acl
            // once.
            request.Accesslist.Entries.AddRange(acl);

            return await MakeRequest<SystemChannel.SystemChannelClient, SystemAccessSetRequest, Ack>(
                request,
                nameof(SetAccessControlListAsync), 
                (client, request, cancellationToken) => client.SetAccessControlListAsync(request, null, null, cancellationToken));
        }

        public async Task<LicenseStatus> GetLicenseStatusAsync(){
            var request = new SystemRequest();

            return await MakeRequest<SystemChannel.SystemChannelClient, SystemRequest, LicenseStatus>(
                request,
                nameof(GetLicenseStatusAsync), 
                (client, request, cancellationToken) => client.GetLicenseStatusAsync(request, null, null, cancellationToken));
        }

        public async Task<string> GetLicenseCustomerAsync(){
            var request = new SystemRequest();

            var response = await MakeRequest<SystemChannel.SystemChannelClient, SystemRequest, LicenseCustomerResponse>(
                request,
                nameof(GetLicenseCustomerAsync), 
                (client, request, cancellationToken) => client.GetLicenseCustomerAsync(request, null, null, cancellationToken));

            // Only the Customerid field of the response is returned to the caller.
            return response.Customerid;
        }

        public async Task<ValidationResponse> DeactivateLicenseAsync(){
            return await MakeRequest<SystemChannel.SystemChannelClient, SystemRequest, ValidationResponse>(
                new SystemRequest(),
                nameof(DeactivateLicenseAsync), 
                (client, request, cancellationToken) => client.DeactivateLicenseAsync(request, null, null, cancellationToken));
        }

        public async Task<ValidationResponse> UpdateLicenseAsync(string licenseKey){
            var request = new LicenseUpdateRequest{
                Key = licenseKey
            };
            
            return await MakeRequest<SystemChannel.SystemChannelClient, LicenseUpdateRequest, ValidationResponse>(
                request,
                nameof(UpdateLicenseAsync), 
                (client, request, cancellationToken) => client.UpdateLicenseAsync(request, null, null, cancellationToken));
        }
        /// <summary>
        /// Builds the same SysCredentialRequest shape as GetAppCredentialAsync, with the id in Id;
        /// only the RPC called differs.
        /// </summary>
        public async Task<SysCredentialResponse> GetSysCredentialAsync(string credentialId) {
            return await MakeRequest<SystemChannel.SystemChannelClient, SysCredentialRequest, SysCredentialResponse>(
                new SysCredentialRequest{
                    Id = credentialId
                },
                nameof(GetSysCredentialAsync), 
                (client, request, cancellationToken) => client.GetSysCredentialAsync(request, null, null, cancellationToken));
        }

        public async Task<SysCredentialResponse> GetAppCredentialAsync(string appId) {
            return await MakeRequest<SystemChannel.SystemChannelClient, SysCredentialRequest, SysCredentialResponse>(
                new SysCredentialRequest{
                    Id = appId
                },
                nameof(GetAppCredentialAsync), 
                (client, request, cancellationToken) => client.GetAppCredentialAsync(request, null, null, cancellationToken));
        }

        /// <summary>
        /// The SysCredentialResponse message type is reused as the request body.
        /// </summary>
        public async Task<Ack> SetAppCredentialAsync(SysCredentialResponse credential) {
            return await MakeRequest<SystemChannel.SystemChannelClient, SysCredentialResponse, Ack>(
                credential,
                nameof(SetAppCredentialAsync), 
                (client, request, cancellationToken) => client.SetAppCredentialAsync(request, null, null, cancellationToken));
        }

        public async Task<SysCredentialList> GetAppCredentialListAsync(){
            var request = new SystemRequest();

            return await MakeRequest<SystemChannel.SystemChannelClient, SystemRequest, SysCredentialList>(
                request,
                nameof(GetAppCredentialListAsync), 
                (client, request, cancellationToken) => client.GetAppCredentialListAsync(request, null, null, cancellationToken));
        }
        #endregion

        #region Service Request Helpers
        private SystemRequest GetSystemRequest(){
            return new SystemRequest();
        }

        private ConnectionRequest GetConnectionRequest(){
            return new ConnectionRequest();
        }

        /// <summary>
        /// Used only by the subscription methods, to send clientId with each subscribe and
        /// unsubscribe.
        /// </summary>
        private IdentifiedRequest GetIdentifiedRequest(){
            return new IdentifiedRequest{
                Id = clientId
            };
        }

        /// <summary>
        /// Generic unary-call runner. ChannelClientType selects which generated client to resolve
        /// from DI, and requestAsyncFunc applies it to the request with requestCts.Token. Log lines
        /// include only the request and response type names, never their contents.
        /// </summary>
        private async Task<ResponseType> MakeRequest<ChannelClientType, RequestType, ResponseType>(RequestType request, string requestName, Func<ChannelClientType, RequestType, CancellationToken, AsyncUnaryCall<ResponseType>> requestAsyncFunc) {
            logger.Debug($"{nameof(ServiceClient)}: making {requestName} request: {typeof(RequestType).Name}");
            
            try {
                using (var scope = serviceScope.CreateScope()) {
                    // Checked before the client is resolved, so nothing is sent after
                    // CancelRequests. The OperationCanceledException thrown here is not an
                    // RpcException, so it passes straight out of the method.
                    requestCts.Token.ThrowIfCancellationRequested();
                    var channelClient = scope.ServiceProvider.GetRequiredService<ChannelClientType>();

                    // Awaited inside the using, so the scope and the client resolved from it stay
                    // alive until the response arrives.
                    var response = await requestAsyncFunc(channelClient,request, requestCts.Token);
                    logger.Debug($"{nameof(ServiceClient)}: {requestName} response: {typeof(ResponseType).Name}");

                    return response;   
                }
            }
            catch(RpcException ex){
                // If requests were cancelled, any RPC failure becomes OperationCanceledException
                // here. This happens before logging and before ServiceFailed, so cancellation is
                // never reported as a service failure.
                requestCts.Token.ThrowIfCancellationRequested();

                logger.Error(ex, $"{nameof(ServiceClient)}: {requestName} request failed");
                
                // check if service unaviable, notify listener and kill request operation if required
                if(ex.StatusCode == Grpc.Core.StatusCode.Unavailable && ServiceFailed != null){
                    // Reached only for Unavailable with at least one listener attached. Any other
                    // status code, or a failure with no listener, rethrows the RpcException
                    // unchanged.
                    var args = new ServiceFailedEventArgs{
                        Exception = ex
                    };

                    // Handlers run synchronously, so a handler that sets Cancel decides the
                    // outcome before the throw below.
                    ServiceFailed(this, args);

                    if(args.Cancel){
                        // Keeps the RpcException as InnerException; the null message gives the
                        // default cancellation text.
                        throw new OperationCanceledException(null, ex);
                    }
                }

                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }
        #endregion
        #region Streaming subscriptions
        /// <summary>
        /// Starts a subscription with an empty retry history. It returns at the stream's first
        /// await and gives the caller no task to observe.
        /// </summary>
        public void SubscribeServiceEvents(SubscriptionType subscriptionType) {
            var previousAttempts = new List<DateTime>();

            SubscribeServiceEvents(subscriptionType, previousAttempts);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its failures. It sends the
        /// unsubscribe RPC only for an entry that exists and is not yet cancelled, and it does not
        /// cancel the local token. The entry is cleared when the stream loop in
        /// SubscribeServiceEvents returns.
        /// </summary>
        public async void UnsubscribeServiceEvents(SubscriptionType subscriptionType){
            if(subscriptionCts.ContainsKey(subscriptionType) && !subscriptionCts[subscriptionType].Token.IsCancellationRequested) {                
                using (var scope = serviceScope.CreateScope()) {
                    var client = scope.ServiceProvider.GetRequiredService<UpdateChannel.UpdateChannelClient>();
                    IdentifiedRequest request = GetIdentifiedRequest();

                    // A failed request is logged: it would escape this async void method.
                    try {
                        switch(subscriptionType) {
                            case SubscriptionType.Connection:
                                await client.UnSubscribeConnectionUpdatesAsync(request);
                                break;
                            case SubscriptionType.Download:
                                await client.UnSubscribeDownloadUpdatesAsync(request);
                                break;
                            case SubscriptionType.Notification:
                                await client.UnSubscribeNotificationsAsync(request);
                                break;
                        }
                    }
                    catch(Exception ex) {
                        logger.Error(ex, $"Failed to unsubscribe {subscriptionType}.");
                    }
                }
            }
        }

        /// <summary>
        /// Runs one stream for the type until it ends, then clears the type's entry. Only if the
        /// stream ended with an exception does it resubscribe, by calling itself with the shared
        /// retry history. A stream that ends normally is not retried.
        /// </summary>
        private async void SubscribeServiceEvents(SubscriptionType subscriptionType, List<DateTime> previousAttempts) {
            if(subscriptionCts.ContainsKey(subscriptionType)) {
                // A second subscribe for a type that is already active is rejected and logged: an
                // exception would escape this async void method. The entry is removed only after
                // the stream ends.
                logger.Error($"Already subscribed to {subscriptionType}, only one subscription allowed at a time.");
                return;
            }
            // Stored before any await, so the entry marks the type as active for the whole life of
            // the stream.
            subscriptionCts[subscriptionType] = new CancellationTokenSource();
            
            bool errorState = false;

            // The scope, and the client resolved from it, last until the stream ends.
            using (var scope = serviceScope.CreateScope()) {
                var client = scope.ServiceProvider.GetRequiredService<UpdateChannel.UpdateChannelClient>();
                IdentifiedRequest request = GetIdentifiedRequest();

                try {
                    switch(subscriptionType) {
                        case SubscriptionType.Connection:
                            await GetConnectionUpdatesAsync(client, request, subscriptionCts[subscriptionType].Token);
                            break;
                        case SubscriptionType.Download:
                            await GetDownloadUpdatesAsync(client, request, subscriptionCts[subscriptionType].Token);
                            break;
                        case SubscriptionType.Notification:
                            await GetNotificationsAsync(client, request, subscriptionCts[subscriptionType].Token);
                            break;
                    }
                }
                catch(Exception ex) {
                    // Stream and RPC failures land here and mark the subscription for retry.
                    // Handler exceptions never reach this catch, because GetUpdatesAsync catches
                    // them.
                    logger.Error(ex, $"Lost subscription channel for {subscriptionType}.");
                    errorState = true;
                }
            }
            
            // cancel sub, remove it and re-sub
            subscriptionCts[subscriptionType].Cancel();
            CancellationTokenSource removedCts;
            // Removing the entry after the stream has ended is what lets the retry below, or a
            // later subscribe, pass the duplicate check.
            subscriptionCts.Remove(subscriptionType, out removedCts);

            if(errorState){
                var currentDateTime = DateTime.Now;
                // previousAttempts holds up to three retry times, newest first, so Last() is the
                // oldest one kept. With retries at 0 s, 10 s and 20 s and a new failure at 25 s,
                // the oldest retry is within 30 s and retrying stops. A failure at 35 s instead
                // retries and keeps 35, 20 and 10. With fewer than three recorded retries, it
                // always retries.
                if(previousAttempts.Count >= 3 && previousAttempts.Last() >= currentDateTime.AddSeconds(-30))
                {
                    logger.Error($"Too many failed subscription attempts for {subscriptionType}, will not retry.");
                }
                else
                {
                    previousAttempts.Insert(0, currentDateTime);
                    // Trims the history to the three newest times. Only retries are recorded,
                    // never the initial subscribe.
                    previousAttempts = previousAttempts.Take(3).ToList();

                    logger.Information($"Attempting automatic re-subscribe for {subscriptionType}.");
                    // Not awaited: the retry runs as a new async void call, and this call finishes
                    // once the retry reaches its first await.
                    SubscribeServiceEvents(subscriptionType, previousAttempts);
                }
            }
        }

        /// <summary>
        /// The three stream methods differ only in which RPC they open and which event they pass
        /// on. The using disposes the call once reading stops.
        /// </summary>
        private async Task GetConnectionUpdatesAsync(UpdateChannel.UpdateChannelClient client, IdentifiedRequest identifiedRequest, CancellationToken cancellationToken){
            using (var call = client.SubscribeConnectionUpdates(identifiedRequest, null, null, cancellationToken)) {
                // ConnectionUpdated is read as a delegate value when the stream opens. Handlers
                // added or removed later do not affect this stream.
                await GetUpdatesAsync(call.ResponseStream, ConnectionUpdated, cancellationToken);
            }
        }

        private async Task GetDownloadUpdatesAsync(UpdateChannel.UpdateChannelClient client, IdentifiedRequest identifiedRequest, CancellationToken cancellationToken){
            using (var call = client.SubscribeDownloadUpdates(identifiedRequest, null, null, cancellationToken)) {
                await GetUpdatesAsync(call.ResponseStream, DownloadUpdated, cancellationToken);
            }
        }

        private async Task GetNotificationsAsync(UpdateChannel.UpdateChannelClient client, IdentifiedRequest identifiedRequest, CancellationToken cancellationToken){
            using (var call = client.SubscribeNotifications(identifiedRequest, null, null, cancellationToken)) {
                await GetUpdatesAsync(call.ResponseStream, NotificationReceived, cancellationToken);
            }
        }

        /// <summary>
        /// Loops until the server ends the stream (MoveNext returns false) or a read throws. If the
        /// handler is null, messages are still read but dropped.
        /// </summary>
        private async Task GetUpdatesAsync<MessageType>(IAsyncStreamReader<MessageType> streamReader, EventHandler<MessageType>? eventHandler, CancellationToken cancellationToken){
            while(await streamReader.MoveNext(cancellationToken)) {
                var update = streamReader.Current;

                if(eventHandler != null){
                    try{
                        // A handler exception is logged and the loop continues, so a failing
                        // handler does not end the subscription. In a multicast delegate, handlers
                        // after the one that threw are skipped for that message.
                        eventHandler(this, update);
                    }
                    catch(Exception ex){
                        logger.Error(ex, $"{nameof(ServiceClient)}.{nameof(GetUpdatesAsync)}<{typeof(MessageType).Name}>: unhandled exception in event handler.");
                    }
                }
            }
        }
        
        #endregion
    }
}
