/*
 * Holds Auth0 connection settings as an asset created through the Unity Create menu, which other
 * code reads by reference. It keeps a domain, per-platform client IDs and an API audience, each
 * alongside a Dev-prefixed counterpart, plus one shared scope string and the WebGL and
 * other-platform redirect and logout return URIs.
 */
using UnityEngine;

namespace Echo.Guide.Auth
{
    [CreateAssetMenu(fileName = "Auth0Settings_Desktop", menuName = "ECHO Guide/Auth0 Desktop Settings", order = 1)]
    public class Auth0Settings : ScriptableObject
    {
        [Header("Auth0 Application Details ")]
        [Tooltip("Your Auth0 Domain (e.g., your-tenant.auth0.com)")]
        public string Domain = "YOUR_AUTH0_DOMAIN";
        /// <summary>
        /// Dev-prefixed fields mirror the plain fields beside them; nothing in this asset chooses
        /// between the two sets.
        /// </summary>
        public string DevDomain = "YOUR_AUTH0_DOMAIN";

        [Tooltip("Your Auth0 Native Application Client ID")]
        public string ClientIdWeb = "";
        public string ClientIdNative = "";
        public string ClientIdAndroid = "";
        public string DevClientIdWeb = "";
        public string DevClientIdNative = "";
        public string DevClientIdAndroid = "";

        [Header("Auth0 API & Scopes")]
        [Tooltip("Default scopes. 'openid profile email offline_access' is common for user info and refresh tokens.")]
        public string Scope = "openid profile email offline_access";

        [Tooltip("API Audience (Identifier of your API in Auth0) if you are calling a protected API. Leave empty if not used.")]
        public string Audience = "";
        public string DevAudience = "";

        [Tooltip("Redirect URI for WebGL")]
        public string RedirectURIWebGL = "";
        
        [Tooltip("Logout URI for WebGL")]
        public string LogOutReturnToURIWebGL = "";
        
        [Tooltip("Logout URI other platforms")]
        public string LogOutReturnToURI = "";
        
    }
}
