using System.Threading.Tasks;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Utilities;

namespace PelroLor.Downloader.Service.Helpers
{
    /// <summary>
    /// Sends notification e-mails through the configured mail server, signing in with the stored
    /// mail credential.
    /// </summary>
    public interface IMailService
    {
        /// <summary>
        /// Sends the notification to its own address, or else to EmailSettings.MailTo.
        /// </summary>
        Task SendAsync(NotificationMessage notification);

        /// <summary>
        /// Connects (and sends a test message when sendMessage) with the given settings. The given
        /// credentials are used, else the stored one when useExisting, else none. Returns null on
        /// success, otherwise the error.
        /// </summary>
        Task<string> VerifySettingsAsync(EmailSettings settings, bool sendMessage, bool useExisting, Credential credentials);

        /// <summary>
        /// The user name of the stored mail credential, null when there is none.
        /// </summary>
        Task<string> GetCredentialUsernameAsync();

        /// <summary>
        /// Stores the mail credential; an empty username removes it, an empty password keeps the
        /// stored one.
        /// </summary>
        Task SetCredentialAsync(string username, string password);
    }
}
