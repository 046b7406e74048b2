/*
 * Checks AuthInfo.SaveLoginResult, which writes the pair tokens, their expiry, the chosen clinic
 * and the discovered APIs as JSON at the given path, and returns whether it wrote anything. Each
 * test writes under a new temp folder whose "out" subfolder does not exist yet, so the passing
 * case also shows that missing folders are created.
 */
using PubClient.Brivinor.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace PubClient.Tests
{
    public class BrivinorAuthInfoTests
    {
        private static readonly Clinic Clinic = new() { AccountId = 9, AccountName = "South Clinic" };
        private static readonly DiscoveryResponse Discovery = new()
        {
            APIs = new List<DiscoveryInfo> { new() { Name = "third-party", Version = "2", Domain = "https://api.example.com", Path = "/third-party/v2" } }
        };

        /// <summary>
        /// The null-forgiving operator lets null tokens into the response, so the refusal test can
        /// leave out either token.
        /// </summary>
        private static PairResponse Pair(string? accessToken, string? refreshToken) => new()
        {
            Data = new PairData { OAuthResponse = new PairOAuthResponse { AccessToken = accessToken!, RefreshToken = refreshToken!, ExpiresIn = 3600 } }
        };

        /// <summary>
        /// A new GUID folder for each call keeps the tests from seeing each other's files.
        /// </summary>
        private static string ResultPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "out", "brivinor_result.json");

        [Fact]
        public void SaveLoginResult_WritesTokensClinicAndApisAtThePathGiven()
        {
            string path = ResultPath();

            Assert.True(Brivinor.AuthInfo.SaveLoginResult(Pair("access-2", "refresh-2"), Clinic, Discovery, path));

            var result = JsonNode.Parse(File.ReadAllText(path))!;
            Assert.Equal("access-2", (string?)result["AccessToken"]);
            Assert.Equal("refresh-2", (string?)result["RefreshToken"]);
            Assert.Equal(3600, (int?)result["ExpiresIn"]);
            Assert.Equal(9, (int?)result["Clinic"]!["AccountId"]);
            Assert.Equal("/third-party/v2", (string?)result["APIs"]![0]!["Path"]);
        }

        [Fact]
        public void SaveLoginResult_WithoutTokens_WritesNothing()
        {
            string path = ResultPath();

            Assert.False(Brivinor.AuthInfo.SaveLoginResult(Pair(null, "refresh-2"), Clinic, Discovery, path));
            Assert.False(Brivinor.AuthInfo.SaveLoginResult(Pair("access-2", null), Clinic, Discovery, path));
            // Either missing token makes the method return false, and no file is left behind, not
            // even a partial one.
            Assert.False(File.Exists(path));
        }
    }
}
