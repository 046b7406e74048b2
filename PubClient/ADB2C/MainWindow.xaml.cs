/*
 * Runs one authentication command per launch and reports the outcome only through the exit code
 * passed to Utils.ShutDown. WindowLoaded clears earlier result files, builds the MSAL client with
 * a serialized token cache and picks scopes. It then dispatches on App.Current.appMode to silent,
 * interactive, profile-editing, account-switching or sign-out flows. Interactive flows show
 * EmbeddedCustomWebUi inside this window and record a user cancel in isAuthenticationCanceled,
 * which WindowLoaded reads to tell a cancel from a failure. A non-null result is written by
 * AuthInfo.SaveAuthResult under the current resource name.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace PubClient.ADB2C
{
    public partial class MainWindow : Window
    {
        public IPublicClientApplication pubClientApp;
        /// <summary>
        /// Starts false for each launch and is only ever set, never cleared, since each process
        /// runs a single command.
        /// </summary>
        private bool isAuthenticationCanceled;

        public MainWindow()
        {
            InitializeComponent();
        }

        private async void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Earlier result files go first, so a run that ends without saving leaves no result
            // file from a previous run.
            if (!Utils.RemoveAuthResultFiles())
            {
                Utils.Log("ERROR: Remove authentication result files failed.");
                Utils.ShutDown(AuthExitCode.ACCESS_AUTH_FILE_ERROR);
                return;
            }
            Utils.Log("Remove authentication result files succeed.");

            // Must precede every flow below, since each one uses pubClientApp, which stays null
            // until this runs.
            InitADB2CClient();
            Utils.Log("Init AD B2C client succeed.");

            string[] scopes;
            try
            {
                // A resource name selects its own scope list from ExtraApiScopes; any exception
                // while choosing the scopes ends the run as INVALID_PARAMETER.
                if (App.Current.resourceName != null)
                {
                    scopes = App.Current.appConfig.ExtraApiScopes[App.Current.resourceName];
                }
                else
                {
                    scopes = App.Current.appConfig.ApiScopes;
                }
            }
            catch (Exception)
            {
                Utils.ShutDown(AuthExitCode.INVALID_PARAMETER);
                return;
            }

            AuthenticationResult? authResult = null;
            // Paired modes share a handler, so acq_token and acq_extra_token differ only in the
            // scopes and resource name already chosen.
            switch (App.Current.appMode)
            {
                case "edit_profile":
                    authResult = await EditProfileAsync(scopes);
                    break;
                case "acq_token_silent":
                case "acq_extra_token_silent":
                    authResult = await AcquireTokenSilentAsync(scopes);
                    break;
                case "switch_account":
                    authResult = await SwitchAccountAsync(scopes);
                    break;
                case "acq_token":
                case "acq_extra_token":
                    authResult = await AcquireTokenAsync(scopes);
                    break;
                case "sign_out":
                    // Sign-out saves no result file; its exit code comes straight from whether
                    // both the cache removal and the browser cache deletion succeeded.
                    bool result = await SignOutAllAccountsAsync();
                    if (!result)
                    {
                        Utils.ShutDown(AuthExitCode.SIGN_OUT_ERROR);
                        return;
                    }
                    else
                    {
                        Utils.ShutDown(AuthExitCode.OK);
                        return;
                    }
                default:
                    Utils.Log("ERROR: Invalid command line parameter.");
                    Utils.ShutDown(AuthExitCode.INVALID_PARAMETER);
                    return;
            }
            // Example: acq_token where the user presses Cancel sets the flag and exits
            // OPERATION_CANCELED; acq_token_silent with an empty cache returns null with the flag
            // unset and exits ACQUIRE_TOKEN_ERROR.
            if (authResult == null)
            {
                if (isAuthenticationCanceled)
                {
                    Utils.ShutDown(AuthExitCode.OPERATION_CANCELED);
                    return;
                }
                else
                {
                    Utils.ShutDown(AuthExitCode.ACQUIRE_TOKEN_ERROR);
                    return;
                }
            }
            if (!AuthInfo.SaveAuthResult(authResult, App.Current.resourceName))
            {
                Utils.Log("ERROR: Write authentication result failed.");
                Utils.ShutDown(AuthExitCode.ACCESS_AUTH_FILE_ERROR);
                return;
            }

            Utils.Log("Application stop.");
            Utils.ShutDown(AuthExitCode.OK);
        }

        private void InitADB2CClient()
        {
            // Sign-up/sign-in is the client's default authority, and profile editing and password
            // reset override it per request. Logging is verbose with PII enabled and platform
            // logging on, all routed to MsalLogCallback.
            pubClientApp = PublicClientApplicationBuilder
                .Create(App.Current.appConfig.ClientId)
                .WithB2CAuthority(App.Current.appConfig.GetAuthoritySignUpSignIn())
                .WithRedirectUri(App.Current.appConfig.RedirectUri)
                .WithLogging(MsalLogCallback, LogLevel.Verbose, true, true)
                .Build();
            // The silent flow and AuthInfo read accounts and the refresh token through this cache,
            // so it is attached before any request.
            TokenCacheHelper.EnableSerialization(pubClientApp.UserTokenCache);
        }

        private static void MsalLogCallback(LogLevel level, string message, bool containsPii)
        {
            // Writes nothing unless a log path is set; lines carrying PII are written like any
            // other, as containsPii is not checked.
            if (Utils.MsalLogPath != null)
            {
                string log = level + " " + message + Environment.NewLine;
                File.AppendAllText(Utils.MsalLogPath, log);
            }
        }

        private async Task<AuthenticationResult?> AcquireTokenAsync(string[] scopes)
        {
            Utils.Log("Acquire token begin.");

            // Try to acquire silently first, then interactive
            AuthenticationResult? authResult = await AcquireTokenSilentAsync(scopes);
            if (authResult == null)
            {
                // Interactive sign-in runs only when the silent attempt yields null, whether from
                // an empty cache or from an exception it logged.
                authResult = await AcquireTokenInteractiveAsync(scopes, Prompt.NoPrompt);
            }

            Utils.Log("Acquire token end.");

            return authResult;
        }

        public async Task<bool> RemoveTokensFromCacheAsync(IAccount? excludeAccount = null)
        {
            Utils.Log("Remove tokens from cache begin.");

            try
            {
                var accounts = await pubClientApp.GetAccountsAsync();
                foreach (var account in accounts)
                {
                    // With excludeAccount given, every account except the one with the same
                    // HomeAccountId is removed; with null, all are. An exception stops the loop
                    // and returns false, and accounts already removed stay removed.
                    if ((excludeAccount == null) || (!account.HomeAccountId.Equals(excludeAccount.HomeAccountId)))
                    {
                        await pubClientApp.RemoveAsync(account);
                    }
                }
                Utils.Log("Remove tokens from cache end.");
                return true;
            }
            catch (Exception ex)
            {
                Utils.Log("ERROR: Remove tokens from cache end -- Exception: " + ex.Message);
                return false;
            }
        }

        private async Task<AuthenticationResult?> SwitchAccountAsync(string[] scopes)
        {
            Utils.Log("Switch account begin.");

            // ForceLogin makes the user sign in again instead of reusing the browser session.
            var authResult = await AcquireTokenInteractiveAsync(scopes, Prompt.ForceLogin);
            if (authResult == null)
            {
                Utils.Log("Switch account end.");
                return null;
            }

            // Dropping every other account leaves the new one as the only cache entry, so
            // AcquireTokenSilentAsync, which takes the first account, picks it.
            bool result = await RemoveTokensFromCacheAsync(authResult.Account);
            if (!result)
            {
                Utils.Log("Switch account end.");
                return null;
            }

            Utils.Log("Switch account end.");
            return authResult;
        }

        private async Task<bool> SignOutAllAccountsAsync()
        {
            Utils.Log("Sign out all accounts begin.");

            // Both steps always run; a failure in either makes the result false.
            bool result = await RemoveTokensFromCacheAsync();
            if (!Utils.DeleteWebViewCache())
            {
                Utils.Log("Switch account end.");
                result = false;
            }

            return result;
        }

        private async Task<AuthenticationResult?> AcquireTokenSilentAsync(string[] scopes)
        {
            Utils.Log("Acquire token silently begin.");

            try
            {
                var accounts = await pubClientApp.GetAccountsAsync();
                // Only the first cached account is tried; an empty cache falls through to return
                // null without an end log line.
                if (accounts.Any())
                {
                    var result = await pubClientApp.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync();
                    Utils.Log("Acquire token silently end.");
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including MSAL needing user interaction, is logged and turned into
                // null instead of propagating.
                Utils.Log($"ERROR: Acquiring Token silently end -- Exception: {Environment.NewLine}{ex}");
            }

            // No cached account, or an error occurred acquiring the token silently
            return null;
        }

        private async Task<AuthenticationResult?> EditProfileAsync(string[] scopes)
        {
            Utils.Log("Edit profile begin.");

            try
            {
                // The edit-profile authority replaces the client's sign-up/sign-in authority for
                // this request only; ui_locale is passed as extra query parameters.
                var result = await pubClientApp.AcquireTokenInteractive(scopes)
                    .WithCustomWebUi(new EmbeddedCustomWebUi(this))
                    .WithB2CAuthority(App.Current.appConfig.GetAuthorityEditProfile())
                    .WithPrompt(Prompt.NoPrompt)
                    .WithExtraQueryParameters(App.Current.ui_locale)
                    .ExecuteAsync();
                Utils.Log("Edit profile end.");
                return result;
            }
            catch (MsalException ex)
            {
                if (ex.ErrorCode == "authentication_canceled")
                {
                    // Cancel button was clicked.
                    Utils.Log($"Edit profile end -- Authentication canceled.");
                    isAuthenticationCanceled = true;
                    return null;
                }
                else
                {
                    Utils.Log($"ERROR: Edit profile end -- Exception: {Environment.NewLine}{ex}");
                }
            }
            catch (Exception ex)
            {
                Utils.Log($"ERROR: Edit profile end -- Exception: {Environment.NewLine}{ex}");
            }
            return null;
        }

        private async Task<AuthenticationResult?> AcquireTokenInteractiveAsync(string[] scopes, Prompt prompt)
        {
            Utils.Log("Acquire token interactive begin.");

            try
            {
                var result = await pubClientApp.AcquireTokenInteractive(scopes)
                    .WithCustomWebUi(new EmbeddedCustomWebUi(this))
                    .WithB2CAuthority(App.Current.appConfig.GetAuthoritySignUpSignIn())
                    .WithPrompt(prompt)
                    .WithExtraQueryParameters(App.Current.ui_locale)
                    .ExecuteAsync();
                Utils.Log("Acquire token interactive end.");
                return result;
            }
            catch (MsalException ex)
            {
                // Only the authentication_canceled error code counts as a user cancel; other MSAL
                // errors are logged and return null.
                if (ex.ErrorCode == "authentication_canceled")
                {
                    // Cancel button was clicked.
                    Utils.Log($"Acquire token interactive end -- Authentication canceled.");
                    isAuthenticationCanceled = true;
                    return null;
                }
                else if (ex.Message.Contains("AADB2C90118"))
                {
                    // Check if user clicked 'Forget password?'
                    // Overwrite the result of AcquireTokenInteractive
                    var result = await ResetPasswordAsync(scopes);
                    Utils.Log("Acquire token interactive end.");
                    return result;
                }
                else
                {
                    Utils.Log($"Error: Acquire token interactive end -- Exception: {Environment.NewLine}{ex}");
                }
            }
            catch (Exception ex)
            {
                Utils.Log($"Error: Acquire token interactive end -- Exception: {Environment.NewLine}{ex}");
            }
            return null;
        }

        private async Task<AuthenticationResult?> ResetPasswordAsync(string[] scopes)
        {
            Utils.Log("Reset password begin.");

            try
            {
                // Uses the reset-password authority with SelectAccount, in a new embedded window
                // opened after the sign-in window has closed.
                var result = await pubClientApp.AcquireTokenInteractive(scopes)
                    .WithCustomWebUi(new EmbeddedCustomWebUi(this))
                    .WithExtraQueryParameters(App.Current.ui_locale)
                    .WithPrompt(Prompt.SelectAccount)
                    .WithB2CAuthority(App.Current.appConfig.GetAuthorityResetPassword())
                    .ExecuteAsync();
                Utils.Log("Reset password end.");
                return result;
            }
            catch (MsalException ex)
            {
                // A cancel here sets the same flag as a cancel in the sign-in window, so
                // WindowLoaded exits OPERATION_CANCELED either way.
                if (ex.ErrorCode == "authentication_canceled")
                {
                    // This procedure is triggered after AcquireTokenInteractive was cancelled.
                    // In this case, cancel button was clicked at AcquireTokenInteractive phase and redirected to ResetPassword phase.
                    Utils.Log("Reset password end -- Authentication canceled.");
                    isAuthenticationCanceled = true;
                    return null;
                }
                else
                {
                    Utils.Log($"ERROR: Reset password end -- Exception: {Environment.NewLine}{ex}");
                }
            }
            catch (Exception ex)
            {
                Utils.Log($"ERROR: Reset password end -- Exception: {Environment.NewLine}{ex}");
            }
            return null;
        }
    }
}
