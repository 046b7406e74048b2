using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Helper;
using Microsoft.Web.WebView2.Core;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ClickAndShareWebView.Controls;

/// <summary>
/// Drives which template the ContentPresenter shows. NotInstalled and OutOfDate both show the
/// install prompt.
/// </summary>
public enum RuntimeStatus
{
    Checking,
    NotInstalled,
    OutOfDate,
    Installing,
    Installed
}

/// <summary>
/// Interaction logic for WebViewWrapper.xaml
/// </summary>
public partial class WebViewWrapper : UserControl
{
    /// <summary>
    /// Static, so every instance and every download reuses one client.
    /// </summary>
    public static readonly HttpClient HttpClient = new();

    /// <summary>Reference to the main webView2 controller</summary>
    public event System.EventHandler? WebView2Loaded;

    const string DownloadLink = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

    /// <summary>
    /// Defaults to Checking, so the checking message shows until the background check reports back.
    /// </summary>
    public static readonly DependencyProperty RuntimeInstalledProperty = DependencyProperty.Register(nameof(RuntimeInstalled), typeof(RuntimeStatus), typeof(WebViewWrapper), new PropertyMetadata(RuntimeStatus.Checking));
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

    // https://stackoverflow.com/questions/3726880/wait-till-a-window-appears
    void WebViewWrapper_Loaded(object sender, RoutedEventArgs e)
    {
        var source = PresentationSource.FromVisual((Visual)sender);
        // The runtime check waits for the first render, so the checking message is on screen
        // before work starts. The handler unsubscribes itself, so the check runs once per Loaded.
        source.ContentRendered += new System.EventHandler(WebViewWrapperControl_ContentRendered);
    }

    // https://stackoverflow.com/questions/3726880/wait-till-a-window-appears
    void WebViewWrapperControl_ContentRendered(object? sender, System.EventArgs e)
    {
        ((PresentationSource)sender!).ContentRendered -= WebViewWrapperControl_ContentRendered;

        // Written by the worker thread but copied into the dependency property only in
        // RunWorkerCompleted. That handler runs back on the UI thread that owns the control, and
        // a check that threw gives NotInstalled.
        var runtimeCheckResult = RuntimeInstalled;
        var worker = new BackgroundWorker();

        worker.DoWork += (object s, DoWorkEventArgs e) =>
        {
            runtimeCheckResult = CheckRuntimeInstalled();
            // wait 1s to make loading msg readable
            System.Threading.Thread.Sleep(1000);
        };

        worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs e) =>
        {
            RuntimeInstalled = e.Error == null ? runtimeCheckResult : RuntimeStatus.NotInstalled;
        };
        
        worker.RunWorkerAsync();
    }

    private void InstallButton_Click(object sender, RoutedEventArgs e)
    {
        // Swaps in InstallingTemplate, whose Loaded handler starts the download and install.
        RuntimeInstalled = RuntimeStatus.Installing;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        App.Current.ShutdownApp(EExitCode.OperationCancelled);
    }

    /// <summary>
    /// Returns NotInstalled when no runtime is found or no version can be read. Otherwise it
    /// compares build numbers. Example: runtime 120.0.2210.91 against SDK 1.0.2210.55 gives build
    /// 2210 for both, so Installed.
    /// </summary>
    static RuntimeStatus CheckRuntimeInstalled()
    {
        // https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/versioning
        try
        {
            var webview2Version = CoreWebView2Environment.GetAvailableBrowserVersionString();
            webview2Version = StringUtils.ExtractString(webview2Version, "", " ", false, true)?.Trim();
            // A null or empty result falls through to NotInstalled.
            if (!string.IsNullOrEmpty(webview2Version))
            {
                // https://stackoverflow.com/a/1851549
                var runningWebView2Version = new Version(webview2Version);
                var myWebView2Version = typeof(CoreWebView2Environment).Assembly.GetName().Version;
                // Only the Build component counts. A null SDK version makes the lifted comparison
                // false, which gives OutOfDate.
                if (runningWebView2Version.Build >= myWebView2Version?.Build)
                    return RuntimeStatus.Installed;
                else
                    return RuntimeStatus.OutOfDate;
            }
        }
        catch (WebView2RuntimeNotFoundException)
        {
            // no op, fallthrough to return NotInstalled
        }

        return RuntimeStatus.NotInstalled;
    }

    /// <summary>
    /// Downloads and (silently) installs the WebView2 runtime
    /// </summary>
    /// <param name="silentInstall">
    /// True: silent install (/silent /install => 64Bit only)
    /// False: install with basic GUI (provides a ProgressBar)
    /// </param>
    /// <param name="installerPath">Destination installer path, using a unique path if null</param>
    /// <exception cref="Exception">Thrown if the installer download or execution did not complete</exception>
    public async static Task<bool> DownloadAndInstallAsync(bool silentInstall = true, string? installerPath = null, CancellationToken cancellationToken = new CancellationToken())
    {
        // Downloads only when no path is passed. A random temp name keeps concurrent runs from
        // sharing a file.
        if (string.IsNullOrEmpty(installerPath) && !File.Exists(installerPath))
        {
            installerPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "-WebView2Installer.exe";
            // The file is created before the request, so a failed download can leave an empty or
            // partial file behind.
            using var installerStream = new FileStream(installerPath, FileMode.Create, FileAccess.Write);
            try
            {
                using var response = await HttpClient.GetAsync(DownloadLink, cancellationToken);
                response.EnsureSuccessStatusCode();
                await response.Content.CopyToAsync(installerStream, cancellationToken);
                installerStream.Close();
            }
            catch (Exception e)
            {
                // Cancellation is wrapped too, so callers see OperationCanceledException only as
                // the inner exception.
                throw new Exception("Failed to download WebView2 Installer", e);
            }
        }

        try
        {
            // The runas verb with shell execute requests elevation. Declining the prompt throws,
            // which surfaces as "Cannot run installer".
            using Process process = Process.Start(new ProcessStartInfo()
            {
                FileName = installerPath,
                Arguments = $"{(silentInstall ? "/silent " : "")}/install",
                Verb = "runas",
                UseShellExecute = true
            })!;
            if (process != null)
            {
                // asynchronously wait for exit, allowing the UI to update during install
                await process.WaitForExitAsync(cancellationToken);
            }
            // True means the installer exited with code 0.
            return process?.ExitCode == 0;
        }
        catch (Exception e)
        {
            throw new Exception("Cannot run installer", e);
        }
    }

    private void WebView2Control_Loaded(object sender, RoutedEventArgs e)
    {
        // The WebView2 control itself is passed as sender, and the event fires each time the
        // templated control loads.
        var webView2 = (Microsoft.Web.WebView2.Wpf.WebView2)sender;

        WebView2Loaded?.Invoke(webView2, System.EventArgs.Empty);
    }

    /// <summary>
    /// On success the status becomes Installed, which swaps in the WebView2 template. A failed
    /// download or install shows the install prompt again.
    /// </summary>
    private async void InstallRuntime_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            RuntimeInstalled = await DownloadAndInstallAsync() ? RuntimeStatus.Installed : RuntimeStatus.NotInstalled;
        }
        catch (Exception)
        {
            RuntimeInstalled = RuntimeStatus.NotInstalled;
        }
    }
}
