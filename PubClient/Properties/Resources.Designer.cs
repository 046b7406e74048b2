using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace PubClient.Properties
{
    /// <summary>
    /// Strongly-typed access to the localized UI strings.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        //
        // Cached resource manager for this resource set
        //
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("PubClient.Properties.Resources", typeof(Resources).Assembly);

        //
        // Culture used for resource lookups
        //
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string Cancel => ResourceManager.GetString("Cancel", resourceCulture);
        public static string Checking_WebView_Runtime => ResourceManager.GetString("Checking_WebView_Runtime", resourceCulture);
        public static string Continue => ResourceManager.GetString("Continue", resourceCulture);
        public static string Do_you_want_to_install => ResourceManager.GetString("Do_you_want_to_install", resourceCulture);
        public static string Do_you_want_to_update => ResourceManager.GetString("Do_you_want_to_update", resourceCulture);
        public static string Downloading_and_installing => ResourceManager.GetString("Downloading_and_installing", resourceCulture);
        public static string Install => ResourceManager.GetString("Install", resourceCulture);
        public static string Install_Microsoft_WebView_Runtime => ResourceManager.GetString("Install_Microsoft_WebView_Runtime", resourceCulture);
        public static string Installing_Microsoft_WebView_Runtime => ResourceManager.GetString("Installing_Microsoft_WebView_Runtime", resourceCulture);
        public static string Loading_Clinics => ResourceManager.GetString("Loading_Clinics", resourceCulture);
        public static string Pairing_with_Clinic => ResourceManager.GetString("Pairing_with_Clinic", resourceCulture);
        public static string Select_a_Clinic_to_continue => ResourceManager.GetString("Select_a_Clinic_to_continue", resourceCulture);
        public static string Selected_Clinic => ResourceManager.GetString("Selected_Clinic", resourceCulture);
        public static string Signing_into_briviNor => ResourceManager.GetString("Signing_into_briviNor", resourceCulture);
        public static string This_may_take_several_minutes => ResourceManager.GetString("This_may_take_several_minutes", resourceCulture);
        public static string Update_Microsoft_WebView_Runtime => ResourceManager.GetString("Update_Microsoft_WebView_Runtime", resourceCulture);
        public static string WebView_Runtime_not_installed => ResourceManager.GetString("WebView_Runtime_not_installed", resourceCulture);
        public static string WebView_Runtime_out_of_date => ResourceManager.GetString("WebView_Runtime_out_of_date", resourceCulture);
    }
}
