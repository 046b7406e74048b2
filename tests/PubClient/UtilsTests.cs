/*
 * Checks where Utils keeps its auth result files and how it removes them. The files sit in an SSO
 * folder under the local application data folder and are named auth_info.json or
 * auth_info_<name>.json, and RemoveAuthResultFiles deletes them but keeps the token cache. A
 * second test reads the shipped client_config.json, checks that every AppConfig property is
 * present and bound, and checks the authority and token URIs built from it.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace PubClient.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void RemoveAuthResultFiles_RemovesEveryResultAndKeepsTheTokenCache()
        {
            // LocalApplicationData follows XDG_DATA_HOME here, so the SSO folder lands in a temp folder.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The variable applies to the whole process and stays set after this test.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            // The trailing separator lets the expected file names be joined by plain
            // concatenation.
            string ssoDir = Path.Combine(home, "Lanvirio Dental", "SSO") + Path.DirectorySeparatorChar;

            // A null name gives the main file, and a name such as "portal" is added to it after an
            // underscore.
            string main = Utils.GetAuthResultFilePath(null);
            string extra = Utils.GetAuthResultFilePath("portal");
            Assert.Equal(ssoDir + "auth_info.json", main);
            Assert.Equal(ssoDir + "auth_info_portal.json", extra);

            string cache = ssoDir + "ADB2CPubClient.msalcache.bin3";
            foreach (var file in new[] { main, extra, cache })
            {
                // These writes need the SSO folder to exist, and this test never creates it, so it
                // relies on the path calls having done so.
                File.WriteAllText(file, "{}");
            }

            Assert.True(Utils.RemoveAuthResultFiles());
            Assert.False(File.Exists(main));
            Assert.False(File.Exists(extra));
            // The cache file shares the folder but not the auth_info name, and it must survive the
            // removal.
            Assert.True(File.Exists(cache));
        }

        [Fact]
        public void ShippedClientConfig_BindsEveryPropertyAndGivesTheB2CUris()
        {
            // The program's build output holds client_config.json; the reference copies it here.
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "client_config.json"));
            var keys = JsonNode.Parse(text)!.AsObject();
            var config = JsonSerializer.Deserialize<AppConfig>(text, Utils.GetSerializerOptions())!;

            foreach (var property in typeof(AppConfig).GetProperties())
            {
                // Each property name is checked against the raw JSON keys, so the file spells its
                // keys exactly as the properties are named, and a failure reports the missing
                // property.
                Assert.True(keys.ContainsKey(property.Name), property.Name);
                Assert.NotNull(property.GetValue(config));
            }
            Assert.Equal("https://contoso.b2clogin.com/tfp/contoso.onmicrosoft.com/B2C_1_signupsignin", config.GetAuthoritySignUpSignIn());
            Assert.Equal("https://contoso.b2clogin.com/tfp/contoso.onmicrosoft.com/B2C_1_passwordreset", config.GetAuthorityResetPassword());
            Assert.Equal("https://contoso.b2clogin.com/contoso.onmicrosoft.com/B2C_1_signupsignin/oauth2/v2.0/token", config.GetRefreshUrl());
            // The stored parameter is kept encrypted and must decrypt to text that is not empty.
            Assert.NotEmpty(EncryptionHelper.Decrypt(config.BrivinorParameter));
        }
    }
}
