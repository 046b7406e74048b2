using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using PubClient.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PubClient.Controls
{
    public partial class WebViewWrapper : UserControl
    {
        /// <summary>
        /// One client for the whole process, shared by every installer download, so no connection
        /// is opened per call.
        /// </summary>
        public static readonly HttpClient HttpClient = new();

        /// <summary>
        /// Starts at Checking, which the XAML shows as the "Checking WebView2 Runtime..." text
        /// until the background check sets a real status.
        /// </summary>
        public static readonly DependencyProperty RuntimeInstalledProperty = DependencyProperty.Register(
            "RuntimeInstalled", typeof(RuntimeStatus), typeof(WebViewWrapper),
            new PropertyMetadata(RuntimeStatus.Checking));

        // Microsoft Edge WebView2 runtime
        // https://developer.microsoft.com/en-us/microsoft-edge/webview2/#download-section
        private const string DownloadLink = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

        /// <summary>
        /// Raised with the WebView2 control as sender once it is loaded; subscribers cast the
        /// sender to reach the control.
        /// </summary>
        public event EventHandler WebView2Loaded;

        public RuntimeStatus RuntimeInstalled
        {
            get => (RuntimeStatus)GetValue(RuntimeInstalledProperty);
            set => SetValue(RuntimeInstalledProperty, value);
        }

        public WebViewWrapper()
        {
            InitializeComponent();
            Loaded += WebViewWrapper_Loaded;
        }

        /// <summary>
        /// The presentation source exists only once the control is loaded, so the render hook can't
        /// be attached in the constructor.
        /// </summary>
        private void WebViewWrapper_Loaded(object sender, RoutedEventArgs e)
        {
            // Check after rendering will prevent visual lag
            PresentationSource.FromVisual((Visual)sender).ContentRendered += WebViewWrapperControl_ContentRendered;
        }

        /// <summary>
        /// Runs once: the handler detaches itself, so later renders don't start a new check.
        /// </summary>
        private void WebViewWrapperControl_ContentRendered(object sender, EventArgs e)
        {
            ((PresentationSource)sender).ContentRendered -= WebViewWrapperControl_ContentRendered;

            // Prevent async void function & Exception to be thown outside
            RuntimeStatus runtimeCheckResult = RuntimeInstalled;

            // The check runs off the UI thread; the result is written back in RunWorkerCompleted,
            // which runs on the thread that started the worker, as the dependency property needs.
            var worker = new BackgroundWorker();
            worker.DoWork += (s, x) =>
            {
                // An exception other than WebView2RuntimeNotFoundException ends DoWork; the
                // completed handler still runs and sees it in its Error.
                runtimeCheckResult = CheckRuntimeInstalled();
                // Sleep for a while for a "Feel" of checking
                Thread.Sleep(1000);
            };
            worker.RunWorkerCompleted += (s, ar) =>
            {
                // Changing this value swaps the ContentTemplate through the XAML triggers;
                // Installed creates the WebView2 control. A check that threw shows the install
                // prompt.
                RuntimeInstalled = ar.Error == null ? runtimeCheckResult : RuntimeStatus.NotInstalled;
            };
            worker.RunWorkerAsync();
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting Installing shows a template whose Loaded handler starts the download and
            // install.
            RuntimeInstalled = RuntimeStatus.Installing;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Exit code 5 tells the calling application the user declined the runtime install.
            App.Current.Shutdown((int)AuthExitCode.OPERATION_CANCELED);
        }

        /// <summary>
        /// Installed only if the runtime's build number is at least the build of the referenced
        /// WebView2 SDK assembly; the revision is ignored. For example, runtime 120.0.2210.91
        /// against SDK 1.0.2210.55 compares 2210 with 2210 and passes.
        /// </summary>
        private static RuntimeStatus CheckRuntimeInstalled()
        {
            Utils.Log("Checking WebView Runtime.");
            try
            {
                // Get version info
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                // The version string may carry a suffix after a space; only the part before the
                // first space is parsed.
                version = StringUtils.ExtractString(version, "", " ", false, true)?.Trim();
                if (!string.IsNullOrEmpty(version))
                {
                    Version runtimeVer = new(version);
                    Version targetVer = typeof(CoreWebView2Environment).Assembly.GetName().Version;

                    // In most cases, checking build number is enough, we don't need to care about 'revision'
                    if (runtimeVer.Build >= targetVer.Build)
                    {
                        Utils.Log("WebView Runtime Installed.");
                        return RuntimeStatus.Installed;
                    }
                    else
                    {
                        Utils.Log("WebView Runtime Out-Of-Date.");
                        return RuntimeStatus.OutOfDate;
                    }
                }
            }
            catch (WebView2RuntimeNotFoundException)
            {
            }

            // Also reached when the version string is empty after trimming.
            return RuntimeStatus.NotInstalled;
        }

        /// <summary>
        /// Returns true once the installer process exits with code 0, false with any other code;
        /// failures come back as exceptions wrapping the cause.
        /// </summary>
        public static async Task<bool> DownloadAndInstallAsync(bool silentInstall = true, string? installerPath = null, CancellationToken cancellationToken = default)
        {
            // Check if installerPath is avaliable
            if (string.IsNullOrEmpty(installerPath) || !File.Exists(installerPath))
            {
                // Create a temporary file to contain the installer
                installerPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "-WebView2Installer.exe");
                // A fresh random name per call keeps concurrent or repeated downloads from writing
                // to the same file.
                using var installerStream = new FileStream(installerPath, FileMode.Create, FileAccess.Write);
                try
                {
                    Utils.Log("Downloading WebView Runtime Installer.");
                    var response = await HttpClient.GetAsync(DownloadLink, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    await response.Content.CopyToAsync(installerStream, cancellationToken);
                    installerStream.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to download WebView2 Installer", ex);
                }
            }

            // Start the Installation
            try
            {
                Utils.Log("Installing WebView Runtime Installer.");
                var install = new ProcessStartInfo()
                {
                    FileName = installerPath,
                    Arguments = (silentInstall ? "/silent " : "") + "/install",
                    Verb = "runas",
                    UseShellExecute = true
                };

                using var installProcess = Process.Start(install);
                await installProcess!.WaitForExitAsync(cancellationToken);
                return installProcess.ExitCode == 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot run installer", ex);
            }
        }

        private void WebView2Control_Loaded(object sender, RoutedEventArgs e)
        {
            var webView = (WebView2)sender;
            WebView2Loaded?.Invoke(webView, EventArgs.Empty);
        }

        /// <summary>
        /// async void: a failed download or install is caught here and shows the install prompt
        /// again.
        /// </summary>
        private async void InstallRuntime_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = await DownloadAndInstallAsync();
                // Installation success, valid; an installer that failed shows the prompt again.
                RuntimeInstalled = result ? RuntimeStatus.Installed : RuntimeStatus.NotInstalled;
            }
            catch (Exception ex)
            {
                Utils.Log("ERROR: " + ex.Message);
                RuntimeInstalled = RuntimeStatus.NotInstalled;
            }
        }
    }
}
