/*
 * Runs the Salesforce OAuth2 login for a connection and gathers the org, user and token details
 * the app shows and stores. GetLoginUri builds the authorize URL and stores a code verifier in
 * this instance; the caller opens that URL, uses IsCallBackUri to spot the redirect, and passes
 * the redirect to ParseUrlQuery. A redirect carrying a code is exchanged for tokens using that
 * same verifier, so one instance must be used from GetLoginUri through ParseUrlQuery. After that
 * the refresh token is tested, and the org and user names are fetched with the access token.
 */
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using PelroLor.Downloader.ServiceDefinitions.Common;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace PelroLor.Downloader.App.Helpers
{
    /// <summary>
    /// Helper methods to perform OAuth2 authentication against Salesforce.com
    /// </summary>
    public class SalesforceOAuth2Helper
    {
        private const string LOGIN_URL = "https://login.salesforce.com";
        private const string API_VERSION = "v48.0";
        /// <summary>
        /// Format placeholders take the API version and then the org id; the query asks only for
        /// the Name field.
        /// </summary>
        private const string ORGNAME_API_PATH = "/services/data/{0}/sobjects/Organization/{1}?fields=Name";

        private ILogger? logger; 
        /// <summary>
        /// Filled by BuildOAuthUrl through a ref argument and sent again in PerformCodeExchange,
        /// tying one authorize request to its code exchange.
        /// </summary>
        private string? CodeVerifier = null;
        /// <summary>
        /// Callback URL from the local listener; it stays null when no listener was given, and then
        /// only the client's default callback is recognised.
        /// </summary>
        private string? ListenerCallbackUrl = null;

        public string? OrgId { get; private set; }
        public string? OrgName { get; private set; }
        public string? UserId { get; private set; }
        public string? UserName { get; private set; }
        public string? InstanceUrl { get; private set; }
        public string? AuthorizationCode { get; private set; }
        public string? AccessToken { get; private set; }
        public string? RefreshToken { get; private set; }
        public string? IssuedAt { get; private set; }
        public string? Signature { get; private set; }
        public string[]? Scopes { get; private set; }
        public string? AppId { get; set; } = null;
        /// <summary>
        /// Requests go to LOGIN_URL until an instance URL is known, either from the constructor or
        /// from the login response.
        /// </summary>
        private string BaseUrl => String.IsNullOrWhiteSpace(InstanceUrl) ? LOGIN_URL : InstanceUrl;

        private async Task<SysCredentialResponse> GetAppCredential()
        {
            var client = ((App)App.Current).GetServiceOrCreateInstance<ServiceClient>();

            //If AppId is null then we are authenticating a new connection, so use the generic SalesforceConnected credential
            return AppId == null ? await client.GetSysCredentialAsync("SYS_SFCONNECTED") : await client.GetAppCredentialAsync(AppId);
        }

        /// <summary>
        /// Passing instanceUrl makes the authorize URL and code exchange use that host instead of
        /// LOGIN_URL.
        /// </summary>
        public SalesforceOAuth2Helper(OAuth2CallbackListener? callbackListener, string? instanceUrl = null)
        {
            this.logger = ((App)App.Current).GetServiceOrCreateInstance<ILogger>();
            this.InstanceUrl = instanceUrl;
            if (callbackListener != null)
                ListenerCallbackUrl = callbackListener.GetCallbackUrl();
        }


        public async Task<Uri> GetLoginUri()
        {
            return new Uri(await BuildOAuthUrl());
        }

        /// <summary>
        /// Matches by prefix, so the listener URL with a query or fragment appended counts.
        /// </summary>
        public bool IsCallBackUri(Uri uri)
        {
           return (ListenerCallbackUrl != null && uri.ToString().StartsWith(ListenerCallbackUrl))
                || SalesforceAuthenticationClient.IsDefaultCallBackUri(uri);
        }


        /// <summary>
        /// Handles two response shapes: a fragment carries tokens directly, while a query carries a
        /// code to exchange. Keys are matched case-sensitively and unknown keys are ignored.
        /// TestRefreshToken must then succeed or the whole call fails, while the org and user name
        /// lookups only log their failures. Every exception is logged and rethrown.
        /// </summary>
        public async Task ParseUrlQuery(Uri responseUrl)
        {
            try
            {
                string? identityUrl = null;
                string query;
                // When both a fragment and a query are present, the fragment is used.
                if (!String.IsNullOrWhiteSpace(responseUrl.Fragment))
                {
                    //WebAgent success response with access_token etc.
                    query = responseUrl.Fragment.Replace("#", String.Empty);
                }
                else if (!String.IsNullOrWhiteSpace(responseUrl.Query))
                {
                    //Web Server OAuth2 flow returns 'code' to exchange for tokens
                    query = responseUrl.Query.Replace("?", String.Empty);
                }
                else
                {
                    throw new ArgumentNullException("Query");
                }
                var paramlist = query.Split('&');
                foreach (var param in paramlist)
                {
                    // A parameter with no '=' gets an empty value, so "state" gives key "state"
                    // and value "".
                    var paramPair = param.Split('=');
                    var paramKey = Uri.UnescapeDataString(paramPair[0]);
                    var paramValue = paramPair.Length > 1 ? Uri.UnescapeDataString(paramPair[1]) : "";

                    switch (paramKey)
                    {
                        case "id":
                            identityUrl = paramValue;
                            ParseIdentityUrl(identityUrl);
                            break;
                        case "instance_url":
                            InstanceUrl = paramValue;
                            break;
                        case "code":
                            AuthorizationCode = paramValue;
                            break;
                        case "access_token":
                            AccessToken = paramValue;
                            break;
                        case "refresh_token":
                            RefreshToken = paramValue;
                            break;
                    }
                }
                // In the code flow the exchange overwrites the tokens and InstanceUrl, and its
                // identity URL replaces any id read from the query.
                if (!String.IsNullOrWhiteSpace(AuthorizationCode))
                {
                    //Response contained 'code' so perform exchange for access_token and refresh_token
                    identityUrl = await PerformCodeExchange();
                }
                //Verify the refresh_token works
                await TestRefreshToken();
                //Fetch the organization name for display
                OrgName = await GetOrgName();
                //Fetch the user name for display
                if (!String.IsNullOrEmpty(identityUrl))
                    UserName = await GetUserName(identityUrl);
            }
            catch (Exception ex)
            {
                logger!.Error(ex, "SalesforceOAuth2Helper: Failed to parse Salesforce authentication response.");
                throw;
            }
        }

        /// <summary>
        /// Needs AuthorizationCode from ParseUrlQuery and CodeVerifier from BuildOAuthUrl on this
        /// same instance. Uses BaseUrl, so the exchange goes to a known instance URL, or else to
        /// the login host. The returned identity URL sets OrgId and UserId and is handed back for
        /// the user name lookup.
        /// </summary>
        private async Task<string?> PerformCodeExchange()
        {
            if (String.IsNullOrWhiteSpace(AuthorizationCode))
                throw new ArgumentNullException("AuthorizationCode");

            var cred = await GetAppCredential();

            SalesforceAuthenticationClient auth = new SalesforceAuthenticationClient(BaseUrl, ListenerCallbackUrl!, 
               cred.Username, cred.Secret);

            await auth.PerformCodeExchange(AuthorizationCode, CodeVerifier);

            AccessToken = auth.AccessToken;
            RefreshToken = auth.RefreshToken;
            InstanceUrl = auth.InstanceUrl;

            ParseIdentityUrl(auth.UserId);

            return auth.UserId;
        }

        /// <summary>
        /// Refreshes once against the instance URL to prove the refresh token works. The new access
        /// token is kept, and the refresh token is replaced only when the server sends a new one.
        /// </summary>
        private async Task TestRefreshToken()
        {
            if (String.IsNullOrWhiteSpace(RefreshToken))
                throw new ArgumentNullException("RefreshToken");
            if (String.IsNullOrWhiteSpace(InstanceUrl))
                throw new ArgumentNullException("InstanceUrl");

            var cred = await GetAppCredential();

            SalesforceAuthenticationClient auth = new SalesforceAuthenticationClient(InstanceUrl, ListenerCallbackUrl!, 
                cred.Username, cred.Secret);
            
            await auth.TokenRefreshAsync(RefreshToken);

            AccessToken = auth.AccessToken;
            if (!String.IsNullOrWhiteSpace(auth.RefreshToken))
                RefreshToken = auth.RefreshToken;
        }

        /// <summary>
        /// Builds the URL without the app secret, and the call fills CodeVerifier by ref for the
        /// later exchange.
        /// </summary>
        private async Task<string> BuildOAuthUrl()
        {
            var cred = await GetAppCredential(); 

            var salesforceAuthClient = new SalesforceAuthenticationClient(BaseUrl, ListenerCallbackUrl!,
                cred.Username, null);
              
            
            return  salesforceAuthClient.GetAuthorizeUrl(true,  ref CodeVerifier, Constants.SF_OAUTH_DISPLAY_TOUCH);
         
        }


        /// <summary>
        /// Takes the text after the last "/id/": ".../id/ORG1/USER1" gives OrgId "ORG1" and UserId
        /// "USER1", and any further segment is ignored. Errors from a URL with too few segments are
        /// rewrapped as an ArgumentException naming the URL.
        /// </summary>
        private void ParseIdentityUrl(string identityUrl)
        {
            try
            {
                //parse OrgId and UserId from URL https://login.salesforce.com/id/{orgId}/{userId}
                identityUrl = identityUrl.Substring(identityUrl.LastIndexOf("/id/") + 4);
                var urlSplit = identityUrl.Split("/");

                OrgId = urlSplit[0];
                UserId = urlSplit[1];
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid IdentityUrl " + identityUrl, "identityUrl", ex);
            }
        }

        /// <summary>
        /// A failed request or parse is logged, and the name falls back to "Salesforce " followed
        /// by the org id.
        /// </summary>
        private async Task<string?> GetOrgName()
        {
            string orgName = "Salesforce " + OrgId;
            try
            {
                string jsonStr = await GetHttpRawJson(InstanceUrl + String.Format(ORGNAME_API_PATH, API_VERSION, OrgId));
                SalesforceOrgName? orgInfo = JsonConvert.DeserializeObject<SalesforceOrgName>(jsonStr);
                orgName = orgInfo!.Name!;
            }
            catch (Exception ex)
            {
                logger!.Error(ex, "Failed to retrieve Org name via API for " + OrgId + ".");
            }
            return orgName;
        }

        /// <summary>
        /// Reads the username field from the identity URL's JSON; any failure is logged and gives
        /// null.
        /// </summary>
        private async Task<string?> GetUserName(string identityUrl)
        {
            string? userName = null;
            try
            {
                string jsonStr = await GetHttpRawJson(identityUrl);
                SalesforceUserIdentity? userIdentity = JsonConvert.DeserializeObject<SalesforceUserIdentity>(jsonStr);
                userName = userIdentity!.username;
            }
            catch (Exception ex)
            {
                logger!.Error(ex, "Failed to retrieve user name via API from " + identityUrl + ".");
            }
            return userName;
        }

        /// <summary>
        /// Sends the current AccessToken as a bearer header, so it only works after the tokens are
        /// set. A failing status throws with the numeric code and the reason.
        /// </summary>
        private async Task<string> GetHttpRawJson(string url)
        {
            string? jsonResponse = null;
            Uri requestUri = new Uri(url);
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            request.Headers.Add("Authorization", "Bearer " + AccessToken);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using (var httpClient = new HttpClient())
            {
                var resp = await httpClient.SendAsync(request);
                if (resp.IsSuccessStatusCode)
                    jsonResponse = await resp.Content.ReadAsStringAsync();
                else
                    throw new HttpRequestException($"Request failed - {(int)resp.StatusCode} {resp.ReasonPhrase}");
            }
            return jsonResponse;
        }

        //private class used for parsing JSON responses
        private class SalesforceOrgName
        {
            /// <summary>
            /// Receives the Name field of the Organization record requested through
            /// ORGNAME_API_PATH.
            /// </summary>
            public string? Name { get; set; }
        }

        private class SalesforceUserIdentity
        {
            /// <summary>
            /// Lower-case name mirrors the username field of the identity response.
            /// </summary>
            public string? username { get; set; }
        }
    }

}
