/*
 * Issues and validates HMAC-SHA256 signed JWTs with a 32-byte key drawn at random when the
 * validator is constructed, so tokens validate only against the same instance that issued them.
 * IssueToken turns the claims of an already authenticated request into a token and writes it to
 * the response body. GetValidationParameters supplies the parameters that ValidateToken passes on
 * to the JWT handler, which check signature and lifetime but not issuer, audience or actor.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;

namespace PelroLor.Downloader.Service.Authentication
{
    public class AuthenticationValidator : ISecurityTokenValidator
    {
        public const string Issuer = "DownloaderService";
        public const string Audience = "DownloaderApp";

        private readonly SymmetricSecurityKey securityKey;
        private readonly JwtSecurityTokenHandler tokenHandler;

        public bool CanValidateToken { get; } = true;
        public int MaximumTokenSizeInBytes { get; set; } = Int32.MaxValue;

        public AuthenticationValidator()
        {
            // The key exists only in memory, so tokens issued before a new instance was created
            // fail signature validation against it.
            byte[] key = RandomNumberGenerator.GetBytes(32);
            securityKey = new SymmetricSecurityKey(key);
            tokenHandler = new JwtSecurityTokenHandler();
        }

        public bool CanReadToken(string securityToken)
        {
            return true;
        }

        /// <summary>
        /// Validation goes to the JWT handler with the caller's parameters, normally those from
        /// GetValidationParameters; the handler throws on a bad token rather than returning null.
        /// </summary>
        public ClaimsPrincipal ValidateToken(string securityToken, TokenValidationParameters validationParameters, out SecurityToken validatedToken)
        {
            return tokenHandler.ValidateToken(securityToken, validationParameters, out validatedToken);
        }

        public TokenValidationParameters GetValidationParameters()
        {
            return new TokenValidationParameters()
            {
                IssuerSigningKey = securityKey,
                ValidateLifetime = true,
                ValidateAudience = false,
                ValidateIssuer = false,
                ValidateActor = false,
            };
        }

        /// <summary>
        /// Requires an authenticated user, and the token copies all of that user's claims and
        /// expires 365 days after issue. Errors while building or writing the token become a 401
        /// with the message in the body, while the unauthenticated case throws instead.
        /// </summary>
        public async Task IssueToken(HttpContext context)
        {
            if (!context.User.Identity.IsAuthenticated)
            {
                throw new UnauthorizedAccessException("AuthenticationValidator.IssueToken: user is not authenticated!");
            }

            try
            {
                var signingCredentials = new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256);
                var jwt = new JwtSecurityToken(issuer: Issuer,
                               audience: Audience,
                               claims: context.User.Claims,
                               expires: DateTime.Now.AddDays(365),
                               notBefore: null,
                               signingCredentials: signingCredentials);


                var token = tokenHandler.WriteToken(jwt);
                await context.Response.WriteAsync(token);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync($"Login request for {context.User.Identity.Name} failed: {ex.Message}.");
            }
        }
    }
}
