/*
 * Serves three gRPC server-streaming subscriptions, for connection, download and notification
 * updates, together with the unary calls that end them. Each subscribe call hands its response
 * stream and call context to the UpdateSubscriptionService for that message type and awaits it, so
 * the gRPC call lasts as long as that wait does. Each unsubscribe call removes the subscriber by
 * request id and acknowledges at once. The class holds no state beyond the three subscription
 * services it is given.
 */
using PelroLor.Downloader.Service.ConnectionServices;
using PelroLor.Downloader.ServiceDefinitions;
using Grpc.Core;

namespace PelroLor.Downloader.Service.Protos
{
    // UpdateChannel streams connection, download and notification updates to subscribed clients;
    // each stream stays open until the client with the same request id unsubscribes
    public class UpdateChannelService : UpdateChannel.UpdateChannelBase
    {
        private readonly ILogger<UpdateChannelService> logger;
        private readonly UpdateSubscriptionService<Connection> connectionUpdateService;
        private readonly UpdateSubscriptionService<DownloadOp> downloadUpdateService;
        private readonly UpdateSubscriptionService<Notification> notificationUpdateService;

        public UpdateChannelService(ILogger<UpdateChannelService> logger,
            UpdateSubscriptionService<Connection> connectionUpdateService,
            UpdateSubscriptionService<DownloadOp> downloadUpdateService,
            UpdateSubscriptionService<Notification> notificationUpdateService)
        {
            this.logger = logger;
            this.connectionUpdateService = connectionUpdateService;
            this.downloadUpdateService = downloadUpdateService;
            this.notificationUpdateService = notificationUpdateService;
        }

        public override async Task SubscribeConnectionUpdates(IdentifiedRequest request, IServerStreamWriter<Connection> responseStream, ServerCallContext context)
        {
            logger.LogDebug($"{nameof(SubscribeConnectionUpdates)}: client {request.Id} subscribed.");
            // The request's Id is the key that UnSubscribeConnectionUpdates must later send to
            // remove this subscriber.
            await connectionUpdateService.AwaitMessagesAsync(request.Id, responseStream, context.CancellationToken, context);
        }

        public override async Task SubscribeDownloadUpdates(IdentifiedRequest request, IServerStreamWriter<DownloadOp> responseStream, ServerCallContext context)
        {
            logger.LogDebug($"{nameof(SubscribeDownloadUpdates)}: client {request.Id} subscribed.");
            // Keyed by request Id, like the other two subscriptions. A client can subscribe to
            // several channels under one id, because each service keeps its own subscribers.
            await downloadUpdateService.AwaitMessagesAsync(request.Id, responseStream, context.CancellationToken, context);
        }

        public override async Task SubscribeNotifications(IdentifiedRequest request, IServerStreamWriter<Notification> responseStream, ServerCallContext context)
        {
            logger.LogDebug($"{nameof(SubscribeNotifications)}: client {request.Id} subscribed.");
            // Notifications sent by NotificationService reach the client through this stream.
            await notificationUpdateService.AwaitMessagesAsync(request.Id, responseStream, context.CancellationToken, context);
        }

        public override Task<Ack> UnSubscribeConnectionUpdates(IdentifiedRequest request, ServerCallContext context)
        {
            // Acknowledges at once, without waiting for the open stream to end and without
            // reporting whether the id had a subscriber.
            connectionUpdateService.RemoveSubscriber(request.Id);
            return Task.FromResult(new Ack());
        }

        public override Task<Ack> UnSubscribeDownloadUpdates(IdentifiedRequest request, ServerCallContext context)
        {
            // Uses the same id that SubscribeDownloadUpdates was called with.
            downloadUpdateService.RemoveSubscriber(request.Id);
            return Task.FromResult(new Ack());
        }

        public override Task<Ack> UnSubscribeNotifications(IdentifiedRequest request, ServerCallContext context)
        {
            // Uses the same id that SubscribeNotifications was called with.
            notificationUpdateService.RemoveSubscriber(request.Id);
            return Task.FromResult(new Ack());
        }
    }
}
