/*
 * Fans mapped protobuf messages out to connected gRPC streaming clients. AwaitMessagesAsync
 * registers one buffer per client stream and holds the call open until that stream ends, removing
 * the buffer in its finally block. UpdateConnection and UpdateDownload map a data object once and
 * hand it, with the connection's access list, to every registered buffer. Dispose and
 * RemoveSubscriber cancel buffers but leave removal to AwaitMessagesAsync. Every loop works on a
 * locked copy of the subscriber list.
 */
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authorization;
using PelroLor.Downloader.Service.Extensions;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Utilities;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PelroLor.Downloader.Service.ConnectionServices
{
    /// <summary>
    /// This service handles subscription to both connection and download updates and streaming to subscribed clients.
    /// </summary>
    public class UpdateSubscriptionService<T> : IDisposable
        where T : IMessage
    {
        private readonly ILogger<UpdateSubscriptionService<T>> logger;
        private readonly IServiceScopeFactory scopeFactory;
        private readonly SynchronizedCollection<OutboundStreamBuffer<T>> subscribers;

        public UpdateSubscriptionService(ILogger<UpdateSubscriptionService<T>> logger, IServiceScopeFactory scopeFactory)
        {
            this.logger = logger;
            this.scopeFactory = scopeFactory;
            subscribers = new SynchronizedCollection<OutboundStreamBuffer<T>>();
        }

        public async Task AwaitMessagesAsync(string requestId, IServerStreamWriter<T> serverStreamWriter, CancellationToken cancellationToken, ServerCallContext context)
        {
            // The buffer holds the client's writer, token and HTTP user, so later sends can be
            // matched against an access list per client.
            var awaiter = new OutboundStreamBuffer<T>(requestId, serverStreamWriter, cancellationToken, context.GetHttpContext().User);
            subscribers.Add(awaiter);
            try
            {
                // Stays pending for the whole life of the client's stream.
                await awaiter.AwaitMessagesAsync();
            }
            catch (System.OperationCanceledException)
            {
                logger.LogInformation("AwaitMessagesAsync: stream for client " + awaiter.Id + " canceled.");
            }
            catch (System.ObjectDisposedException e)
            {
                logger.LogError(e, "AwaitMessagesAsync: lost stream for client " + awaiter.Id + ".");
                // The stream is gone, so the buffer is canceled to stop any further sends to it.
                awaiter.Cancel();
            }
            finally
            {
                // Runs on every exit path, so ended or failed clients never stay in the list.
                subscribers.Remove(awaiter);
            }
        }

        public void Dispose()
        {
            foreach(var subscriber in Snapshot())
            {
                subscriber.Cancel();
            }
        }

        public void RemoveSubscriber(string requestId)
        {
            // Only the first buffer with a matching id is canceled; an unknown id does nothing,
            // and removal is left to AwaitMessagesAsync.
            var subscriber = Snapshot().FirstOrDefault(s => s.Id.Equals(requestId));
            if (subscriber != null)
            {
                subscriber.Cancel();
            }
        }

        public void UpdateConnection(DownloadConnection connection)
        {
            SendMessage(connection, new AccessControlList(connection.AccessList));
        }

        public void UpdateDownload(DownloadFile download)
        {
            // Downloads use the access list of their owning connection.
            SendMessage(download, new AccessControlList(download.Connection.AccessList));
        }

        /// <summary>
        /// Handles sending of mapped message to all subscribers.
        /// </summary>
        public void SendMessage<MappedType>(MappedType dataObject, AccessControlList accessList)
        {
            try
            {
                using var scope = scopeFactory.CreateScope();
                var mapper = scope.Get<IMessageMapper>();
                // Mapped once per call; the same message object goes to every receiver.
                T message = mapper.Map<MappedType, T>(dataObject);
                foreach (var receiver in Snapshot())
                {
                    try
                    {
                        // Only queued, so one slow client does not hold up the others; a
                        // canceled or failing receiver is caught below.
                        receiver.SendMessageIfAuthorized(message, accessList);
                    }
                    catch (Exception e)
                    {
                        // One failing receiver is logged and skipped so the rest still get the
                        // message.
                        logger.LogError(e, $"{nameof(SendMessage)}: failed to send message.");
                    }
                }
            }
            catch (AutoMapper.AutoMapperMappingException e)
            {
                // Only mapping failures are caught here; other exceptions from resolving or
                // mapping reach the caller.
                logger.LogError(e, $"{nameof(SendMessage)}: failed to convert {typeof(MappedType).ToString()} to {typeof(T).ToString()}.");
            }
        }

        /// <summary>
        /// A copy taken under the collection's lock, so a client subscribing or leaving meanwhile
        /// does not break a loop over the subscribers.
        /// </summary>
        private OutboundStreamBuffer<T>[] Snapshot()
        {
            lock (subscribers.SyncRoot)
            {
                return subscribers.ToArray();
            }
        }
    }
}
