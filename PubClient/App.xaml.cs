using System.Collections.Generic;
using System.Windows;

namespace PubClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public AppConfig appConfig;
        /// <summary>
        /// Both the window choice in OnAppStartup and the resource-name rule in ParseCmdLine match
        /// on these exact strings, so a new mode must be added in both places.
        /// </summary>
        public string appMode; // acq_extra_token, acq_extra_token_silent, brivinor_acq_token, ...
        public string resourceName;
        public Dictionary<string, string> ui_locale = new();

        // Returns the current App object
        public static new App Current => (App)Application.Current;

        //
        // Application entry point
        //
        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            // Make logfiles
            Utils.InitLog();
            Utils.Log("Application start.");

            // Logging starts before argument parsing so that a rejected command line still leaves
            // a trace in the app log.
            if (!ParseCmdLine(e)) // Parse command line of [mode] [resource_name] [ui_locale] args
            {
                Utils.Log("ERROR: Invalid command line parameter.");
                ShutDownApp(AuthExitCode.INVALID_PARAMETER);
                return;
            }

            // Load app config
            appConfig = Utils.LoadAppConfig();
            if (appConfig == null)
            {
                Utils.Log("ERROR: Load config failed.");
                ShutDownApp(AuthExitCode.LOAD_CONFIG_ERROR);
                return;
            }

            Utils.Log("Load config succeed.");
            // Every mode other than brivinor_acq_token, including unknown ones, opens the ADB2C
            // window.
            if (appMode is "brivinor_acq_token")
            {
                new Brivinor.MainWindow().Show();
            }
            else
            {
                new ADB2C.MainWindow().Show();
            }
        }

        //
        // Parse command line of [mode] [resource_name] [ui_locale] args
        //
        private bool ParseCmdLine(StartupEventArgs e)
        {
            string uiLocale = "";

            // The mode is always the first argument, so an empty command line cannot be accepted.
            if (e.Args.Length == 0)
            {
                return false;
            }

            appMode = e.Args[0];

            // Modes that require a resource name
            bool hasResource = appMode == "acq_extra_token"
                || appMode == "acq_extra_token_silent"
                || appMode == "brivinor_acq_token";
            // Example: "brivinor_acq_token res en-US" needs 2 args and takes args[2] as the locale;
            // "login en-US" needs 1 and takes args[1].
            int requiredArgs = hasResource ? 2 : 1;

            if (e.Args.Length < requiredArgs)
            {
                return false;
            }

            if (hasResource)
            {
                resourceName = e.Args[1];
            }

            // ui locale
            if (e.Args.Length == requiredArgs + 1)
            {
                uiLocale = e.Args[requiredArgs];
                ui_locale.Add("ui_locales", uiLocale);
            }

            Utils.Log($"Command line parameter:[mode:{appMode}, resource_name:{resourceName}, ui_locale:{uiLocale}]");
            return true;
        }

        //
        // Stop the app application with specified exit code
        //
        public void ShutDownApp(AuthExitCode code)
        {
            Utils.Log($"Exit application: (code={code})");
            // The enum value becomes the process exit code that the calling program reads.
            Shutdown((int)code);
        }
    }
}
