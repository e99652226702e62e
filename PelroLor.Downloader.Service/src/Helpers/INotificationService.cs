using PelroLor.Downloader.Service.Utilities;

namespace PelroLor.Downloader.Service.Helpers
{
    /// <summary>
    /// Sends notifications to the subscribed clients and by e-mail.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Returns at once; the e-mail, when one is due, is sent in the background.
        /// </summary>
        void Send(NotificationMessage message);
    }
}
