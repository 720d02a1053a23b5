/*
 * Signs in with a username-password token request. LoginAsync exchanges email and password for
 * tokens, fetches the user's profile with the access token, stores both in the credentials, and
 * builds currentUser from the profile's additional claims. IsLoggedIn simply checks currentUser
 * for null. Logout clears both the credentials and currentUser before raising LoggedOut.
 */
using System;
using System.Threading.Tasks;
using Auth0.AuthenticationApi;
using Auth0.AuthenticationApi.Models;
using Echo.Guide.Auth;
using Echo.Shared.Api;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Signs the user in with Auth0, keeps the tokens, and holds the signed-in user with their
    /// organisation, which the sign-in hands over as claims.
    /// </summary>
    public class AuthenticationSystem : EchoSystem
    {
        [SerializeField] private Auth0Settings _auth0Settings;

        private readonly AuthCredentials _credentials = new();

        public UserInOrganization currentUser;

        /// <summary>
        /// Raised after a sign-in with the user's name.
        /// </summary>
        public event Action<string> OnAuthSuccess;
        public event Action LoggedOut;

        public AuthCredentials Credentials => _credentials;

        public bool IsLoggedIn => currentUser != null;

        /// <summary>
        /// Signs in with email and password; the callback tells whether it worked.
        /// </summary>
        public async void Login(string email, string password, Action<RequestResult> callback = null)
        {
            // Callers learn the outcome only through the callback. LoginAsync turns an
            // ErrorApiException into an error result and logs it.
            RequestResult result = await LoginAsync(email, password);
            callback?.Invoke(result);
        }

        private async Task<RequestResult> LoginAsync(string email, string password)
        {
            var client = new AuthenticationApiClient(_auth0Settings.Domain);
            try
            {
                AccessTokenResponse token = await client.GetTokenAsync(new ResourceOwnerTokenRequest
                {
                    ClientId = _auth0Settings.ClientIdNative,
                    Username = email,
                    Password = password,
                    Scope = _auth0Settings.Scope,
                    Audience = _auth0Settings.Audience,
                });
                UserInfo userInfo = await client.GetUserInfoAsync(token.AccessToken);
                // Expiry is computed from the token lifetime in seconds; for example, ExpiresIn
                // 86400 gives the current UTC time plus one day.
                _credentials.StoreDetails(token.IdToken, token.AccessToken, token.RefreshToken,
                    DateTimeOffset.UtcNow.AddSeconds(token.ExpiresIn), userInfo);

                // The remaining user fields come from the additional claims. Email and API token
                // are then set from the profile and token, overriding any claim of the same name.
                currentUser = JObject.FromObject(userInfo.AdditionalClaims).ToObject<UserInOrganization>();
                currentUser.email = userInfo.Email;
                currentUser.api_access_token = token.AccessToken;
            }
            catch (ErrorApiException e)
            {
                Debug.LogError($"[AuthenticationSystem] Sign-in failed: {e.Message}");
                return RequestResult.CreateError(e.Message);
            }

            // The success event fires only after currentUser and the credentials are set, so
            // handlers can read them.
            OnAuthSuccess?.Invoke(_credentials.User.FullName);
            return RequestResult.CreateSuccess();
        }

        public void Logout()
        {
            _credentials.Clear();
            currentUser = null;
            LoggedOut?.Invoke();
        }
    }
}
