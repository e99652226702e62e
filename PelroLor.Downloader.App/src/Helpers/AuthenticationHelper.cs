using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using PelroLor.Downloader.ServiceDefinitions.Common;
using Serilog;
using Windows.Security.Credentials;

namespace PelroLor.Downloader.App.Helpers
{
    /// <summary>
    /// Authentication helper method for working with Service authentication
    /// </summary>
    public class AuthenticationHelper
    {
        private const string authPath = "/auth";
        private string serviceUrl;
        private ILogger? logger;


        public AuthenticationHelper(string serviceUrl)
        {
            if (serviceUrl.EndsWith("/"))
                serviceUrl = serviceUrl.Substring(0, serviceUrl.Length - 1);

            this.serviceUrl = serviceUrl;
            this.logger = ((App)App.Current).GetServiceOrCreateInstance<ILogger>();
        }


        /// <summary>
        /// The token is the raw response body. A blank body, a 401 and any other failing status
        /// each throw a different exception type, so callers can tell a rejected login
        /// (UnauthorizedAccessException) from other failures.
        /// </summary>
        public async Task<string> Authenticate(ICredentials credentials)
        {
            string? token = null;

            if (credentials == null)
                credentials = GetDefaultCredentials();

            Uri authUri = new Uri(serviceUrl + authPath);

            // PreAuthenticate lets the handler send credentials with later requests, and the
            // callback alone decides whether the server certificate is accepted.
            using (var handler = new HttpClientHandler() { Credentials = credentials, PreAuthenticate = true, ServerCertificateCustomValidationCallback = SslCertificateHelper.ValidateDownloaderServiceCertificate })
            using (var client = new HttpClient(handler))
            {
                HttpResponseMessage resp = await client.GetAsync(authUri);
                if (resp.IsSuccessStatusCode)
                {
                    token = await resp.Content.ReadAsStringAsync();
                    if (String.IsNullOrWhiteSpace(token))
                        throw new Exception("Invalid token response");
                }
                else if (resp.StatusCode == HttpStatusCode.Unauthorized)
                    throw new UnauthorizedAccessException(resp.ReasonPhrase);
                else
                    throw new HttpRequestException(resp.ReasonPhrase, null, resp.StatusCode);
            }
            return token;
        }

        /// <summary>
        /// Vault errors are swallowed here, so this method returns either the stored login or the
        /// current user's default network credentials rather than throwing.
        /// </summary>
        public ICredentials GetDefaultCredentials()
        {
            ICredentials? credentials = null;
            try
            {
                var cred = GetVaultCredential();
                if (cred != null)
                {
                    string? domain = null;
                    string username = cred.UserName;

                    if (username.Contains("\\"))
                    {
                        var userSplit = username.Split("\\");
                        domain = String.IsNullOrEmpty(userSplit[0]) ? null : userSplit[0];
                        username = userSplit[1];
                    }
                    credentials = new NetworkCredential(username, cred.Password, domain);
                }
            }
            catch (Exception)
            {
                //failed to retrieve from vault
            }

            if (credentials == null)
                credentials = CredentialCache.DefaultCredentials;

            return credentials;
        }


        /// <summary>
        /// Joins domain and user with a backslash so GetDefaultCredentials can split them again;
        /// without a domain only the bare user name is stored.
        /// </summary>
        public void SaveCredentials(NetworkCredential credentials)
        {
            string username = credentials.UserName;

            if (!String.IsNullOrEmpty(credentials.Domain))
            {
                username = credentials.Domain + "\\" + username;
            }
            SetVaultCredential(username, credentials.Password);
        }


        /// <summary>
        /// The existing entry is removed before the new one is added, so the vault doesn't keep the
        /// old password for this service. Failures are logged and rethrown to the caller.
        /// </summary>
        private void SetVaultCredential(string username, string password)
        {
            var vault = new PasswordVault();

            try
            {
                RemoveVaultCredential();

                var cred = new PasswordCredential(serviceUrl, username, password);
                vault.Add(cred);
            }
            catch (Exception ex)
            {
                logger!.Error("SetVaultCredential: failed to set credential for Service " + serviceUrl, ex);
                throw;
            }
        }

        /// <summary>
        /// Takes the first entry stored for the service URL and loads its password, which entries
        /// from FindAllByResource don't carry until RetrievePassword is called. The not-found
        /// HRESULT becomes null; other errors are logged and rethrown.
        /// </summary>
        private PasswordCredential? GetVaultCredential()
        {
            PasswordCredential? cred = null;
            var vault = new PasswordVault();

            try
            {
                var list = vault.FindAllByResource(serviceUrl);

                if (list.Count > 0)
                {
                    cred = list[0];
                    cred.RetrievePassword();
                }

                return cred;
            }
            catch (Exception ex)
            {
                // Element not found (HRESULT 0x80070490), whatever the display language
                if (ex.HResult == unchecked((int)0x80070490))
                    return null;
                else
                {
                    logger!.Error("GetVaultCredential: failed to get credential for Service " + serviceUrl, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Looks the entry up through GetVaultCredential, so a missing entry is a no-op rather than
        /// an error.
        /// </summary>
        private void RemoveVaultCredential()
        {
            var vault = new PasswordVault();

            try
            {
                var cred = GetVaultCredential();
                if (cred != null)
                    vault.Remove(cred);
            }
            catch (Exception ex)
            {
                logger!.Error("RemoveVaultCredential: failed to remove credential for Service " + serviceUrl, ex);
                throw;
            }
        }
    }
}
