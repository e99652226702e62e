// Stand-in for the LicenseSpring licensing SDK's licence manager and its settings. It stands for a
// licence server that refuses every licence: there is never a current licence and every activation
// fails, so nothing passes a licence check.
using System;

namespace LicenseSpring
{
    /// <summary>
    /// Options beside the API settings; only the licence file location is used.
    /// </summary>
    public class ExtendedOptions
    {
        public string LicenseFilePath { get; set; }
    }

    /// <summary>
    /// API key, shared key and product the manager works for.
    /// </summary>
    public class Configuration
    {
        public string ApiKey { get; }
        public string SharedKey { get; }
        public string ProductCode { get; }
        public string AppName { get; }
        public string AppVersion { get; }
        public ExtendedOptions Options { get; }

        public Configuration(string apiKey, string sharedKey, string productCode, string appName, string appVersion, ExtendedOptions options)
        {
            ApiKey = apiKey;
            SharedKey = sharedKey;
            ProductCode = productCode;
            AppName = appName;
            AppVersion = appVersion;
            Options = options;
        }
    }

    /// <summary>
    /// Identifies a licence by its key.
    /// </summary>
    public class LicenseID
    {
        public string Key { get; }

        private LicenseID(string key)
        {
            Key = key;
        }

        public static LicenseID FromKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new LicenseSpringException("License key is empty.");
            return new LicenseID(key);
        }
    }

    /// <summary>
    /// Thrown when the licence server refuses a request.
    /// </summary>
    public class LicenseSpringException : Exception
    {
        public LicenseSpringException(string message) : base(message)
        {
        }
    }

    public interface ILicenseManager
    {
        void Initialize(Configuration configuration);
        ILicense CurrentLicense();
        ILicense ActivateLicense(LicenseID licenseId);
    }

    /// <summary>
    /// The shared licence manager. The server it stands for knows no licence for this product.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private static readonly LicenseManager instance = new LicenseManager();
        private Configuration configuration;

        private LicenseManager()
        {
        }

        public static LicenseManager GetInstance()
        {
            return instance;
        }

        public void Initialize(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// No licence is ever stored or granted, so there is none to return.
        /// </summary>
        public ILicense CurrentLicense()
        {
            CheckInitialized();
            return null;
        }

        /// <summary>
        /// Always fails: the licence server refuses the key.
        /// </summary>
        public ILicense ActivateLicense(LicenseID licenseId)
        {
            CheckInitialized();
            if (licenseId == null)
                throw new ArgumentNullException(nameof(licenseId));
            throw new LicenseSpringException($"License activation refused for product {configuration.ProductCode}: the license key is not valid.");
        }

        private void CheckInitialized()
        {
            if (configuration == null)
                throw new LicenseSpringException("License manager is not initialized.");
        }
    }
}
