/*
 * Stores the MSAL token cache in a file encrypted with Windows DPAPI for the current user.
 * EnableSerialization sets the file path and registers the read and write callbacks, so it must
 * run before the cache is used. MSAL then loads the file before each cache access and saves it
 * after any access that changed it. GetRefreshTokenFromCache reads the same file directly and
 * pulls one refresh token out of the MSAL v3 JSON. All file access shares one lock.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Identity.Client;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Linq;
using System.Text;

namespace PubClient
{
    static class TokenCacheHelper
    {
        //
        // Init file cache setting
        //
        internal static void EnableSerialization(ITokenCache tokenCache)
        {
            // The SSO directory path ends in a separator, so the file name can be appended
            // directly.
            CacheFilePath = Utils.GetLanterixSsoDataDir() + "ADB2CPubClient.msalcache.bin3";
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        static string CacheFilePath = null;
        private static readonly object FileLock = new object();

        //
        // File cache read
        //
        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // With no cache file yet, the cache is left empty; this is the normal state on
                // first run.
                if (!File.Exists(CacheFilePath))
                    return;

                // A file written by another Windows user, or a damaged file, cannot be
                // unprotected, and the exception propagates into the MSAL call.
                args.TokenCache.DeserializeMsalV3(
                    ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser));
            }
        }

        //
        // File cache write
        //
        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // The file is written only when MSAL reports a change, so reads alone do not rewrite
            // it.
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                }
            }
        }

        //
        // Getting Refresh Token from File cache
        //
        internal static string GetRefreshTokenFromCache()
        {
            lock (FileLock)
            {
                if (File.Exists(CacheFilePath))
                {
                    try
                    {
                        var fileBytes = File.ReadAllBytes(CacheFilePath);
                        var cacheData = ProtectedData.Unprotect(fileBytes, null, DataProtectionScope.CurrentUser);
                        var cacheJson = Encoding.UTF8.GetString(cacheData);
                        // de-serialize the cache
                        if (!string.IsNullOrEmpty(cacheJson))
                        {
                            // The MSAL v3 format keeps refresh tokens under a "RefreshToken"
                            // object whose keys are cache entry ids and whose values hold the
                            // token in "secret".
                            var jsonData = JsonNode.Parse(cacheJson).AsObject();

                            // get secret from cache
                            if (jsonData != null && jsonData.ContainsKey("RefreshToken"))
                            {
                                var refreshToken = jsonData["RefreshToken"].AsObject();

                                if (refreshToken != null)
                                {
                                    // Only the first entry is taken, so with several cached
                                    // accounts the token returned depends on entry order; an empty
                                    // object throws here, the exception is logged below, and "" is
                                    // returned.
                                    var content = refreshToken.FirstOrDefault().Value.AsObject();

                                    if (content != null && content.ContainsKey("secret"))
                                    {
                                        return content["secret"].ToString();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.Log("ERROR: Failed to get refresh token from cache -- Exception: " + e.Message);
                    }
                }
            }
            // An empty string, not null, means no token was found or reading failed.
            return "";
        }
    }
}
