/*
 * Bundles the result of a briviNor login and writes it to a JSON file for another program to read.
 * It combines the tokens from the pairing response, the chosen clinic and the discovered API list.
 * SaveLoginResult builds the object, refuses to write it unless IsValid passes, and then
 * serializes it to the given path, creating the folder when needed.
 */
using PubClient.Brivinor.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PubClient.Brivinor
{
    /// <summary>
    /// Authentication status info saver for external consumer usage.
    /// </summary>
    internal class AuthInfo
    {
        public string AccessToken { get; }
        public string RefreshToken { get; }
        public int ExpiresIn { get; }
        public Clinic Clinic { get; }
        public List<DiscoveryInfo> APIs { get; }

        public AuthInfo(PairResponse pairResult, Clinic clinic, DiscoveryResponse discoveryResponse)
        {
            // With a null pairing result or clinic, the constructor exits early and leaves every
            // property at its default, so IsValid returns false.
            if (pairResult is null || clinic is null)
                return;

            AccessToken = pairResult.Data.OAuthResponse.AccessToken;
            RefreshToken = pairResult.Data.OAuthResponse.RefreshToken;
            ExpiresIn = pairResult.Data.OAuthResponse.ExpiresIn;
            Clinic = clinic;
            APIs = discoveryResponse.APIs;
        }


        public bool IsValid()
        {
            // An ExpiresIn of 0 counts as invalid, as does an empty access or refresh token.
            return (!string.IsNullOrEmpty(AccessToken)
                    && !string.IsNullOrEmpty(RefreshToken)
                    && ExpiresIn != 0
                    && Clinic is not null);
        }

        /// <summary>
        /// resourceName is used as the full path of the output file, not as a bare name.
        /// </summary>
        public static bool SaveLoginResult(PairResponse pairResult, Clinic clinic, DiscoveryResponse discoveryResponse, string resourceName)
        {
            AuthInfo info = new AuthInfo(pairResult, clinic, discoveryResponse);
            if (info.IsValid() == false)
            {
                return false;
            }

            try
            {
                // The folder is checked and created only when the file does not exist yet; an
                // existing file is simply overwritten.
                if (File.Exists(resourceName) == false)
                {
                    string? folder = Path.GetDirectoryName(resourceName);
                    if (Directory.Exists(folder) == false)
                        Directory.CreateDirectory(folder);
                }

                // Null properties are left out of the JSON because of the shared serializer
                // options; the get-only properties are still written.
                string jsonString = JsonSerializer.Serialize(info, Utils.GetSerializerOptions());
                File.WriteAllText(resourceName, jsonString);
                return true;
            }
            catch (Exception e)
            {
                Utils.Log("ERROR: " + e.Message);
                return false;
            }
        }
    }
}
