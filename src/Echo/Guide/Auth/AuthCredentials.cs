/*
 * Stores the tokens, access token expiry and user info from one sign-in in memory, behind private
 * setters. StoreDetails replaces every field at once and Clear resets them all, so the two
 * validity checks always see one consistent set.
 */
using System;
using Auth0.AuthenticationApi.Models;
using UnityEngine;

namespace Echo.Guide.Auth
{
    // Represents stored credentials
    public class AuthCredentials
    {
        public string IdToken { get; private set; }
        public string AccessToken { get; private set; }
        public string RefreshToken { get; private set; }
        public DateTimeOffset AccessTokenExpiresAt { get; private set; }
        public UserInfo User { get; private set; } // Store basic user info

        public bool AreTokensAvailable()
        {
            // Checks presence only and ignores expiry, so it stays true after the token has
            // lapsed.
            return !string.IsNullOrEmpty(AccessToken);
        }
        
        public bool IsAccessTokenValid()
        {
            // The 60 second buffer reports a token due to expire at time T as invalid from T minus
            // 60 seconds, so it is refreshed before use rather than expiring mid-request.
            return !string.IsNullOrEmpty(AccessToken) && DateTimeOffset.UtcNow < AccessTokenExpiresAt.AddSeconds(-60); // Add a small buffer
        }

        public void StoreDetails(string idToken, string accessToken, string refreshToken, DateTimeOffset expiresAt,
            UserInfo userInfo)
        {
            IdToken = idToken;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            AccessTokenExpiresAt = expiresAt;
            User = userInfo;
            Debug.Log($"[AuthCredentials] Details stored. Access token expires at: {AccessTokenExpiresAt.ToLocalTime()}");
        }

        public void Clear()
        {
            AccessToken = null;
            IdToken = null;
            RefreshToken = null;
            // Resetting to MinValue keeps IsAccessTokenValid false until new details are stored.
            AccessTokenExpiresAt = DateTimeOffset.MinValue;
            User = null;
            Debug.Log("[AuthCredentials] All credentials cleared.");
        }
    }
}
