using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PelroLor.Downloader.ServiceDefinitions.Common;

/// <summary>
/// Salesforce OAuth2 against the login or instance URL it is given: the authorize URL of the web
/// server flow (with PKCE), the exchange of its code for tokens, and the refresh-token grant.
/// </summary>
public class SalesforceAuthenticationClient
{
    private const string AUTHORIZE_PATH = "/services/oauth2/authorize";
    private const string TOKEN_PATH = "/services/oauth2/token";
    /// <summary>
    /// Salesforce's own callback page, used when no callback URL is given.
    /// </summary>
    private const string DEFAULT_CALLBACK_PATH = "/services/oauth2/success";

    private static readonly HttpClient httpClient = new HttpClient();

    private readonly string baseUrl;
    private readonly string callbackUrl;
    private readonly string clientId;
    private readonly string clientSecret;

    public string AccessToken { get; private set; }

    public string RefreshToken { get; private set; }

    public string InstanceUrl { get; private set; }

    /// <summary>
    /// The identity URL of the signed-in user (the token response's "id"), which ends with
    /// /id/{orgId}/{userId}.
    /// </summary>
    public string UserId { get; private set; }

    /// <param name="baseUrl">Login or instance URL, e.g. https://login.salesforce.com</param>
    /// <param name="callbackUrl">Redirect URL registered with the connected app; null for Salesforce's default page.</param>
    /// <param name="clientId">Connected app's consumer key.</param>
    /// <param name="clientSecret">Connected app's consumer secret; null when the request needs none.</param>
    public SalesforceAuthenticationClient(string baseUrl, string callbackUrl, string clientId, string clientSecret)
    {
        this.baseUrl = baseUrl.TrimEnd('/');
        this.callbackUrl = string.IsNullOrWhiteSpace(callbackUrl) ? this.baseUrl + DEFAULT_CALLBACK_PATH : callbackUrl;
        this.clientId = clientId;
        this.clientSecret = clientSecret;
    }

    /// <summary>
    /// True when the URI is Salesforce's default callback page, which a browser reaches after
    /// sign-in when no callback URL of our own is registered.
    /// </summary>
    public static bool IsDefaultCallBackUri(Uri uri)
    {
        return uri.AbsolutePath.Equals(DEFAULT_CALLBACK_PATH, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds the URL of the authorize page that answers with a code.
    /// </summary>
    /// <param name="usePkce">Adds a code challenge; codeVerifier receives a new verifier that PerformCodeExchange must send.</param>
    /// <param name="codeVerifier">Receives the code verifier when usePkce is set.</param>
    /// <param name="display">Salesforce display value (page, popup, touch, mobile); null to leave it out.</param>
    public string GetAuthorizeUrl(bool usePkce, ref string codeVerifier, string display)
    {
        var query = new List<string>
        {
            "response_type=code",
            "client_id=" + Uri.EscapeDataString(clientId),
            "redirect_uri=" + Uri.EscapeDataString(callbackUrl)
        };

        if (usePkce)
        {
            codeVerifier = Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
            query.Add("code_challenge=" + Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier))));
            query.Add("code_challenge_method=S256");
        }

        if (!string.IsNullOrWhiteSpace(display))
        {
            query.Add("display=" + Uri.EscapeDataString(display));
        }

        return baseUrl + AUTHORIZE_PATH + "?" + string.Join("&", query);
    }

    /// <summary>
    /// Exchanges the code from the authorize page's redirect for the access and refresh tokens.
    /// </summary>
    /// <exception cref="AuthenticationException">The token endpoint refused the code.</exception>
    public async Task PerformCodeExchange(string code, string codeVerifier)
    {
        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["redirect_uri"] = callbackUrl
        };
        if (!string.IsNullOrEmpty(codeVerifier))
        {
            form["code_verifier"] = codeVerifier;
        }

        await RequestTokenAsync(form);
    }

    /// <summary>
    /// Gets a new access token for the refresh token. RefreshToken holds the one Salesforce
    /// returns when it rotates it, otherwise the one given.
    /// </summary>
    /// <exception cref="AuthenticationException">The token endpoint refused the refresh token.</exception>
    public async Task TokenRefreshAsync(string refreshToken)
    {
        RefreshToken = refreshToken;

        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = refreshToken
        };

        await RequestTokenAsync(form);
    }

    /// <summary>
    /// Posts the grant to the token endpoint with the client credentials and keeps the tokens of
    /// the JSON answer; a value the answer leaves out keeps its current value.
    /// </summary>
    private async Task RequestTokenAsync(Dictionary<string, string> form)
    {
        form["client_id"] = clientId;
        if (!string.IsNullOrEmpty(clientSecret))
        {
            form["client_secret"] = clientSecret;
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + TOKEN_PATH) { Content = new FormUrlEncodedContent(form) };
        request.Headers.AddDownloaderUserAgent();

        using var response = await httpClient.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();

        JsonElement json;
        try
        {
            json = JsonDocument.Parse(body).RootElement;
        }
        catch (JsonException)
        {
            throw new HttpRequestException($"Salesforce token request failed - {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }

        if (!response.IsSuccessStatusCode || json.ValueKind != JsonValueKind.Object || json.TryGetProperty("error", out _))
        {
            var error = GetString(json, "error") ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
            var description = GetString(json, "error_description");
            throw new AuthenticationException($"Salesforce token request failed: {error}" + (description == null ? "" : $" - {description}"));
        }

        AccessToken = GetString(json, "access_token") ?? AccessToken;
        RefreshToken = GetString(json, "refresh_token") ?? RefreshToken;
        InstanceUrl = GetString(json, "instance_url") ?? InstanceUrl;
        UserId = GetString(json, "id") ?? UserId;
    }

    private static string GetString(JsonElement json, string name)
    {
        return json.ValueKind == JsonValueKind.Object && json.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }

    private static string Base64UrlEncode(byte[] data)
    {
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
