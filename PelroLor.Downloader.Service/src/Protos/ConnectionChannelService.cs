/*
 * Serves the gRPC calls that list, create, re-credential, update and delete download connections,
 * run actions on their downloads, stream a downloaded file back, and return connection logs and
 * status definitions. Every RPC except PerformConnectionAction and PerformDownloadAction opens a
 * DI scope and resolves the repository, mapper, credential store or managers from it; those two
 * dispatch to private helpers that open their own scopes. Calls that name a connection load it
 * through GetConnection, which checks the connection's ACL against the caller. Creating a
 * connection is checked against the system Create access record instead. Failures are logged and
 * surface as RpcException: an RpcException thrown inside a call keeps its status where it is
 * rethrown, and other exceptions are mostly wrapped as Internal.
 */
using PelroLor.Downloader.Data.Models;
using static PelroLor.Downloader.Data.Models.SystemAccess;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Authorization;
using PelroLor.Downloader.Service.ConnectionServices;
using PelroLor.Downloader.Service.Extensions;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Utilities;
using PelroLor.Downloader.ServiceDefinitions;
using Google.Protobuf;
using Grpc.Core;

namespace PelroLor.Downloader.Service.Protos
{
    // ConnectionChannel provides connection and download data over gRPC for the service UI
    public class ConnectionChannelService : ConnectionChannel.ConnectionChannelBase
    {
        /// <summary>
        /// Size of each file chunk. It is used as the FileStream's internal buffer and as the read
        /// buffer, so a FileData message carries at most 1048576 bytes. For example, a 2.5 MiB file
        /// goes out as three messages of 1048576, 1048576 and 524288 bytes.
        /// </summary>
        private const int FILE_BUFFER_SIZE = 1024 * 1024;

        private readonly ILogger<ConnectionChannelService> logger;
        /// <summary>
        /// Per-call dependencies are not injected into the service. Each method creates a scope
        /// from this factory and resolves what it needs from it, and those services are disposed
        /// when the scope's using declaration ends.
        /// </summary>
        private readonly IServiceScopeFactory scopeFactory;

        public ConnectionChannelService(ILogger<ConnectionChannelService> logger, IServiceScopeFactory scopeFactory)
        {
            this.logger = logger;
            this.scopeFactory = scopeFactory;
        }

        // GetConnections retrieves the list of connections from the repository
        public override async Task<ConnectionList> GetConnections(ConnectionRequest request, ServerCallContext context)
        {
            // Built before the scope, so the same message object is filled and returned.
            var connectionsMessage = new ConnectionList();

            // Get repository reference from IoC
            using var scope = scopeFactory.CreateScope();
            // This method has only a general catch, so any failure, including one from a
            // credential lookup, becomes Internal. There is no separate RpcException pass-through
            // here.
            try
            {
                var repository = scope.Get<IDataService>();
                // Where is lazy, so the ACL filter runs while the mapper enumerates. Connections
                // the caller may not see are left out silently rather than raising an error. An
                // unauthenticated caller gets an empty list, because IsConnectionAccessAllowed
                // rejects them for every connection.
                var connections = (await repository.GetConnectionsAsync()).Where(c => IsConnectionAccessAllowed(c, context));

                var mapper = scope.Get<IMessageMapper>();
                connectionsMessage.Connections.AddRange(mapper.Map<IEnumerable<DownloadConnection>, IEnumerable<Connection>>(connections));

                // Only include the Username from the credential store, never the Secret
                var store = scope.Get<ICredentialStore>();
                // Makes one credential store lookup per connection, awaited one after another. A
                // connection with no stored credential gets an empty Username, because protobuf
                // string fields cannot hold null.
                foreach (var connection in connectionsMessage.Connections)
                {
                    var credential = await store.GetCredential(connection.Id);
                    connection.Username = credential?.Username ?? string.Empty;
                }

                return connectionsMessage;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(GetConnections)}: failed to load connection list.");
                throw new RpcException(new Status(StatusCode.Internal, "Failed to load connection list: " + e.Message));
            }
        }

        // AuthenticateConnection tests the provided credentials against the given download connection,
        // creating a new connection if it does not already exist
        public override async Task<Connection> AuthenticateConnection(Connection request, ServerCallContext context)
        {
            // Get repository reference from IoC
            using var scope = scopeFactory.CreateScope();
            // Any RpcException raised inside, such as PermissionDenied from an ACL or the Create
            // access check, is rethrown unchanged by the first catch. Everything else becomes
            // Internal.
            try
            {
                var repository = scope.Get<IDataService>();
                var store = scope.Get<ICredentialStore>();
                var messageMapper = scope.Get<IMessageMapper>();

                // The mapped request may have an empty Id. SaveConnectionWithCredentials then
                // looks the connection up by BaseUrl instead.
                var connection = messageMapper.Map<Connection, DownloadConnection>(request);
                // A null result is turned into a generic exception, which the catch below reports
                // as Internal.
                if (await SaveConnectionWithCredentials(connection, request.Username, request.Secret, repository, store, context) is not { } savedConnection)
                {
                    throw new Exception("could not save connection");
                }

                var outgoingConnection = messageMapper.Map<DownloadConnection, Connection>(savedConnection);
                // The reply's Username is copied from the request, not read back from the
                // credential store.
                outgoingConnection.Username = request.Username;

                return outgoingConnection;
            }
            catch (RpcException e)
            {
                logger.LogError(e, $"{nameof(AuthenticateConnection)}: failed to save connection.");
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(AuthenticateConnection)}: failed to save connection.");
                throw new RpcException(new Status(StatusCode.Internal, "Failed to save connection: " + e.Message));
            }
        }

        // ReauthenticateConnection updates the credentials for an existing connection and also
        // updates its ID if it has changed
        public override async Task<Ack> ReauthenticateConnection(Connection request, ServerCallContext context)
        {
            // Get repository reference from IoC
            using var scope = scopeFactory.CreateScope();
            try
            {
                var repository = scope.Get<IDataService>();
                var credentialStore = scope.Get<ICredentialStore>();

                // The existing record is found by base URL, not by request.Id, because request.Id
                // carries the Id the connection should have after this call, and that may differ
                // from the stored one.
                var connection = await repository.GetConnectionByUrlAsync(request.Baseurl);
                if (connection == null)
                {
                    throw new RpcException(new Status(StatusCode.NotFound, $"Connection with base URL '{request.Baseurl}' not found."));
                }

                RequireConnectionAccess(connection, context);

                // Update the credentials in the credential store
                await credentialStore.RemoveCredential(connection.Id);
                // The removal under the old Id must come before the set under request.Id. When the
                // two Ids are equal, reversing the order would delete the credential that was just
                // written.
                await credentialStore.SetCredential(request.Id, request.Username, request.Secret);

                logger.LogDebug($"Updated credentials for connection {connection.BaseUrl}.");

                // Update provider app if changed
                var providerApp = string.IsNullOrWhiteSpace(request.Providerapp) ? string.Empty : request.Providerapp;
                // A blank or whitespace Providerapp is normalised to empty first, so a null and an
                // empty value compare equal. The repository is written only when the value
                // actually differs.
                if (connection.ProviderApp != providerApp)
                {
                    connection.ProviderApp = providerApp;
                    await repository.UpdateConnectionAsync(connection);
                }

                // New Id for connection (if changed)
                if (!connection.Id.Equals(request.Id))
                {
                    // Renaming goes through a dedicated repository call. A false result becomes a
                    // generic exception and is reported as Internal.
                    if (!await repository.ChangeConnectionIdAsync(connection, request.Id))
                    {
                        throw new Exception("unknown error");
                    }
                }

                return new Ack();
            }
            catch (RpcException e)
            {
                logger.LogError(e, $"{nameof(ReauthenticateConnection)}: failed to update connection.");
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(ReauthenticateConnection)}: failed to update connection.");
                throw new RpcException(new Status(StatusCode.Internal, "Failed to update connection: " + e.Message));
            }
        }

        // UpdateConnection updates the given type of connection, excluding credentials
        public override async Task<Ack> UpdateConnection(Connection request, ServerCallContext context)
        {
            // Get repository reference from IoC
            using var scope = scopeFactory.CreateScope();
            try
            {
                var repository = scope.Get<IDataService>();
                var mapper = scope.Get<IMessageMapper>();

                // The Id from the request drives the ACL check on the stored record below. The
                // check runs against the stored ACL, not the one in the request.
                var connection = mapper.Map<Connection, DownloadConnection>(request);
                // The returned connection is discarded. The call is made only so that a missing
                // connection throws NotFound and a denied caller throws PermissionDenied.
                await GetConnection(connection.Id, repository, context); // apply ACL check

                connection.Files = null; // ignore updates to downloaded files
                var accessList = new AccessControlList(connection.AccessList);
                // The ACL being saved must still match the caller. For example, if a caller
                // submits a list that doesn't include them, the call fails with PermissionDenied
                // and nothing is written.
                if (!accessList.IsMatch((context.GetHttpContext()).User))
                {
                    throw new RpcException(new Status(StatusCode.PermissionDenied, "Current user cannot be excluded by ACL."));
                }

                // A false result from the repository becomes a generic exception and is reported
                // as Internal.
                if (!await repository.UpdateConnectionAsync(connection))
                {
                    throw new Exception("unknown error");
                }

                return new Ack();
            }
            catch (RpcException e)
            {
                // An RpcException raised here, such as NotFound, PermissionDenied or an ACL
                // rejection, is logged as a warning rather than an error and rethrown with its
                // status.
                logger.LogWarning(e, $"{nameof(UpdateConnection)}: failed to update connection.");
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(UpdateConnection)}: failed to update connection.");
                throw new RpcException(new Status(StatusCode.Internal, "Failed to update connection: " + e.Message));
            }
        }

        // PerformConnectionAction performs the given action on a connection
        public override async Task<Ack> PerformConnectionAction(ConnectionActionRequest request, ServerCallContext context)
        {
            // No scope is created here. Each helper opens and disposes its own.
            try
            {
                // Any action value outside the three handled cases, including an unknown numeric
                // enum value, is rejected with InvalidArgument.
                switch (request.Action)
                {
                    case ConnectionAction.Refresh:
                        await ConnectionAction_RefreshDownloads(request.Id, context);
                        break;

                    case ConnectionAction.Download:
                        await ConnectionAction_DownloadAll(request.Id, context);
                        break;

                    case ConnectionAction.Delete:
                        await ConnectionAction_Delete(request.Id, context);
                        break;

                    default:
                        throw new RpcException(new Status(StatusCode.InvalidArgument, "Action type " + request.Action + " is not valid"));
                }

                return new Ack();
            }
            catch (RpcException e)
            {
                logger.LogError(e, $"{nameof(PerformConnectionAction)}: action {request.Action} on Connection {request.Id} failed.");
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(PerformConnectionAction)}: action {request.Action} on Connection {request.Id} failed.");
                throw new RpcException(new Status(StatusCode.Internal, "Action failed: " + e.Message));
            }
        }

        // PerformDownloadAction performs the given action on a download
        public override async Task<Ack> PerformDownloadAction(DownloadActionRequest request, ServerCallContext context)
        {
            try
            {
                // request.Id is the download Id and Connectionid names the connection it belongs
                // to. Each helper loads that connection first, which applies its ACL.
                switch (request.Action)
                {
                    case DownloadAction.Queue:
                        await DownloadAction_Queue(request.Connectionid, request.Id, context);
                        break;

                    case DownloadAction.Cancel:
                        await DownloadAction_Cancel(request.Connectionid, request.Id, context);
                        break;

                    case DownloadAction.DeleteFile:
                        await DownloadAction_DeleteFile(request.Connectionid, request.Id, context);
                        break;

                    case DownloadAction.Delete:
                        await DownloadAction_Delete(request.Connectionid, request.Id, context);
                        break;

                    case DownloadAction.Retry:
                        await DownloadAction_Retry(request.Connectionid, request.Id, context);
                        break;

                    case DownloadAction.Ignore:
                        await DownloadAction_Ignore(request.Connectionid, request.Id, context);
                        break;

                    default:
                        throw new RpcException(new Status(StatusCode.InvalidArgument, "Action type " + request.Action + " is not valid"));
                }

                return new Ack();
            }
            catch (RpcException e)
            {
                logger.LogError(e, $"{nameof(PerformDownloadAction)}: action {request.Action} on Download {request.Id} failed.");
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(PerformDownloadAction)}: action {request.Action} on Download {request.Id} failed.");
                throw new RpcException(new Status(StatusCode.Internal, "Action failed: " + e.Message));
            }
        }

        // GetDownloadFile retrieves the given download file as a stream
        public override async Task GetDownloadFile(DownloadActionRequest request, IServerStreamWriter<FileData> responseStream, ServerCallContext context)
        {
            // GetDownloadFile shares DownloadActionRequest with PerformDownloadAction, so the
            // action field must be set to GetFile.
            if (request.Action != DownloadAction.GetFile)
            {
                logger.LogError($"{nameof(GetDownloadFile)}: Invalid action {request.Action.ToString()}, must be {DownloadAction.GetFile.ToString()}.");
                throw new RpcException(new Status(StatusCode.InvalidArgument, "Invalid action " + request.Action.ToString()));
            }

            // Get repository reference from IoC
            using var scope = scopeFactory.CreateScope();
            // This lookup runs outside the try block below. NotFound, PermissionDenied and
            // InvalidArgument from GetConnection and GetDownload therefore reach the client with
            // their original status instead of being rewritten as NotFound.
            var connection = await GetConnection(request.Connectionid, scope.Get<IDataService>(), context);
            var download = GetDownload(connection, request.Id);

            // A blank stored filename and a file missing from disk are both rejected before
            // anything is opened.
            if (string.IsNullOrWhiteSpace(download.LocalFilename)
                || !File.Exists(download.LocalFilename))
            {
                logger.LogWarning($"{nameof(GetDownloadFile)}: Download Id {download.Id} does not have a downloaded file available.");
                throw new RpcException(new Status(StatusCode.NotFound, "Downloaded file does not exist"));
            }

            try
            {
                // The stream is opened for asynchronous I/O. FileShare.Read lets other readers
                // open the same file while it is being streamed.
                using (var fileStream = new FileStream(download.LocalFilename, FileMode.Open, FileAccess.Read, FileShare.Read, FILE_BUFFER_SIZE, true))
                {
                    var buffer = new byte[FILE_BUFFER_SIZE];
                    // The count is seeded with the buffer size so the loop condition passes on the
                    // first pass.
                    var count = FILE_BUFFER_SIZE;

                    // The loop ends when ReadAsync returns 0 at end of file, or when the client
                    // cancels between chunks.
                    while (count > 0 && !context.CancellationToken.IsCancellationRequested)
                    {
                        // ReadAsync can return fewer bytes than requested before the end of the
                        // file, so only the returned count is sent.
                        count = await fileStream.ReadAsync(buffer, 0, FILE_BUFFER_SIZE, context.CancellationToken);
                        if (count > 0)
                        {
                            // ByteString.CopyFrom copies the slice, so the buffer can be
                            // overwritten by the next read while this chunk is still in flight.
                            await responseStream.WriteAsync(new FileData { Data = ByteString.CopyFrom(buffer, 0, count) });
                        }
                    }
                }

                // A cancellation noticed at the loop check leaves the loop without an exception.
                // Throwing here keeps a partial stream from ending as a success.
                if (context.CancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("download cancelled", context.CancellationToken);
                }
            }
            catch (Exception e)
            {
                // Every failure in this block, including cancellation and I/O errors, is reported
                // to the client as NotFound.
                logger.LogError(e, $"{nameof(GetDownloadFile)}: failed to load file for Download Id {download.Id}.");
                throw new RpcException(new Status(StatusCode.NotFound, "Failed to load downloaded file: " + e.Message));
            }
        }

        // GetConnectionLog returns the log messages for a connection
        public override async Task<ConnectionLogList> GetConnectionLog(ConnectionLogRequest request, ServerCallContext context)
        {
            var logMessage = new ConnectionLogList
            {
                Connectionid = request.Connectionid
            };

            // Get repository reference from IoC
            using var scope = scopeFactory.CreateScope();
            try
            {
                var repository = scope.Get<IDataService>();

                // The ACL is checked before any log rows are read, so a denied caller gets
                // PermissionDenied and no entries.
                await GetConnection(request.Connectionid, repository, context); // required for ACL check

                // Startid and Limit are passed through unchanged. How they page the results is
                // decided by the repository.
                var logs = await repository.GetConnectionLogAsync(request.Connectionid, request.Startid, request.Limit);
                var mapper = scope.Get<IMessageMapper>();
                logMessage.Logs.AddRange(mapper.Map<IEnumerable<DownloadLog>, IEnumerable<LogEntry>>(logs));

                return logMessage;
            }
            catch (RpcException e)
            {
                logger.LogError(e, $"{nameof(GetConnectionLog)}: failed to load connection log.");
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(GetConnectionLog)}: failed to load connection log.");
                throw new RpcException(new Status(StatusCode.Internal, "Failed to load connection log: " + e.Message));
            }
        }

        // GetStatuses returns the list of status definitions
        public override async Task<StatusList> GetStatuses(ConnectionRequest request, ServerCallContext context)
        {
            var statusMessage = new StatusList();

            // Get repository reference from IoC
            using var scope = scopeFactory.CreateScope();
            try
            {
                // No connection lookup or ACL check happens here. The status definitions are not
                // tied to a connection.
                var repository = scope.Get<IDataService>();

                var statuses = await repository.GetDownloadStatusesAsync();
                var mapper = scope.Get<IMessageMapper>();
                statusMessage.Statuses.AddRange(mapper.Map<IEnumerable<DownloadStatus>, IEnumerable<StatusDef>>(statuses));

                return statusMessage;
            }
            catch (Exception e)
            {
                logger.LogError(e, $"{nameof(GetStatuses)}: failed to load status list.");
                throw new RpcException(new Status(StatusCode.Internal, "Failed to load status list: " + e.Message));
            }
        }

        #region Connection actions

        // ConnectionAction_RefreshDownloads retrieves the available downloads from the source of
        // the given connection
        private async Task ConnectionAction_RefreshDownloads(string connectionId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();

            // The loaded connection, already past the ACL check, is handed to the
            // ConnectionManager from the same scope. The call's cancellation token goes with it,
            // so a cancelled RPC can stop the refresh.
            var connection = await GetConnection(connectionId, scope.Get<IDataService>(), context); // required for ACL check
            var connectionService = scope.Get<ConnectionManager>();
            await connectionService.RefreshAvailableDownloadsForConnection(connection, context.CancellationToken, false);
        }

        // ConnectionAction_DownloadAll queues all waiting or will-retry downloads on the given connection
        private async Task ConnectionAction_DownloadAll(string connectionId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();

            var connection = await GetConnection(connectionId, scope.Get<IDataService>(), context); // required for ACL check
            var downloadService = scope.Get<DownloadManager>();

            // Only downloads in Wait or WillRetry are queued. They are queued one at a time, and
            // downloads in any other status are left alone.
            var downloads = connection.Files.Where(f => f.StatusCode == DownloadStatusCode.Wait
                || f.StatusCode == DownloadStatusCode.WillRetry);
            foreach (var download in downloads)
            {
                await downloadService.QueueDownloadAsync(download);
            }
        }

        // ConnectionAction_Delete deletes the given connection from the local repository
        private async Task ConnectionAction_Delete(string connectionId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();

            var repository = scope.Get<IDataService>();
            var connection = await GetConnection(connectionId, repository, context); // required for ACL check
            // The connection record is deleted first. If that fails, the call stops with Internal
            // and the stored credential is kept.
            if (!await repository.DeleteConnectionAsync(connection))
            {
                throw new RpcException(new Status(StatusCode.Internal, "Failed to delete connection Id " + connectionId + ", unknown error"));
            }

            var store = scope.Get<ICredentialStore>();
            // The credential is removed under the Id from the request. GetConnection found the
            // record with that same Id.
            await store.RemoveCredential(connectionId);
        }

        #endregion

        #region Download actions

        // DownloadAction_Queue queues the given download
        private async Task DownloadAction_Queue(string connectionId, int downloadId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();
            var connection = await GetConnection(connectionId, scope.Get<IDataService>(), context);
            var download = GetDownload(connection, downloadId);
            var downloadService = scope.Get<DownloadManager>();

            // Downloads in any other status are a silent no-op, and the RPC still returns Ack.
            if (download.StatusCode == DownloadStatusCode.Wait || download.StatusCode == DownloadStatusCode.WillRetry)
            {
                await downloadService.QueueDownloadAsync(download);
            }
        }

        // DownloadAction_Retry resets the given download if it has failed or is ignored
        private async Task DownloadAction_Retry(string connectionId, int downloadId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();
            var connection = await GetConnection(connectionId, scope.Get<IDataService>(), context);
            var download = GetDownload(connection, downloadId);
            var downloadService = scope.Get<DownloadManager>();

            // A reset happens only for downloads that are Failed or Ignore. Other statuses are
            // left unchanged without an error.
            if (download.StatusCode == DownloadStatusCode.Failed || download.StatusCode == DownloadStatusCode.Ignore)
            {
                await downloadService.ResetDownloadAsync(download);
            }
        }

        // DownloadAction_Ignore sets the download status for the given download to ignored
        // so it will not be downloaded
        private async Task DownloadAction_Ignore(string connectionId, int downloadId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();
            var connection = await GetConnection(connectionId, scope.Get<IDataService>(), context);
            var download = GetDownload(connection, downloadId);
            var downloadService = scope.Get<DownloadManager>();

            // Only pending downloads (Wait or WillRetry) can be marked ignored. Others return Ack
            // unchanged.
            if (download.StatusCode == DownloadStatusCode.Wait || download.StatusCode == DownloadStatusCode.WillRetry)
            {
                await downloadService.IgnoreDownloadAsync(download);
            }
        }

        // DownloadAction_Delete will remove the download reference from the database
        private async Task DownloadAction_Delete(string connectionId, int downloadId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();
            var repository = scope.Get<IDataService>();
            await GetConnection(connectionId, repository, context); // required for ACL check

            // The download is removed by Id without first being looked up with GetDownload. An Id
            // that doesn't belong to the connection shows up as a false result, reported as
            // Internal rather than InvalidArgument.
            if (!await repository.RemoveDownload(connectionId, downloadId))
            {
                throw new RpcException(new Status(StatusCode.Internal, $"Failed to delete download Id {downloadId} from connection Id {connectionId}, unknown error"));
            }
        }

        // DownloadAction_DeleteFile will remove the physical file and update the download
        private async Task DownloadAction_DeleteFile(string connectionId, int downloadId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();
            var repository = scope.Get<IDataService>();

            var connection = await GetConnection(connectionId, repository, context);
            var download = GetDownload(connection, downloadId);

            var downloadService = scope.Get<DownloadManager>();
            // The file is removed synchronously before the database is touched.
            // UpdateDownloadFileAsync below saves whatever RemoveFile changed on the download
            // object.
            downloadService.RemoveFile(download, "deletion requested");

            if (!await repository.UpdateDownloadFileAsync(download))
            {
                throw new RpcException(new Status(StatusCode.Internal, $"Deleted file but failed update download Id {downloadId} from connection Id {connectionId}, unknown error"));
            }
        }

        // DownloadAction_Cancel cancels the given download
        private async Task DownloadAction_Cancel(string connectionId, int downloadId, ServerCallContext context)
        {
            using var scope = scopeFactory.CreateScope();
            var repository = scope.Get<IDataService>();

            var connection = await GetConnection(connectionId, repository, context);
            var download = GetDownload(connection, downloadId);

            var downloadService = scope.Get<DownloadManager>();
            // Unlike the other download actions, there is no status check before handing the
            // download to CancelDownload.
            await downloadService.CancelDownload(download);
        }

        #endregion

        // GetConnection retrieves the connection from the repository and throws an exception if it does not exist,
        // also applying the ACL as authorisation
        private async Task<DownloadConnection> GetConnection(string connectionId, IDataService repository, ServerCallContext context)
        {
            // The same lookup serves the RPCs and the action helpers. A missing Id is NotFound,
            // and a denied caller then gets PermissionDenied from RequireConnectionAccess.
            if (await repository.GetConnectionAsync(connectionId) is not { } connection)
            {
                throw new RpcException(new Status(StatusCode.NotFound, "Connection with Id " + connectionId + " not found"));
            }

            RequireConnectionAccess(connection, context);
            return connection;
        }

        // RequireConnectionAccess requires the current user to be able to access the connection,
        // which is enforced by the ACL
        private void RequireConnectionAccess(DownloadConnection connection, ServerCallContext context)
        {
            if (!IsConnectionAccessAllowed(connection, context))
            {
                throw new RpcException(new Status(StatusCode.PermissionDenied, "Connection access denied by ACL"));
            }
        }

        // GetDownload returns the given download within a connection or throws an exception if it does not exist
        private DownloadFile GetDownload(DownloadConnection connection, int downloadId)
        {
            // An Id that isn't in the connection's Files is treated as a bad argument
            // (InvalidArgument), not NotFound. If Ids repeat, the first match is used.
            if (connection.Files.Where(f => f.Id == downloadId).FirstOrDefault() is not { } download)
            {
                logger.LogError($"{nameof(GetDownload)}: invalid download Id {downloadId}.");
                throw new RpcException(new Status(StatusCode.InvalidArgument, $"Download Id {downloadId} is not valid"));
            }

            return download;
        }

        // IsConnectionAccessAllowed returns true if the current user matches the ACL of the connection
        private bool IsConnectionAccessAllowed(DownloadConnection connection, ServerCallContext context)
        {
            // deny access if not logged in
            if (!(context.GetHttpContext()).User.Identity.IsAuthenticated)
            {
                // An unauthenticated caller is refused before the ACL is consulted, so even an ACL
                // that would match an anonymous principal does not grant access.
                return false;
            }

            // The ACL is built from the list stored on the connection and matched against the same
            // request principal that was checked above.
            var accessList = new AccessControlList(connection.AccessList);
            return accessList.IsMatch((context.GetHttpContext()).User);
        }

        // SaveConnectionWithCredentials checks the ACL if connection existing, requires permission to create a new connection if not existing,
        // then updates the passed in connection struct with the assigned Connection ID. 
        private async Task<DownloadConnection> SaveConnectionWithCredentials(DownloadConnection requestConnection,
            string userName,
            string userSecret,
            IDataService repository,
            ICredentialStore credentialStore,
            ServerCallContext context)
        {
            // isNew decides below whether the record is added or updated.
            var isNew = false;
            DownloadConnection connection;
            // With no Id in the request, the lookup uses BaseUrl. Authenticating again against a
            // known URL therefore reuses that record instead of creating a second one.
            if (string.IsNullOrWhiteSpace(requestConnection.Id))
            {
                connection = await repository.GetConnectionByUrlAsync(requestConnection.BaseUrl);
            }
            else
            {
                connection = await repository.GetConnectionAsync(requestConnection.Id);
            }

            // An existing connection needs the caller to pass its ACL. A missing one needs the
            // system Create permission instead.
            if (connection != null)
            {
                RequireConnectionAccess(connection, context);
            }
            else
            {
                // Passing requestConnection makes the access check replace its AccessList with the
                // Create group's SIDs. A new connection therefore starts with that ACL, whatever
                // list the request carried.
                await RequireSystemAccess(SysKeys.Create, repository, context, requestConnection);
                // For a new connection, the mapped request object itself becomes the record that
                // is stored. For an existing one, the loaded record is saved, with the new log
                // entry added.
                connection = requestConnection;
                if (string.IsNullOrWhiteSpace(connection.Id))
                {
                    // The "D" format gives 32 hex digits in hyphenated 8-4-4-4-12 groups.
                    connection.Id = Guid.NewGuid().ToString("D");
                }

                isNew = true;
            }


            // update connection data from request (everything except credentials)
            if (!string.IsNullOrWhiteSpace(userName)
                && !string.IsNullOrWhiteSpace(userSecret))
            {
                // Credentials are written only when both username and secret are non-blank. With a
                // blank secret, for example, the credential already in the store is left as it
                // was.
                await credentialStore.SetCredential(connection.Id, userName, userSecret);
            }

            // A connection-authenticated log entry is attached before saving, on both the add path
            // and the update path.
            connection.RelatedLogs.Add(new ConnectionLogMessage(connection.Id).GetConnectionAuthenticatedMessage());

            var saveOK = false;
            if (isNew)
            {
                // The repository reports failure as false rather than throwing. The check below
                // turns that into an exception, which callers report as Internal.
                saveOK = await repository.AddConnectionWithoutMessageAsync(connection);
            }
            else
            {
                saveOK = await repository.UpdateConnectionWithoutMessageAsync(connection);
            }

            if (!saveOK)
            {
                throw new Exception("Connection save failed");
            }

            return connection;
        }

        // RequireSystemAccess checks the provided context user is in the named system access
        // group and returns an RPC exception if not.
        // Optionally will update given connection with ACL applied for a new connection
        private async Task RequireSystemAccess(SysKeys accessKey, IDataService repository, ServerCallContext context, DownloadConnection applyToConnection = null)
        {
            // A missing access record is treated as an empty list rather than causing a null
            // failure.
            var accessRecord = await repository.GetSystemAccessAsync(accessKey);
            var accessList = new AccessControlList(accessRecord?.AccessList ?? new List<string>());
            if (!accessList.IsMatch((context.GetHttpContext()).User))
            {
                throw new RpcException(new Status(StatusCode.PermissionDenied, "You do not have permission to create new Connections"));
            }

            if (applyToConnection != null)
            {
                // The matched list's SIDs are written onto the connection, and that connection is
                // saved afterwards by SaveConnectionWithCredentials.
                applyToConnection.AccessList = accessList.GetSids();
            }
        }
    }
}
