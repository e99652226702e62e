using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelroLor.Downloader.Data.Models;
using PelroLor.Downloader.Service.ConnectionProviders;
using PelroLor.Downloader.Service.ConnectionServices;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PelroLor.Downloader.Service.Authentication
{
    /// <summary>
    /// Keeps credentials in the database. A secret is stored only in Credential.EncryptedSecret,
    /// protected with the service's Data Protection keys, and is decrypted into Secret on read.
    /// </summary>
    public class DbCredentialStore : ICredentialStore
    {
        private const string PROTECTOR_PURPOSE = "PelroLor.Downloader.Service.Credentials";

        private readonly ILogger<DbCredentialStore> logger;
        private readonly IDataService repository;
        private readonly IDataProtector protector;

        public DbCredentialStore(ILogger<DbCredentialStore> logger, IDataService repository, IDataProtectionProvider protectionProvider)
        {
            this.logger = logger;
            this.repository = repository;
            protector = protectionProvider.CreateProtector(PROTECTOR_PURPOSE);
        }

        public async Task<Credential> GetCredential(string id)
        {
            var credential = await repository.GetCredentialAsync(id);
            if (credential != null)
            {
                credential.Secret = protector.Unprotect(credential.EncryptedSecret);
            }

            return credential;
        }

        public async Task<bool> SetCredential(string id, string username, string secret, string label = null)
        {
            var credential = new Credential
            {
                Id = id,
                Username = username,
                EncryptedSecret = protector.Protect(secret ?? string.Empty),
                LastUpdated = DateTime.Now,
                UserLabel = label
            };

            return await repository.SaveCredentialAsync(credential);
        }

        public async Task<bool> RemoveCredential(string id)
        {
            return await repository.DeleteCredentialAsync(id);
        }

        /// <summary>
        /// App credentials are the ones that carry a label, so no other credential is read here.
        /// </summary>
        public async Task<Credential> GetAppCredential(string appId)
        {
            var credential = await GetCredential(appId);
            return string.IsNullOrEmpty(credential?.UserLabel) ? null : credential;
        }

        /// <summary>
        /// The label defaults to the id, which keeps the credential in the App list.
        /// </summary>
        public async Task<bool> SetAppCredential(string appId, string username, string secret, string label)
        {
            if (string.IsNullOrEmpty(username))
            {
                return await RemoveCredential(appId);
            }

            return await SetCredential(appId, username, secret, string.IsNullOrWhiteSpace(label) ? appId : label);
        }

        public async Task StoreSystemCredentials(string systemCredentials)
        {
            var credentials = JsonConvert.DeserializeObject<List<Credential>>(systemCredentials);
            foreach (var credential in credentials)
            {
                if (!await SetCredential(credential.Id, credential.Username, credential.Secret))
                {
                    logger.LogError($"{nameof(StoreSystemCredentials)}: failed to store system credential {credential.Id}.");
                }
            }
        }

        /// <summary>
        /// Clients may read only the Salesforce connected app and the payment credentials.
        /// </summary>
        public bool IsClientAllowedSysCredential(string id)
        {
            return id == SalesforceDataExport.CREDENTIAL_ID || id == LicenseService.CREDENTIAL_ID_PAYMENT;
        }
    }
}
