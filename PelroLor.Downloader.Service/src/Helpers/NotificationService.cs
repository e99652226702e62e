using System;
using PelroLor.Downloader.Service.ConnectionServices;
using PelroLor.Downloader.Service.Extensions;
using PelroLor.Downloader.Service.Utilities;
using PelroLor.Downloader.ServiceDefinitions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PelroLor.Downloader.Service.Helpers
{
    /// <summary>
    /// Sends each notification to the subscribed clients whose user its access list matches, and
    /// by e-mail when e-mail notification is on and the message asks for it.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly ILogger<NotificationService> logger;
        private readonly UpdateSubscriptionService<Notification> notificationUpdateService;
        private readonly IServiceScopeFactory scopeFactory;
        private readonly EmailSettings emailSettings;

        public NotificationService(ILogger<NotificationService> logger,
            UpdateSubscriptionService<Notification> notificationUpdateService,
            IServiceScopeFactory scopeFactory,
            IOptionsSnapshot<EmailSettings> options)
        {
            this.logger = logger;
            this.notificationUpdateService = notificationUpdateService;
            this.scopeFactory = scopeFactory;
            emailSettings = options.Value;
        }

        public void Send(NotificationMessage message)
        {
            if (!message.IsMessageDataValid())
            {
                logger.LogWarning($"{nameof(Send)}: notification without subject or text not sent: {message}.");
                return;
            }

            notificationUpdateService.SendMessage(message, message.Access);

            if (emailSettings.EnableEmailNotification && message.SendEmail)
            {
                SendEmail(message);
            }
        }

        /// <summary>
        /// Runs in its own scope, so it may outlive the caller's; async void, so every error is
        /// caught and logged here.
        /// </summary>
        private async void SendEmail(NotificationMessage message)
        {
            try
            {
                using var scope = scopeFactory.CreateScope();
                await scope.Get<IMailService>().SendAsync(message);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"{nameof(SendEmail)}: failed to send notification e-mail: {message}.");
            }
        }
    }
}
