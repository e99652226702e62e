/*
 * Builds plain-text MIME messages from notifications and sends them over SMTP with MailKit,
 * signing in with the credential kept in the credential store under one fixed id. SendAsync uses
 * the configured settings. VerifySettingsAsync runs the same connect-and-sign-in path against
 * settings under test, and turns any error into a returned message. Both go through CreateMessage
 * and then SendMessageAsync, which opens a new SmtpClient on each call, so no connection is shared
 * between calls.
 */
using System;
using System.Threading.Tasks;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Utilities;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MimeKit;
using MimeKit.Text;

namespace PelroLor.Downloader.Service.Helpers
{
    /// <summary>
    /// Sends mail with MailKit. MailServer is host[:port]; MailTlsRequired requires STARTTLS,
    /// otherwise TLS is used when the server offers it (implicit TLS on port 465).
    /// </summary>
    public class MailService : IMailService
    {
        /// <summary>
        /// Key of the one credential that this class reads, saves and removes in the credential
        /// store.
        /// </summary>
        public const string CREDENTIAL_ID = "SYS_MAIL";

        private readonly ILogger<MailService> logger;
        private readonly ICredentialStore credentialStore;
        private readonly EmailSettings emailSettings;

        public MailService(ILogger<MailService> logger, ICredentialStore credentialStore, IOptionsSnapshot<EmailSettings> options)
        {
            this.logger = logger;
            this.credentialStore = credentialStore;
            // The options snapshot is read once per instance, so settings changed later are seen
            // only by instances created afterwards.
            emailSettings = options.Value;
        }

        public async Task SendAsync(NotificationMessage notification)
        {
            // A notification without its own recipient goes to the configured MailTo. The value is
            // parsed as an address list, so it may name several recipients.
            var message = CreateMessage(emailSettings, notification.EmailToAddress ?? emailSettings.MailTo, notification);
            // When the store yields no credential, SendMessageAsync connects without signing in.
            await SendMessageAsync(emailSettings, await credentialStore.GetCredential(CREDENTIAL_ID), message);
            logger.LogDebug($"{nameof(SendAsync)}: sent notification '{notification.Subject}' to {message.To}.");
        }

        public async Task<string> VerifySettingsAsync(EmailSettings settings, bool sendMessage, bool useExisting, Credential credentials)
        {
            try
            {
                // A credential passed in wins. Otherwise the stored one is used only when
                // useExisting is set, and with neither the test connects without signing in.
                var credential = credentials ?? (useExisting ? await credentialStore.GetCredential(CREDENTIAL_ID) : null);
                // The addresses are checked even when no message is sent.
                var message = CreateMessage(settings, settings.MailTo, NotificationMessage.Test());
                // With sendMessage false this still connects and signs in, so the server and the
                // credential are tested without any mail going out.
                await SendMessageAsync(settings, credential, sendMessage ? message : null);
                // Null means success. Any exception, from parsing an address to the SMTP exchange,
                // is returned as its message instead.
                return null;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, $"{nameof(VerifySettingsAsync)}: mail settings test failed.");
                return ex.Message;
            }
        }

        public async Task<string> GetCredentialUsernameAsync()
        {
            return (await credentialStore.GetCredential(CREDENTIAL_ID))?.Username;
        }

        /// <summary>
        /// The password is never sent to clients, so settings saved without it keep the stored one.
        /// </summary>
        public async Task SetCredentialAsync(string username, string password)
        {
            // An empty user name clears the stored credential instead of saving one that has no
            // user.
            if (string.IsNullOrEmpty(username))
            {
                await credentialStore.RemoveCredential(CREDENTIAL_ID);
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                // When nothing is stored either, password stays null.
                password = (await credentialStore.GetCredential(CREDENTIAL_ID))?.Secret;
            }

            // The store reports failure by returning false, and that is turned into an exception
            // so callers cannot miss a failed save.
            if (!await credentialStore.SetCredential(CREDENTIAL_ID, username, password))
            {
                throw new Exception("Failed to save mail credential");
            }
        }

        private static MimeMessage CreateMessage(EmailSettings settings, string mailTo, NotificationMessage notification)
        {
            var message = new MimeMessage();
            // Parse throws on a malformed From or To address, which is how VerifySettingsAsync
            // reports bad addresses.
            message.From.Add(MailboxAddress.Parse(settings.MailFrom));
            message.To.AddRange(InternetAddressList.Parse(mailTo));
            message.Subject = notification.Subject;
            message.Body = new TextPart(TextFormat.Plain) { Text = notification.Message };
            return message;
        }

        /// <summary>
        /// Connects and signs in when a credential with a user name is given; sends the message
        /// when there is one.
        /// </summary>
        private static async Task SendMessageAsync(EmailSettings settings, Credential credential, MimeMessage message)
        {
            // The value is split at the first colon only. "host:587" gives port 587, while "host"
            // alone gives port 0, which MailKit maps to the default port for the chosen security
            // option. A non-numeric port makes int.Parse throw.
            var server = settings.MailServer.Split(':', 2);
            var port = server.Length > 1 ? int.Parse(server[1]) : 0;

            using var client = new SmtpClient();
            await client.ConnectAsync(server[0], port, settings.MailTlsRequired ? SecureSocketOptions.StartTls : SecureSocketOptions.Auto);
            if (!string.IsNullOrEmpty(credential?.Username))
            {
                await client.AuthenticateAsync(credential.Username, credential.Secret);
            }

            if (message != null)
            {
                await client.SendAsync(message);
            }

            // Sends QUIT before the using declaration disposes the client.
            await client.DisconnectAsync(true);
        }
    }
}
