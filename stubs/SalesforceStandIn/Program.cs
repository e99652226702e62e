// Stand-in for a Salesforce org, as the Salesforce data-export provider and the Salesforce OAuth2
// client use it:
// - /services/oauth2/authorize and /services/oauth2/token: the authorization-code grant (with PKCE)
//   and the refresh-token grant; it checks the client id and secret and the code or refresh token,
//   issues new access tokens and, when RotateRefreshToken is set, a new refresh token on each refresh
//   (otherwise a refresh answers without a refresh token, as Salesforce does).
// - /servlet/servlet.OrgExport: the data-export list (one export file URL a line) and, with a
//   fileName parameter, that file. Both need a "sid" cookie holding a current access token; without
//   one the org's login redirect page answers.
// Its data: the files in ExportFolder, and ClientId, ClientSecret and RefreshToken, read from
// SalesforceStandIn.json beside it or from the command line (--ClientSecret=...).
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;

const string EXPORT_PATH = "/servlet/servlet.OrgExport";
const string LOGIN_REDIRECT = "<html><head><script>\nfunction redirectOnLoad() { window.location.replace('/?ec=302&startURL=' + encodeURIComponent(location.pathname + location.search)); }\nredirectOnLoad();\n</script></head><body></body></html>";

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Configuration.AddJsonFile("SalesforceStandIn.json", optional: true).AddCommandLine(args);
var config = builder.Configuration;
var app = builder.Build();

var clientId = config["ClientId"];
var clientSecret = config["ClientSecret"];
var rotate = config.GetValue("RotateRefreshToken", false);
var tokenLifetime = TimeSpan.FromSeconds(config.GetValue("AccessTokenSeconds", 7200));
var orgId = config["OrgId"];
var userId = config["UserId"];
var exportFolder = Directory.CreateDirectory(Path.GetFullPath(config["ExportFolder"] ?? "exports", Environment.CurrentDirectory)).FullName;

// Current refresh tokens, access tokens with their expiry, and authorization codes not yet used.
var refreshTokens = new ConcurrentDictionary<string, bool>();
var accessTokens = new ConcurrentDictionary<string, DateTime>();
var codes = new ConcurrentDictionary<string, (string RedirectUri, string Challenge, DateTime Expires)>();
if (!string.IsNullOrEmpty(config["RefreshToken"]))
    refreshTokens[config["RefreshToken"]] = true;

string NewToken() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

// An export's id changes when its file is replaced, as a new weekly export gets a new id.
string FileId(string path) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFileName(path) + File.GetLastWriteTimeUtc(path).Ticks)))[..18];

IResult Error(string error, string description)
{
    app.Logger.LogInformation("Token request refused: {Error}.", error);
    return Results.Json(new { error, error_description = description }, statusCode: StatusCodes.Status400BadRequest);
}

IResult Token(HttpRequest request, string refreshToken)
{
    var baseUrl = $"{request.Scheme}://{request.Host}";
    var accessToken = $"{orgId}!{NewToken()}";
    accessTokens[accessToken] = DateTime.UtcNow + tokenLifetime;
    var answer = new Dictionary<string, string>
    {
        ["access_token"] = accessToken,
        ["instance_url"] = baseUrl,
        ["id"] = $"{baseUrl}/id/{orgId}/{userId}",
        ["token_type"] = "Bearer",
        ["issued_at"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()
    };
    if (refreshToken != null)
        answer["refresh_token"] = refreshToken;
    return Results.Json(answer);
}

// Stands for a user who is signed in and allows the app: the code goes straight to redirect_uri.
app.MapGet("/services/oauth2/authorize", (HttpRequest request) =>
{
    string redirectUri = request.Query["redirect_uri"];
    if (request.Query["client_id"] != clientId || request.Query["response_type"] != "code" || string.IsNullOrEmpty(redirectUri))
        return Results.BadRequest("invalid client_id, response_type or redirect_uri");
    var code = NewToken();
    codes[code] = (redirectUri, request.Query["code_challenge"], DateTime.UtcNow.AddMinutes(15));
    return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, new Dictionary<string, string> { ["code"] = code, ["state"] = request.Query["state"] }));
});

app.MapPost("/services/oauth2/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
        return Error("invalid_client", "invalid client credentials");
    switch (form["grant_type"].ToString())
    {
        case "refresh_token":
            string refreshToken = form["refresh_token"];
            if (string.IsNullOrEmpty(refreshToken) || !(rotate ? refreshTokens.TryRemove(refreshToken, out _) : refreshTokens.ContainsKey(refreshToken)))
                return Error("invalid_grant", "expired access/refresh token");
            // Like Salesforce, the answer holds a refresh token only when it is a new one.
            if (!rotate)
                return Token(request, null);
            refreshTokens[refreshToken = NewToken()] = true;
            return Token(request, refreshToken);
        case "authorization_code":
            // The code is used up by this request; a PKCE code needs the verifier that hashes to its challenge.
            if (!codes.TryRemove(form["code"].ToString(), out var grant) || grant.Expires < DateTime.UtcNow || grant.RedirectUri != form["redirect_uri"]
                || (!string.IsNullOrEmpty(grant.Challenge) && grant.Challenge != Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())))))
                return Error("invalid_grant", "invalid authorization code");
            var newRefreshToken = NewToken();
            refreshTokens[newRefreshToken] = true;
            return Token(request, newRefreshToken);
        default:
            return Error("unsupported_grant_type", "grant type not supported");
    }
});

app.MapGet(EXPORT_PATH, (HttpRequest request) =>
{
    var sid = request.Cookies["sid"];
    if (sid == null || !accessTokens.TryGetValue(sid, out var expires) || expires < DateTime.UtcNow)
        return Results.Content(LOGIN_REDIRECT, "text/html");
    string fileName = request.Query["fileName"];
    if (fileName == null)
        return Results.Text(string.Join("\n", Directory.EnumerateFiles(exportFolder).Order()
            .Select(f => $"{EXPORT_PATH}?fileName={Uri.EscapeDataString(Path.GetFileName(f))}&id={FileId(f)}")) + "\n", "text/plain");
    var path = Path.Combine(exportFolder, Path.GetFileName(fileName));
    if (!File.Exists(path) || request.Query["id"] != FileId(path))
        return Results.NotFound();
    return Results.File(path, "application/octet-stream", Path.GetFileName(path));
});

app.Run();
