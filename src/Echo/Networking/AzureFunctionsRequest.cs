/*
 * Builds UnityWebRequest objects for calls to a remote API. Every overload, including those named
 * Get, creates a POST whose body is a JSON string passed through EncryptionUtility.EncryptString
 * and sent as raw UTF-8 bytes. Overloads taking a UserInOrganization join user.api_url with the
 * function name and set an Auth0-Token header from user.api_access_token, while the others take a
 * full endpoint. Requests are returned unsent, so sending and disposing them is left to the
 * caller.
 */
using System.Collections.Generic;
using Echo.Shared.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo.Networking
{
    public static class AzureFunctionsRequest
    {
        public static UnityWebRequest Get(UserInOrganization user, string apiFunction)
        {
            DatabaseConnectionParameters connectionParameters = new DatabaseConnectionParameters(user);

            string parameters;
            // Public-storage users need a user_login field, so the parameters go through a JObject
            // to add the email; other users are serialized directly with JsonUtility.
            if(user.UsesPublicStorage()) {
                JObject jObject = connectionParameters.ToJObject();
                jObject["user_login"] = user.email;
                parameters = jObject.ToString(Formatting.None);
            } else {
                parameters = JsonUtility.ToJson(connectionParameters);
            }
            
            // The empty WWWForm only serves to create a POST request; the raw upload handler then
            // replaces its body with the encrypted bytes.
            parameters = EncryptionUtility.EncryptString(parameters);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(parameters);
            UnityWebRequest request = UnityWebRequest.Post(user.api_url + apiFunction, new WWWForm());
            request.uploadHandler = new UploadHandlerRaw(data);
            request.SetRequestHeader("Auth0-Token", user.api_access_token);
            return request;
        }

        /// <summary>
        /// Uses an Ocp-Apim-Subscription-Key header instead of the Auth0 token and sends to the
        /// endpoint exactly as given.
        /// </summary>
        public static UnityWebRequest Get(string parametersJson, string endPoint, string apiSubscriptionKey)
        {
            parametersJson = EncryptionUtility.EncryptString(parametersJson);
            var data = System.Text.Encoding.UTF8.GetBytes(parametersJson);
            var request = UnityWebRequest.Post(endPoint, new WWWForm());
            request.uploadHandler = new UploadHandlerRaw(data);
            request.SetRequestHeader("Ocp-Apim-Subscription-Key", apiSubscriptionKey);
            return request;
        }

        public static UnityWebRequest Get(UserInOrganization user, Dictionary<string, object> parameters,
            string apiFunction)
        {
            JObject jObject = new JObject();
            foreach (var kvp in parameters)
            {
                // Each value is wrapped as a JSON primitive, so values must be simple types JValue
                // accepts. Unlike the other user overloads, this one adds no user_login field.
                jObject.Add(kvp.Key, new JValue(kvp.Value));
            }

            var jsonParameters = jObject.ToString(Formatting.None);
            jsonParameters = EncryptionUtility.EncryptString(jsonParameters);
            var data = System.Text.Encoding.UTF8.GetBytes(jsonParameters);
            UnityWebRequest request = UnityWebRequest.Post(user.api_url + apiFunction, new WWWForm());
            request.uploadHandler = new UploadHandlerRaw(data);
            request.SetRequestHeader("Auth0-Token", user.api_access_token);
            return request;
        }

        public static UnityWebRequest Post(UserInOrganization user, JObject parameters, string apiFunction)
        {
            string baseUrl = user.api_url;
            string apiAccessToken = user.api_access_token;
            string endPoint = baseUrl + apiFunction;

            if (user.UsesPublicStorage()) {
                // Writes into the caller's JObject, so the added user_login field stays on that
                // object after the call.
                parameters["user_login"] = user.email;
            }
            
            string data = EncryptionUtility.EncryptString(parameters.ToString(Formatting.None));
            var dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
            UnityWebRequest request = UnityWebRequest.Post(endPoint, new WWWForm());
            request.uploadHandler = new UploadHandlerRaw(dataBytes);
            request.SetRequestHeader("Auth0-Token", apiAccessToken);
            return request;
        }

        public static UnityWebRequest Post(string endPoint, string apiAccessToken, string data)
        {
            string encryptedData = EncryptionUtility.EncryptString(data);
            var dataBytes = System.Text.Encoding.UTF8.GetBytes(encryptedData);
            UnityWebRequest request = UnityWebRequest.Post(endPoint, new WWWForm());
            request.uploadHandler = new UploadHandlerRaw(dataBytes);
            request.SetRequestHeader("Auth0-Token", apiAccessToken);
            return request;
        }
    }
}
