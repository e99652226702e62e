using System.Threading.Tasks;
using PelroLor.Downloader.Data.Models;

namespace PelroLor.Downloader.Service.Authentication
{
    /// <summary>
    /// Stores user names and secrets for connections, connected (OAuth2) apps and the service
    /// itself. Secrets are kept encrypted; a credential read from the store carries its secret in
    /// clear in Secret.
    /// </summary>
    public interface ICredentialStore
    {
        /// <summary>
        /// The credential stored under the id with its secret decrypted, null when there is none.
        /// </summary>
        Task<Credential> GetCredential(string id);

        /// <summary>
        /// Adds or replaces the credential stored under the id.
        /// </summary>
        Task<bool> SetCredential(string id, string username, string secret, string label = null);

        Task<bool> RemoveCredential(string id);

        /// <summary>
        /// The connected app credential of the id, null when there is none or the id is not an app.
        /// </summary>
        Task<Credential> GetAppCredential(string appId);

        /// <summary>
        /// Adds or replaces a connected app credential; an empty username removes it.
        /// </summary>
        Task<bool> SetAppCredential(string appId, string username, string secret, string label);

        /// <summary>
        /// Stores the system credentials given as a JSON list of credentials (Id, Username, Secret).
        /// </summary>
        Task StoreSystemCredentials(string systemCredentials);

        /// <summary>
        /// True for the system credentials a client may read.
        /// </summary>
        bool IsClientAllowedSysCredential(string id);
    }
}
