/*
 * Builds Stripe purchase and customer-portal links, and looks up the license key stored on a
 * customer's active subscription through the Stripe REST API. Every API call goes through
 * GetHttpClient, which fetches the API credential from the service client on first use and keeps
 * it for the lifetime of the instance. Portal session URLs are cached per customer id for a fixed
 * number of minutes. GetLicenseKeyAsync polls the subscriptions endpoint a few times while no key
 * is found, and the nested classes map the JSON replies that the methods deserialize.
 */
using PelroLor.Downloader.ServiceDefinitions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace PelroLor.Downloader.App.Services
{
    public class PaymentService
    {
        private const string PRODUCTCODE_STANDARD = "PAYMENT_LINK_STANDARD_PLACEHOLDER";
        private const string PRODUCTCODE_ENTERPRISE = "PAYMENT_LINK_ENTERPRISE_PLACEHOLDER";
        private const string PURCHASE_URL = "https://buy.stripe.com/{0}";
        private const string API_BASEURL = "https://api.stripe.com/v1/";
        /// <summary>
        /// This is the pause between subscription lookups, in milliseconds; with five attempts
        /// there are at most four waits, 20 seconds in all.
        /// </summary>
        private const int SUBSCRIPTION_RETRY_DELAY = 5000;
        private const int SUBSCRIPTION_ATTEMPTS = 5;
        /// <summary>
        /// This is the key inside the license_keys metadata JSON; the first entry under it is
        /// returned as the license key.
        /// </summary>
        private const string LICENSE_PRODUCT_CODE = "fitdl";
        /// <summary>
        /// This is the number of minutes a cached portal URL is reused before a new session is
        /// requested.
        /// </summary>
        private const int PORTAL_SESSION_LIFETIME = 58;
        
        private Serilog.ILogger logger;
        private ServiceClient serviceClient;
        private SysCredentialResponse paymentCredential;
        /// <summary>
        /// Maps each customer id to its portal URL and the local time the URL was stored.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, DateTime>> portalSessionCache = new();

        public PaymentService(Serilog.ILogger logger,
                              ServiceClient serviceClient)
        {
            this.logger = logger;
            this.serviceClient = serviceClient;
        }

        /// <summary>
        /// Maps the license type to its payment link code and formats that code into the checkout
        /// URL.
        /// </summary>
        public string GetPaymentLink(LicenseType licenseType)
        {
            string productCode;

            switch (licenseType)
            {
                case LicenseType.Standard:
                    productCode = PRODUCTCODE_STANDARD;
                    break;
                case LicenseType.Enterprise:
                    productCode = PRODUCTCODE_ENTERPRISE;
                    break;
                default:
                    // None, and any value not listed, throws.
                    throw new NotSupportedException($"License type '{licenseType.ToString()}' is not supported.");
            }

            return string.Format(PURCHASE_URL, productCode);
        }

        public async Task<string> GetPortalLinkAsync(string customerId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException("Customer id is required", nameof(customerId));
            }

            if (portalSessionCache.ContainsKey(customerId))
            {
                // An entry is stale once it was stored more than 58 minutes ago. For example, an
                // entry stored at minute 0 and checked at minute 59 gives a cutoff of minute 1, so
                // it is removed and a new session is requested.
                if (portalSessionCache[customerId].Value < DateTime.Now.AddMinutes(PORTAL_SESSION_LIFETIME * -1))
                {
                    portalSessionCache.Remove(customerId);
                }
                else
                {
                    var url = portalSessionCache[customerId].Key;

                    return url;
                }
            }

            var query = HttpUtility.ParseQueryString(string.Empty);
            query["customer"] = customerId;

            using var client = await GetHttpClient();

            // The customer id is passed as a query parameter, and the POST has no body.
            var response = await client.PostAsync($"billing_portal/sessions?{query.ToString()}", null);
            
            if (!response.IsSuccessStatusCode)
            {
                var ex = new HttpRequestException($"Request failed: {response.ReasonPhrase}", null, response.StatusCode);
                logger.Error(ex, $"Failed to get customer portal session");

                throw ex;
            }

            var sessionResponse = JsonConvert.DeserializeObject<PortalSessionResponse>(await response.Content.ReadAsStringAsync());
            // Only non-blank URLs are cached, so a reply without a URL returns null and leaves
            // nothing in the cache.
            if (!string.IsNullOrWhiteSpace(sessionResponse?.url))
            {
                portalSessionCache[customerId] = new KeyValuePair<string, DateTime>(sessionResponse.url, DateTime.Now);
            }

            return sessionResponse?.url;
        }

        public async Task<string> GetLicenseKeyAsync(PaymentResponse response)
        {
            if (string.IsNullOrWhiteSpace(response.customer?.id))
            {
                throw new ArgumentException("Customer id missing from payment response", nameof(response));
            }

            var apiQuery = HttpUtility.ParseQueryString(string.Empty);
            apiQuery["status"] = "active";
            apiQuery["customer"] = response.customer.id;

            // Only subscriptions created at or after the payment intent count; without an intent,
            // the window opens 25 hours before now. For example, an intent created at 1000 gives
            // created[gte]=970.
            var createdFromTimestamp = response.payment_intent?.created ?? DateTimeOffset.UtcNow.AddHours(-25).ToUnixTimeSeconds();
            createdFromTimestamp -= 30; // 30 second allowance for retrieving license key
            apiQuery["created[gte]"] = createdFromTimestamp.ToString();

            using var client = await GetHttpClient();
            string licenseKey = null;
            var getSubscriptionAttempt = 0;

            logger.Debug($"Retrieving payment subscription for customer id {response.customer.id}.");
            // The loop makes at most five lookups and stops at the first non-blank key; otherwise
            // it returns whatever the last lookup gave.
            do
            {
                if (getSubscriptionAttempt > 0)
                {
                    logger.Debug($"License key not found, retrying subscription request in {SUBSCRIPTION_RETRY_DELAY / 1000} seconds.");
                    await Task.Delay(SUBSCRIPTION_RETRY_DELAY);
                }

                licenseKey = await RetrieveLicenseKey(client, apiQuery);
                getSubscriptionAttempt++;

            } while (string.IsNullOrWhiteSpace(licenseKey) && getSubscriptionAttempt < SUBSCRIPTION_ATTEMPTS);

            logger.Information($"Subscription license key {(licenseKey == null ? $"NOT found" : $"found")}.");
            return licenseKey;
        }

        /// <summary>
        /// A non-success status throws here, which ends the retry loop in GetLicenseKeyAsync rather
        /// than retrying.
        /// </summary>
        private async Task<string> RetrieveLicenseKey(HttpClient client, NameValueCollection apiQuery)
        {
            var response = await client.GetAsync($"subscriptions?{apiQuery.ToString()}");

            if (!response.IsSuccessStatusCode)
            {
                var ex = new HttpRequestException($"Request failed: {response.ReasonPhrase}", null, response.StatusCode);
                logger.Error(ex, $"Failed to get payment subscription");

                throw ex;
            }

            var subscription = JsonConvert.DeserializeObject<SubscriptionResponse>(await response.Content.ReadAsStringAsync());
            // When several active subscriptions match, the newest by creation time supplies the
            // key; an empty list yields null.
            var latestItem = subscription.data.OrderByDescending(s => s.created).FirstOrDefault();

            return latestItem?.metadata?.GetLicenseKey();
        }

        private async Task<HttpClient> GetHttpClient()
        {
            if (paymentCredential == null)
            {
                // The credential is fetched once and reused, so later calls skip the service
                // client.
                paymentCredential = await serviceClient.GetSysCredentialAsync("SYS_STRIPE");
            }

            // A new client is created on every call, and callers dispose it with using.
            var client = new HttpClient();
            client.BaseAddress = new Uri(API_BASEURL);

            // Stripe basic auth uses the credential's Secret as the user name with an empty
            // password, hence the trailing colon.
            var authValue = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{paymentCredential.Secret}:"));
            client.DefaultRequestHeaders.Add("Authorization", authValue);

            return client;
        }

        public enum LicenseType
        {
            None = 0,
            Standard = 1,
            Enterprise = 2
        }

        public class PaymentResponseCustomer
        {
            public string id { get; set; }
            public string email { get; set; }

            public override string ToString()
            {
                return $"id: {id ?? "NULL"}, email: {email ?? "NULL"}";
            }
        }

        public class PaymentResponseIntent
        {
            public long created { get; set; }

            public override string ToString()
            {
                return $"created: {created}";
            }
        }

        public class PaymentResponse
        {
            public PaymentResponseCustomer customer { get; set; }
            public PaymentResponseIntent payment_intent { get; set; }

            public override string ToString()
            {
                return $"customer: {{{customer}}}, payment_intent: {{{payment_intent}}}";
            }
        }

        public class SubscriptionResponseMetadata
        {
            public string license_keys { get; set; }

            public string GetLicenseKey()
            {
                string result = null;

                if (!string.IsNullOrWhiteSpace(license_keys))
                {
                    // Backslash-escaped quotes are unescaped before the value is parsed as a map
                    // from product code to a list of keys. For example, {"fitdl":["A","B"]} yields
                    // "A", and a map with no fitdl entry yields null.
                    var license_keys_admin = license_keys.Replace("\\\"", "\"");
                    var license_keys_dict = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(license_keys_admin);

                    if (license_keys_dict.ContainsKey(LICENSE_PRODUCT_CODE))
                    {
                        result = license_keys_dict[LICENSE_PRODUCT_CODE].FirstOrDefault();
                    }
                }

                return result;
            }
        }

        public class SubscriptionResponseItem
        {
            public string id { get; set; }
            public long created { get; set; }
            public SubscriptionResponseMetadata metadata { get; set; }
        }

        public class SubscriptionResponse
        {
            public List<SubscriptionResponseItem> data { get; set; }
        }

        public class PortalSessionResponse
        {
            public string url { get; set; }
        }
    }
}
