/*
 * Hosts the WebView2 control that acts as the browser for the OIDC login. Once the control is
 * ready, it gets a shared user data folder, a script hook that hides scrollbars and optional dev
 * tools, and then AuthWindowLoaded is raised. InvokeAsync relies on _webView and its CoreWebView2,
 * so it may only be called after that event. It navigates to the start URL and waits on a
 * semaphore until either the redirect URI is reached or the window starts closing. Closing the
 * window before the control is ready ends the application as a cancellation.
 */
using IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace PubClient.Brivinor
{
    /// <summary>
    /// Logique d'interaction pour AuthWindow.xaml
    /// </summary>
    public partial class AuthWindow : Window, IBrowser
    {
        /// <summary>
        /// Raised once the WebView2 core is initialised; subscribers may then call InvokeAsync.
        /// </summary>
        public event EventHandler? AuthWindowLoaded;
        private bool WebViewLoaded { get; set; }
        public AuthWindow()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            webViewWrapper.WebView2Loaded += WebViewWrapper_WebView2Loaded;
        }
        private void Window_Closed(object? sender, EventArgs e)
        {
            // Only a close before initialisation ends the app here; after that, closing is
            // reported to InvokeAsync through its Closing handler instead.
            if (!WebViewLoaded) { Utils.ShutDown(AuthExitCode.OPERATION_CANCELED); }

        }
        private async void WebViewWrapper_WebView2Loaded(object? sender, EventArgs e)
        {
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The user data folder comes from a registry lookup given the key path, the value name
            // and a ProgramData-based path, with \CSWebView appended to what it returns.
            string userDataPath = (Utils.GetFromRegistryKey(App.Current.appConfig?.TrophyRegistryKeyPath,
                                                           App.Current.appConfig?.AppDataPathKey,
                                                           programData + "\\" + App.Current.appConfig?.AppDataFolder) +
                                                           "\\CSWebView");
            // Non-exclusive access lets other WebView2 processes use the same user data folder at
            // the same time.
            CoreWebView2EnvironmentOptions op = new(null, null, null, false)
            {
                ExclusiveUserDataFolderAccess = false
            };
            var env = await CoreWebView2Environment.CreateAsync(null, userDataPath, op);

            _webView = (Microsoft.Web.WebView2.Wpf.WebView2)sender;


            // The environment has to be created first so the control initialises with this folder
            // instead of a default one.
            await _webView.EnsureCoreWebView2Async(env);

            _webView.NavigationCompleted += WebView_NavigationCompleted;

            _webView.CoreWebView2.Settings.AreDevToolsEnabled = App.Current.appConfig.ShowDevTools;
            if (App.Current.appConfig.ShowDevTools) _webView.CoreWebView2.OpenDevToolsWindow();

            // Set before raising the event, so that a close during the login no longer triggers
            // the cancellation shutdown.
            WebViewLoaded = true;

            AuthWindowLoaded?.Invoke(this, EventArgs.Empty);


        }

        private Microsoft.Web.WebView2.Wpf.WebView2? _webView;
        private BrowserOptions? _options;

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // Starts at zero so WaitAsync blocks until the redirect is caught or the window starts
            // closing.
            SemaphoreSlim semaphoreSlim = new(0, 1);
            _options = options;
            // Stays UnknownError if the window closes without the redirect URI being reached.
            BrowserResult browserResult = new()
            {
                ResultType = BrowserResultType.UnknownError
            };

            void WindowOnClosing(object? s, CancelEventArgs e)
            {
                semaphoreSlim.Release();
            }

            Closing += WindowOnClosing;
            _webView.NavigationStarting += WebView_NavigationStarting;
            void WebView_NavigationStarting(object? s, CoreWebView2NavigationStartingEventArgs e)
            {
                if (IsBrowserNavigatingToRedirectUri(new Uri(e.Uri)))
                {
                    // Cancelling keeps the WebView from loading the redirect URI; the full URI,
                    // such as one ending in ?code=...&state=..., is handed to the OIDC client to
                    // read the authorization response.
                    e.Cancel = true;
                    browserResult = new()
                    {
                        ResultType = BrowserResultType.Success,
                        Response = new Uri(e.Uri).AbsoluteUri
                    };
                    semaphoreSlim.Release();

                    // The main window is shown again before this one closes, with pending UI work
                    // pumped in between.
                    App.Current.MainWindow.Visibility = Visibility.Visible;
                    Utils.DoEvents();
                    Close();
                }
            }; 
            _webView.CoreWebView2.Navigate(_options.StartUrl);
            await semaphoreSlim.WaitAsync(cancellationToken);
            return browserResult;
        }
        private bool IsBrowserNavigatingToRedirectUri(Uri uri)
        {
            return uri.AbsoluteUri.StartsWith(_options.EndUrl);
        }

        private void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                Microsoft.Web.WebView2.Wpf.WebView2 webView = (Microsoft.Web.WebView2.Wpf.WebView2)sender;
                // After each successful navigation, this forces the body to scroll and injects a
                // style that hides WebKit scrollbars; the script's completion is not awaited.
                _ = webView.ExecuteScriptAsync(
                    @"document.querySelector('body').style.overflow='scroll';
                var style=document.createElement('style');
                style.type='text/css';
                style.innerHTML='::-webkit-scrollbar{display:none}';
                document.getElementsByTagName('body')[0].appendChild(style);");
            }
        }
    }
}
