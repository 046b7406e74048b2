/*
 * Plain data shapes for the clinic-pairing API calls: the discovery list of APIs, the clinics an
 * account can pair with, and the pairing request and its response carrying an OAuth token set.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PubClient.Brivinor.Models
{
    public class Clinic
    {
        public int AccountId { get; set; }
        public string AccountName { get; set; }
        public string AccountAddress { get; set; }
        public bool IsPaired { get; set; }


        public override string ToString()
        {
            // Falls back to an empty string so a clinic without a name still displays as text.
            return AccountName ?? "";
        }


    }

    internal class Clinics
    {
        /// <summary>
        /// Wraps the clinic list under a property named data.
        /// </summary>
        public List<Clinic> data { get; set; }
    }

    public class DiscoveryResponse
    {
        public List<DiscoveryInfo> APIs { get; set; }
    }

    public class DiscoveryInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Path { get; set; }
        public string Domain { get; set; }
    }

    public class PairRequest
    {
        public int AccountId { get; set; }
    }

    public class PairResponse
    {
        public int Status { get; set; }
        public PairData Data { get; set; }
    }

    public class PairData
    {
        public PairOAuthResponse OAuthResponse { get; set; }
        public int CompanyId { get; set; }
    }

    public class PairOAuthResponse
    {
        /// <summary>
        /// The attributes map the snake_case fields of the OAuth token response; expires_in is the
        /// token lifetime in seconds.
        /// </summary>
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }
        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }
        [JsonPropertyName("scope")]
        public string Scope { get; set; }
        [JsonPropertyName("token_type")]
        public string TokenType { get; set; }
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
