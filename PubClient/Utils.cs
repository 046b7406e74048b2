/*
 * Holds shared helpers for the app. It loads client_config.json into AppConfig, builds the
 * per-user SSO folder and the auth-result file names in it, and finds the WebView cache folder
 * from the registry with a fallback. It also writes timestamped trace logs, shuts the app down
 * with an exit code and pumps the WPF dispatcher. InitLog has to run before Log output can reach a
 * file; earlier messages go only to whatever trace listeners already exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Linq;
using PubClient.Properties;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Threading;
using Microsoft.Win32;

namespace PubClient
{
    static class Utils
    {
        static readonly string AuthFileNamePrefix = "auth_info";
        public static string MsalLogPath = null;

        //
        // Deserializes client_config.json to AppConfig object
        //
        public static AppConfig LoadAppConfig()
        {
            // https://stackoverflow.com/questions/6041332/best-way-to-get-application-folder-path
            var configFile = $"{Path.GetDirectoryName(Environment.ProcessPath)}{Path.DirectorySeparatorChar}client_config.json";
            try
            {
                // JSON property names must match AppConfig exactly, because the options do not
                // enable case-insensitive matching; trailing commas are tolerated.
                return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(configFile), GetSerializerOptions());
            }
            catch (Exception e)
            {
                Log("ERROR: Failed to de-serialise config file. Exception: " + e.Message);
            }
            // Any read or parse failure gives null, which startup treats as a configuration error.
            return null;
        }

        //
        // Delete existing auth_info.json auth_result files
        //
        public static bool RemoveAuthResultFiles()
        {
            try
            {
                // The wildcard matches both "auth_info.json" and every "auth_info_<resource>.json"
                // built by GetAuthResultFilePath.
                var filenames = $"{AuthFileNamePrefix}*.json";
                var fileList = Directory.GetFiles(GetLanterixSsoDataDir(), filenames);
                foreach (var file in fileList)
                {
                    File.Delete(file);
                }
                return true;
            }
            catch (Exception e)
            {
                Log("ERROR: Failed to remove auth results file. Exception: " + e.Message);
                // One file that cannot be deleted stops the loop, so later files may remain.
                return false;
            }
        }

        //
        // SSO data existance check, SSO data path setup (%LocalAppData%\Carestream Dental\SSO)
        //
        public static string GetLanterixSsoDataDir()
        {
            var appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var path = $@"{appdataPath}{Path.DirectorySeparatorChar}Lanvirio Dental";
            var initPath = $"{appdataPath}{Path.DirectorySeparatorChar}Lanvirio Dental{Path.DirectorySeparatorChar}SSO";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            if (!Directory.Exists(initPath))
                Directory.CreateDirectory(initPath);

            // The returned path ends with a separator, which callers depend on when they append
            // file names.
            return initPath + $"{Path.DirectorySeparatorChar}";
        }

        //
        // Get auth result JSON filepath
        //
        public static string GetAuthResultFilePath(string resourceName)
        {
            var suffix = "";

            if (resourceName != null)
            {
                // Resource "res" gives "auth_info_res.json", null gives "auth_info.json", and an
                // empty string gives "auth_info_.json".
                suffix = "_" + resourceName;
            }
            return GetLanterixSsoDataDir() + AuthFileNamePrefix + suffix + ".json";
        }

        //
        // Get WebView Cache Path
        //
        public static string GetWebViewCachePath()
        {
            var programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // If the config is not loaded, the folder segment is empty and the registry path is
            // null; the null makes OpenSubKey throw, so GetFromRegistryKey falls back to this
            // default.
            var defaultAppDataPath = $@"{programDataPath}\{App.Current.appConfig?.AppDataFolder}";
            return GetFromRegistryKey(App.Current.appConfig?.TrophyRegistryKeyPath,
                App.Current.appConfig?.AppDataPathKey,
                defaultAppDataPath) + @"\CSWebView";
        }

        public static string GetFromRegistryKey(string registryKeyPath, string key, string defaultValue)
        {
            try
            {
                using RegistryKey hkey = Registry.LocalMachine.OpenSubKey(registryKeyPath, false);
                // The key is opened read-only under HKLM; a missing key, a missing value or a
                // value that is not a string all end up as the default.
                var value = hkey?.GetValue(key) as string;

                if (string.IsNullOrWhiteSpace(value))
                {
                    value = defaultValue;
                }

                return value;
            }
            catch { return defaultValue; }
        }

        //
        // json serialization/deserialization options
        //
        public static JsonSerializerOptions GetSerializerOptions()
        {
            return new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                AllowTrailingCommas = true
            };
        }

        //
        // Intialize app log saving directory, MSAL log settings
        //
        public static void InitLog()
        {
            // The log folder is fixed rather than taken from AppConfig, because startup calls this
            // before the config is loaded.
            var logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TW\ADB2CPubClient\");

            try
            {
                Directory.CreateDirectory(logDir);
                // One UTC timestamp in yyyyMMdd_HHmmss_fff form names both the MSAL log and the
                // app log, so the files of one run can be paired.
                var timestamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);

                MsalLogPath = logDir + "MSAL_" + timestamp + ".log";

                // https://stackoverflow.com/questions/34818217/change-file-path-name-during-runtime
                // Auto create file for debug purpose (app.exe -> 3rd party call)
                string appLogPath = logDir + "APP_" + timestamp + ".log";
                Trace.Listeners.Add(new TextWriterTraceListener(File.CreateText(appLogPath)));
                // AutoFlush writes every trace line to disk at once, so the log is complete even
                // if the process stops abruptly.
                Trace.AutoFlush = true;
            }
            catch (Exception e)
            {
                Log("ERROR: Failed to initialise log file. Exception: " + e.Message);
            }
        }

        //
        // Logging utility function for app
        //
        public static void Log(string message)
        {
            // https://stackoverflow.com/questions/10751035/datetime-utcnow-and-datetime-now
            Trace.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message);
        }

        //
        // Exit application with specified code
        //
        public static void ShutDown(AuthExitCode code)
        {
            // Routes through App.ShutDownApp so the exit code is logged before shutdown.
            App.Current.ShutDownApp(code);
        }

        //
        // UI force update utility, helps UI update properly from API response sync callback
        // 
        // https://social.msdn.microsoft.com/Forums/
        // en-US/157004e6-84ca-48bf-9ed3-373bf21ee8e9/
        // waiting-for-a-function-to-complete-without-locking-up-the-ordinary-way?forum=wpf
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            // The callback is queued at Background priority, which is lower than input, layout and
            // render work. PushFrame therefore processes that pending work first and returns once
            // the callback ends the frame. It must run on the UI thread that owns the dispatcher.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate (object parameter)
                {
                    ((DispatcherFrame)parameter).Continue = false;
                    return null;
                }), frame);
            Dispatcher.PushFrame(frame);
        }

        //
        // WebView Cache Folder Delete
        //
        internal static bool DeleteWebViewCache()
        {
            try
            {
                var webViewCachePath = Utils.GetWebViewCachePath();
                if (Directory.Exists(webViewCachePath))
                    Directory.Delete(webViewCachePath, true);
                return true;
            }
            catch (Exception e)
            {
                Utils.Log($"ERROR: Failed to delete WebView cache. Exception: {e.Message}");
                return false;
            }
        }
    }
}
