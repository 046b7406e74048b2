/*
 * Turns an MSAL authentication result into a flat record and writes it as JSON. The record holds
 * the access token, user claims read from the ID token payload, the client ID, the cached refresh
 * token and the refresh URL. SaveAuthResult builds the record and rejects it when the access token
 * is empty. It then serializes the record's public properties to the per-resource file path that
 * Utils supplies.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PubClient.ADB2C
{
    public class AuthInfo
    {
        public string AccessToken { get; }

        public string DisplayName { get; }
        public string GivenName { get; }
        public string FamilyName { get; }
        public string Oid { get; }
        public List<string> Emails { get; }
        public string ClientId { get; }
        public string RefreshToken { get; }
        public string RefreshUrl { get; }

        public AuthInfo(AuthenticationResult ar)
        {
            if (ar == null)
            {
                return;
            }

            AccessToken = ar.AccessToken;

            // Claims missing from the payload come back null from the JsonObject indexer, so the
            // ?. below leaves the matching property null.
            var claims = ParseIdToken(ar.IdToken);
            DisplayName = claims["name"]?.ToString();
            GivenName = claims["given_name"]?.ToString();
            FamilyName = claims["family_name"]?.ToString();
            Oid = claims["oid"]?.ToString();

            // Collects the single email claim first, then every entry of the emails array, with no
            // removal of duplicates; a token carrying both yields both.
            Emails = [];
            string? value = claims["email"]?.ToString();
            if (value != null && value.Length > 0)
            {
                Emails.Add(value);
            }
            var emails = claims["emails"] as JsonArray;
            if (emails != null)
            {
                for (int i = 0; i < emails.Count; i++)
                {
                    Emails.Add(emails[i]!.ToString());
                }
            }

            ClientId = App.Current.appConfig.ClientId;
            // Read from the TokenCacheHelper cache that MainWindow attaches to the MSAL client,
            // not from the AuthenticationResult itself.
            RefreshToken = TokenCacheHelper.GetRefreshTokenFromCache();
            RefreshUrl = App.Current.appConfig.GetRefreshUrl();
        }

        public bool IsValid()
        {
            return AccessToken.Length > 0;
        }

        private static JsonObject ParseIdToken(string idToken)
        {
            // Parse the id_token JWT token and copy its content (c) to authInfo
            // Note.
            // - Be aware that id_token is not validated by this application (not save secure) because
            // - This FrotnendApp doesn't have capability for caching validation keys

            // Get the piece with actual user info
            idToken = idToken.Split('.')[1];
            idToken = Base64UrlDecode(idToken);
            return JsonNode.Parse(idToken)!.AsObject();
        }

        private static string Base64UrlDecode(string s)
        {
            // Base64 encoded string has a length in multiple of 4
            s = s.Replace('-', '+').Replace('_', '/');
            // Restores the padding that base64url drops: length 10 gives (4 - 2) % 4 = 2 pad
            // characters, making 12; length 8 gives (4 - 0) % 4 = 0, so nothing is added.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var bytes = Convert.FromBase64String(s);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        public static bool SaveAuthResult(AuthenticationResult? authResult, string? resourceName)
        {
            var authInfo = new AuthInfo(authResult!);
            if (!authInfo.IsValid())
            {
                return false;
            }

            try
            {
                string authResultPath = Utils.GetAuthResultFilePath(resourceName);
                string json = JsonSerializer.Serialize(authInfo, Utils.GetSerializerOptions());
                File.WriteAllText(authResultPath, json);
                return true;
            }
            catch (Exception ex)
            {
                Utils.Log("ERROR: " + ex.Message);
                return false;
            }
        }
    }
}
