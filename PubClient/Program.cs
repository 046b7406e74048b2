/*
 * Holds fixed string constants that name the app's modes, and an enum of numbered exit results.
 */
using System.Windows;

namespace PubClient
{
    internal static class AppModes
    {
        /// <summary>
        /// Each value is compared as exact text, so renaming one changes the mode it matches.
        /// </summary>
        public const string BrivinorAcquireToken = "brivinor_acq_token";
        public const string EditProfile = "edit_profile";
        public const string AcquireToken = "acq_token";
        public const string AcquireExtraToken = "acq_extra_token";
        public const string AcquireTokenSilent = "acq_token_silent";
        public const string AcquireExtraTokenSilent = "acq_extra_token_silent";
        public const string SwitchAccount = "switch_account";
        public const string SignOut = "sign_out";
    }

    /// <summary>
    /// Each value is set explicitly, so reordering members keeps every code's number.
    /// </summary>
    public enum AuthExitCode
    {
        /// <summary>
        /// Zero alone marks success.
        /// </summary>
        OK = 0,
        LOAD_CONFIG_ERROR = 1,
        ACCESS_AUTH_FILE_ERROR = 2,
        ACQUIRE_TOKEN_ERROR = 3,
        SIGN_OUT_ERROR = 4,
        OPERATION_CANCELED = 5,
        INVALID_PARAMETER = 6,
        NO_INTERNET_CONNECTION = 7,
        CLINIC_PAIRING_ERROR = 8,
        DISCOVERY_ERROR = 9,
    }
}
