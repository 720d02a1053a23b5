// Stand-in for the Auth0 authentication API (a sign-in service): signs in the users the host registers and hands out their tokens and claims.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Auth0.AuthenticationApi.Models;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Auth0.AuthenticationApi
{
    public class AuthenticationApiClient
    {
        private static readonly ConcurrentDictionary<string, (string password, UserInfo info)> s_Users = new ConcurrentDictionary<string, (string, UserInfo)>();
        private static readonly ConcurrentDictionary<string, UserInfo> s_Tokens = new ConcurrentDictionary<string, UserInfo>();

        static AuthenticationApiClient() => EngineLoop.Resetting += () =>
        {
            s_Users.Clear();
            s_Tokens.Clear();
        };

        /// <summary>
        /// This stub ignores the domain, while the Auth0 client sends its requests to that Auth0
        /// domain.
        /// </summary>
        public AuthenticationApiClient(string domain) { }

        /// <summary>Adds a user the sign-in accepts (host side); the claims are handed over with the user info.</summary>
        public static void RegisterUser(string email, string password, string fullName, JObject claims)
        {
            var info = new UserInfo { UserId = "auth0|" + Guid.NewGuid().ToString("N"), Email = email, FullName = fullName, AdditionalClaims = new Dictionary<string, JToken>() };
            foreach (KeyValuePair<string, JToken> claim in claims) info.AdditionalClaims[claim.Key] = claim.Value;
            s_Users[email] = (password, info);
        }

        /// <summary>Whether the access token was handed out by this sign-in (host side, for the backend).</summary>
        public static bool IsValidToken(string accessToken) => accessToken != null && s_Tokens.ContainsKey(accessToken);

        /// <summary>
        /// Checks only users registered in memory and ignores ClientId, Scope and Audience; the ID
        /// token is a random hex string, not the signed JWT Auth0 returns, and ExpiresIn is always
        /// 86400.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(ResourceOwnerTokenRequest request)
        {
            if (request.Username == null || !s_Users.TryGetValue(request.Username, out (string password, UserInfo info) user) || user.password != request.Password)
            {
                return Task.FromException<AccessTokenResponse>(new ErrorApiException("Wrong email or password."));
            }

            string accessToken = Guid.NewGuid().ToString("N");
            s_Tokens[accessToken] = user.info;
            return Task.FromResult(new AccessTokenResponse
            {
                AccessToken = accessToken,
                IdToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                ExpiresIn = 86400,
            });
        }

        /// <summary>
        /// Looks the token up in memory instead of calling Auth0.
        /// </summary>
        public Task<UserInfo> GetUserInfoAsync(string accessToken)
        {
            return s_Tokens.TryGetValue(accessToken, out UserInfo info)
                ? Task.FromResult(info)
                : Task.FromException<UserInfo>(new ErrorApiException("Invalid token."));
        }
    }

    public class ErrorApiException : Exception
    {
        public ErrorApiException(string message) : base(message) { }
    }
}

namespace Auth0.AuthenticationApi.Models
{
    public class ResourceOwnerTokenRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Scope { get; set; }
        public string Audience { get; set; }
    }

    public class AccessTokenResponse
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
    }

    public class UserInfo
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public IDictionary<string, JToken> AdditionalClaims { get; set; }
    }
}
