/*
 * Plain settings object that Utils.LoadAppConfig fills from client_config.json. It holds Azure AD
 * B2C and briviNor sign-in settings and a few local path settings, and builds the B2C authority
 * and token URLs from those values.
 */
using System;
using System.Text.Json;
using System.Collections.Generic;

namespace PubClient
{
    public class AppConfig
    {
        //
        // AzureB2C
        //
        public string Tenant { get; set; }
        public string AzureAdB2CHostname { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string[] ApiScopes { get; set; }
        public Dictionary<string, string[]> ExtraApiScopes { get; set; }
        public string PolicySignUpSignIn { get; set; }
        public string PolicyEditProfile { get; set; }
        public string PolicyResetPassword { get; set; }
        public bool ShowDevTools { get; set; }

        //
        // briviNor
        //
        public string BrivinorIdentityAuthority { get; set; }
        public string BrivinorClientId { get; set; }
        public string BrivinorParameter { get; set; }
        public string BrivinorScope { get; set; }
        public string BrivinorRedirectUri { get; set; }
        public string BrivinorApiBaseUri { get; set; }

        //
        // Other settings
        //
        public string TrophyRegistryKeyPath { get; set; } = @"SOFTWARE\Classes\TROPHY";
        public string AppDataPathKey { get; set; } = "AppDataPath";
        public string AppDataFolder { get; set; } = "TW";

        //
        // B2C Uri
        //
        public string GetAuthoritySignUpSignIn() => GetAuthorityBase() + PolicySignUpSignIn;
        public string GetAuthorityEditProfile() => GetAuthorityBase() + PolicyEditProfile;
        public string GetAuthorityResetPassword() => GetAuthorityBase() + PolicyResetPassword;
        private string GetAuthorityBase() => $"https://{AzureAdB2CHostname}/tfp/{Tenant}/";
        public string GetRefreshUrl() => $"https://{AzureAdB2CHostname}/{Tenant}/{PolicySignUpSignIn}/oauth2/v2.0/token";
    }
}
